/*
 * Serializable shapes for published games. SharedGameMeta describes one listing.
 * SharedGameScreenshot turns its base64 screenshot text into bytes after deserialization.
 * SharedGameRequest does the reverse, encoding PNG bytes into base64 for a share request.
 */
using System;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare {
[Serializable]
public class SharedGameMeta
{
    public string _id;
    /// <summary>
    /// The server's _id of the game that is referencing this SharedGame instance.
    /// This will cascade SharedGame deletion upon Game _id deletion.
    /// </summary>
    public string sharedGame;
    public string author;
    public SharedGameScreenshot sharedGameScreenshot;
    public int playCount;
    public string title;
    public string gameOwnerId;
    public string status;

	public string builtWithVersion;

    public string[] tags;
    public int[] coordinate;

    public string subject;
    public byte engineType;

    /// <summary>
    /// Returns "000000" for an empty coordinate array, otherwise the first two values joined with
    /// no separator: [12, 34] gives "1234".
    /// </summary>
    public string CoordinateString{
        get{
            if (coordinate.Length == 0)
                return "000000";
            return string.Format("{0}{1}", coordinate[0], coordinate[1]);
        }
    }
}

[Serializable]
public class SharedGameScreenshot : ISerializationCallbackReceiver
{
    public string _id;
    public byte[] bytes;
    public string screenshot;

    public void OnBeforeSerialize() {}
    /// <summary>
    /// Runs after Unity deserialization, decoding the base64 screenshot text into bytes.
    /// </summary>
    public void OnAfterDeserialize()
    {
        bytes = Convert.FromBase64String(screenshot);
    }
}

[Serializable]
public class SharedGameRequest
{
    public string author;
    public string gameId;
    public string[] tags;
    public string screenshot;
    
    /// <summary>
    /// Encodes the PNG bytes as base64 for the screenshot field.
    /// </summary>
    public SharedGameRequest(string authorName, string gameId, string[] tags, byte[] png8)
    {
        author = authorName;
        this.gameId = gameId;
        this.tags = tags;
        screenshot = Convert.ToBase64String(png8);
    }
}
}
