/*
 * Component that holds only a serialized choice of content or screen kind; it has no behaviour of
 * its own.
 */
namespace PelvaNix.Bloxels {
	using System;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using PelvaNix.Bloxels.DataStructures;
    using PelvaNix.Bloxels.EditorTools;

    public class Share : MonoBehaviour {
        [SerializeField] private Type type;
        public enum Type { Art, Character, Background, GameEditorMap, GameplayPause, ArcadeInfoScreen, ArcadePublish }
    }
}
