/*
 * A trigger volume that enables DynamicEntity components when they enter and disables them when
 * they leave. Only colliders on layers in the contact filter whose parent has a DynamicEntity
 * count. For layers in the top ignore mask, exits are filtered further, so an entity leaving above
 * a height threshold stays enabled.
 */
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class DynamicEntityActivationTracker : MonoBehaviour
    {
        [HideInInspector]
        public Transform transform;

        [SerializeField]
        private ContactFilterReference _contactFilter;
        [SerializeField]
        private BoxCollider2D _boxCollider;
        [SerializeField]
        private LayerMask _topIgnoreMask;

        private int _topMaskValue;

        private void Awake()
        {
            transform = gameObject.transform;
            // The mask value is cached once, so later changes to _topIgnoreMask are not seen.
            _topMaskValue = _topIgnoreMask.value;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!CheckValidCollider(other, out DynamicEntity entity))
                return;
            entity.enabled = true;
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!CheckShouldDisable(other, out DynamicEntity entity))
                return;
            entity.enabled = false;
        }

        private bool CheckShouldDisable(Collider2D other, out DynamicEntity entity)
        {
            // This is a bit test for whether the layer is in the mask. Layer 8 with mask bit 8 set
            // leaves the value unchanged after OR, giving true.
            bool topIgnore = _topMaskValue == (_topMaskValue | (1 << other.gameObject.layer));
            if (CheckValidCollider(other, out entity))
            {
                if (!topIgnore)
                {
                    return true;
                }
                // The threshold is the collider's half height plus its y offset above this
                // transform. With size.y 10 and offset 0, an ignored-layer entity is disabled only
                // if it exits less than 5 units above this transform's position.
                return entity.transform.position.y - transform.position.y < _boxCollider.size.y * 0.5f + _boxCollider.offset.y;
            }
            return false;
        }

        private bool CheckValidCollider(Collider2D other, out DynamicEntity entity)
        {
            entity = null;
            if (_contactFilter.ContainsLayer(other.gameObject))
            {
                // The DynamicEntity is looked up on the collider's parent, not on the collider's
                // own object.
                return (entity = other.transform.parent.GetComponent<DynamicEntity>()) != null;
            }
            return false;
        }
    }
}
