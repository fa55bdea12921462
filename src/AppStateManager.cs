using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.PlayAndShare;

/// <summary>
/// App-wide state that outlives scene changes: the game handed from the arcade to the share flow
/// or to gameplay, and flags read by the next scene.
/// </summary>
public class AppStateManager : SingletonComponent<AppStateManager>
{
    /// <summary>
    /// Set when the user asks to join from a post-game prompt; the Home scene reads and clears it.
    /// </summary>
    public static bool WantsToJoinToday;

    /// <summary>
    /// Set when a game was just published; the arcade reads and clears it on its next visit.
    /// </summary>
    public static bool DidJustShareGame;

    public static string Version { get { return Application.version; } }

    /// <summary>
    /// The version with its dots stripped, read as one number: "2.3.1" gives 231, the key of the
    /// version's changelog popup. Unparsable text gives 0.
    /// </summary>
    public static int VersionAsNumber
    {
        get
        {
            int value;
            return int.TryParse(Version.Replace(".", ""), out value) ? value : 0;
        }
    }

    private GameMetaData _gameToPublish;
    private GameMetaData _gameToPlay;
    private SharedGameMeta _metaForPlay;

    /// <summary>
    /// The object holding the app's managers is kept across scene loads, so SceneController finds
    /// them and does not instantiate them again.
    /// </summary>
    protected override void AwakeInit()
    {
        DontDestroyOnLoad(gameObject);
    }

    protected override void HandleMultipleInstances()
    {
        Destroy(gameObject);
    }

    public void SetGameToPublish(GameMetaData game)
    {
        _gameToPublish = game;
    }

    public GameMetaData GetGameToPublish()
    {
        return _gameToPublish;
    }

    public void SetGameToPlay(GameMetaData game, SharedGameMeta sharedMeta)
    {
        _gameToPlay = game;
        _metaForPlay = sharedMeta;
    }

    public GameMetaData GetGameToPlay()
    {
        return _gameToPlay;
    }

    public SharedGameMeta GetMetaForPlay()
    {
        return _metaForPlay;
    }
}
