/*
 * Holds the currently chosen configuration option for the block color of the color register bay on
 * the same object. The option starts at 0 and changes only through SetChoice. blockColorId reads
 * through to the bay, so Awake must have run before it is used.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools {
    [RequireComponent(typeof(ColorRegisterBay))]
    public class GameConfigTool : MonoBehaviour {
        ColorRegisterBay _colorRegisterBay;

        public byte currentOption { get; private set; }

        public byte blockColorId {
            get { return _colorRegisterBay.blockColorId; }
        }

        private void Awake() {
            _colorRegisterBay = GetComponent<ColorRegisterBay>();
        }

        public void SetChoice(byte choice) {
            currentOption = choice;
        }

        private void HandleOptionSelect(byte option) {
            currentOption = option;
        }
    }
}
