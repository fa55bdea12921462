/*
 * Holds the server environment and protocol choices, plus a serializable game record made of an id
 * and a title.
 */
namespace PelvaNix.Bloxels.EduWebservice
{
    public enum Environment
    {
        LOCAL, STAGE, PRODUCTION, OFFLINE, ROBLOCAL
    };

    public enum Protocol
    {
        HTTP, HTTPS, NONE
    }

    [System.Serializable]
    public struct GameInfo
    {
        public string _id;
        public string title;
    }
}
