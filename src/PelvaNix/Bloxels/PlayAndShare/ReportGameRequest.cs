/*
 * Serializable body of a game report, pairing the reporting user's server id with the comment
 * text.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare {
[System.Serializable]
public class ReportGameRequest {
    public string user;
    public string comment;

    public ReportGameRequest(string userServerId, string comment)
    {
        this.user = userServerId;
        this.comment = comment;
    }
}
}
