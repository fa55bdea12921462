/*
 * Marks a generated flyout option with its choice index, set once by Init, and the RectTransform
 * used to place the indicator on it.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools {
    public class GameConfigOption : MonoBehaviour {

        [HideInInspector]
        public RectTransform rect;

        public byte choice { get; private set; }

        public void Init(byte choiceIndex) {
            choice = choiceIndex;
        }
    }
}
