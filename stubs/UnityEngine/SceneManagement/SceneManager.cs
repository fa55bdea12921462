// Stands in for Unity's UnityEngine.SceneManagement: scenes are names only. Loading one records it as
// the active scene, destroys the root objects not kept by DontDestroyOnLoad and raises
// activeSceneChanged and sceneLoaded. No scene content is made: the host builds the first scene's
// objects itself.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; }

        internal Scene(string name)
        {
            this.name = name;
        }
    }

    public static partial class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static Scene s_ActiveScene;
        static readonly Queue<(string name, AsyncOperation operation)> s_Pending = new Queue<(string, AsyncOperation)>();

        static SceneManager()
        {
            Engine.ResetHook += ResetState;
        }

        public static Scene GetActiveScene() => s_ActiveScene;

        /// <summary>As in Unity, the scene is loaded at the start of the next frame, not during this call.</summary>
        public static void LoadScene(string sceneName) => s_Pending.Enqueue((sceneName, null));

        /// <summary>Loads wait in order: each frame start loads the oldest, so two loads asked for in one frame
        /// finish on two frames and the last one stays active.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            s_Pending.Enqueue((sceneName, operation));
            return operation;
        }

        /// <summary>Called by the frame loop at the start of each frame.</summary>
        internal static void LoadNextPending()
        {
            if (s_Pending.Count == 0) return;
            var (name, operation) = s_Pending.Dequeue();
            Engine.UnloadSceneObjects();
            Scene previous = s_ActiveScene;
            s_ActiveScene = new Scene(name);
            operation?.Complete();
            activeSceneChanged?.Invoke(previous, s_ActiveScene);
            sceneLoaded?.Invoke(s_ActiveScene, LoadSceneMode.Single);
        }

        static void ResetState()
        {
            s_Pending.Clear();
            s_ActiveScene = default;
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
