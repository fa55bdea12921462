/*
 * Component on a dropdown item that replaces the sprite on its assigned Image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Library
{
    public sealed class UIEngineTypeIcon : MonoBehaviour
    {
        [SerializeField]
        private Image _engineIcon = null;

        public void SetIcon(Sprite icon)
        {
            _engineIcon.sprite = icon;
        }
    }

}
