/*
 * Draws four corner markers around an entity to show it can be picked up. AdjustPosition shows the
 * indicator, moves it to the given center and spreads the corners to half the entity's size,
 * clamped to a minimum. Activate and Deactivate move it between the entity's parent while shown
 * and the entity itself while hidden.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class EntityPickupIndicator : MonoBehaviour
    {
        [SerializeField] private Transform entityTransform;
        [SerializeField] private Transform _TL;
        [SerializeField] private Transform _TR;
        [SerializeField] private Transform _BL;
        [SerializeField] private Transform _BR;
        /// <summary>
        /// Filled in Awake in TL, TR, BL, BR order; SetAlpha needs Awake to have run.
        /// </summary>
        private SpriteRenderer[] _renderers;

        [SerializeField] private float _zPos;

        // Hacky but necessary for indicator to look nice when entity size is too small
        private const float minExtent = 0.26923078f;

        private void Awake() {
            _renderers = new SpriteRenderer[] {
                _TL.GetComponent<SpriteRenderer>(),
                _TR.GetComponent<SpriteRenderer>(),
                _BL.GetComponent<SpriteRenderer>(),
                _BR.GetComponent<SpriteRenderer>(),
            };
        }

        private void OnDisable()
        {
            // Quit game case:
            if (entityTransform != null) {
                Deactivate();
            }
        }

        public void AdjustPosition(AssetBounds bounds, Vector3 center, bool carrierIsActive)
        {
            Activate();
            // Half alpha while the carrier is active, full alpha otherwise.
            SetAlpha(carrierIsActive ? 0.5f : 1f);
            transform.position = center;
            // Half of GetSize's result; a size of (0.2, 1.0) gives extents (0.1, 0.5), which the
            // clamps below raise to (minExtent, 0.5) so the corners never bunch together on tiny
            // entities.
            Vector2 extents = (bounds.GetSize(0.07692308f) * 0.5f);
            extents.x = Mathf.Max(minExtent, extents.x);
            extents.y = Mathf.Max(minExtent, extents.y);
            _TL.localPosition = new Vector3(-extents.x, extents.y, _zPos);
            _TR.localPosition = new Vector3(extents.x, extents.y, _zPos);
            _BR.localPosition = new Vector3(extents.x, -extents.y, _zPos);
            _BL.localPosition = new Vector3(-extents.x, -extents.y, _zPos);
        }

        public void Activate()
        {
            if (gameObject.activeSelf) {
                return;
            }
            // Reparented before activating; while shown, the indicator is a sibling of the entity
            // rather than its child.
            transform.SetParent(entityTransform.parent);
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            if (!gameObject.activeSelf) {
                return;
            }
            // SetActive(false) fires OnDisable, which calls Deactivate again; activeSelf is
            // already false by then, so that nested call returns at once.
            gameObject.SetActive(false);
            transform.SetParent(entityTransform);
            // While hidden it sits as the entity's last child.
            transform.SetAsLastSibling();
        }

        private void SetAlpha(float alpha)
        {
            // Color is a struct, so each copy is edited and written back.
            foreach (SpriteRenderer renderer in _renderers) {
                Color rendererColor = renderer.color;
                rendererColor.a = alpha;
                renderer.color = rendererColor;
            }
        }
    }
}
