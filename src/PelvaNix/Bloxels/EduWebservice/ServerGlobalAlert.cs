/*
 * Model of a global alert from the server, with a type, a dismissible flag, a title, a message and
 * a target version. ToString returns its JSON form.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice {
    
    [Serializable]
    public class ServerGlobalAlert : ServerModel {

        public string type;
        public bool dismissible;
        public string title;
        public string message;
        public string targetVersion;

        /// <summary>
        /// JsonUtility writes this object's public fields as JSON.
        /// </summary>
        public override string ToString() {
            return JsonUtility.ToJson(this);
        }

    }

}
