/*
 * Opens the config menu for a character the user clicks on. The click's screen position is turned
 * into a world point, every 2D collider at that point is checked, and the first collider with a
 * CharacterEntity among its parents gets a new menu. While that menu is open this object's Graphic
 * takes no raycasts, and the menu's destroy callback turns raycasts back on.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Color = UnityEngine.Color;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class CharacterConfigDebugSelector : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private GameObject _toolTipPrefab;

        private void Awake()
        {
            Destroy(gameObject);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only one menu can be open, so clicks are ignored while one exists.
            if (CharacterConfigDebugMenu.Instance != null)
            {
                return;
            }
            var worldPoint = GameplayCameraController.Instance.Camera.ScreenToWorldPoint(eventData.position);

            var hits = Physics2D.OverlapPointAll(worldPoint.XY());
            foreach (var hit in hits)
            {
                var entity = hit.GetComponentInParent<CharacterEntity>();
                if (entity != null)
                {
                    CharacterConfigDebugMenu.CreateInstance(_toolTipPrefab).Initialize(entity, HandleMenuInstanceDestroyed);
                    GetComponent<Graphic>().raycastTarget = false;
                    return;
                }
            }
        }

        private void HandleMenuInstanceDestroyed()
        {
            GetComponent<Graphic>().raycastTarget = true;
        }
    }
}
