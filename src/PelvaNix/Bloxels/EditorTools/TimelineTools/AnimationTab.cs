/*
 * Shows a decoration's preview in a tab, or shows an empty backing in its place when the
 * decoration has no content.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools.TimelineTools {
    
    public class AnimationTab : MonoBehaviour {

        [SerializeField]
        private UIDecorationDisplay _stateRenderer;

        [SerializeField]
        private Image _containerImage;

        [SerializeField]
        private GameObject _emptyBacking;
        

        public void SetData(Decoration decoration) {
            // Returning early skips Initialize, so the hidden renderer keeps whatever it drew
            // last.
            if (decoration.IsEmpty()) {
                _stateRenderer.gameObject.SetActive(false);
                _emptyBacking.SetActive(true);
                return;
            }
            else {
                _stateRenderer.gameObject.SetActive(true);
                _emptyBacking.SetActive(false);
            }

            _stateRenderer.Initialize(decoration, true);
        }
    }
}
