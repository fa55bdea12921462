/*
 * Pairs the protocol with the environment that the web service is set up to use.
 */
using System;

namespace PelvaNix.Bloxels.EduWebservice
{
    [Serializable]
    public struct WebServiceInfo
    {

        public Protocol protocol;
        public Environment environment;

        public WebServiceInfo(Protocol protocol, Environment environment) {
            this.protocol = protocol;
            this.environment = environment;
        }

        public override string ToString() {
            return string.Format("Protocol {0} & Environment {1}", protocol, environment);
        }
        
        /// <summary>
        /// Offline pairs the NONE protocol with the OFFLINE environment; since this is a struct,
        /// each reader gets its own copy.
        /// </summary>
        public static WebServiceInfo Offline = new WebServiceInfo(Protocol.NONE, Environment.OFFLINE);

    }

}
