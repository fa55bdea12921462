/*
 * Keeps the set of pick-up entities this object is touching and, while that set is non-empty,
 * finds the closest one on each managed fixed update and moves the pickup indicator to it.
 * Collision and trigger handlers both feed the same incoming and outgoing paths, keyed by collider
 * instance ID. The first valid contact joins the fixed-update group, starts the loop and enables
 * the pickup controller; losing the last contact stops the loop, hides the indicator and disables
 * the controller.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Utilities.Time;
using PelvaNix.Platformer2D;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class ActionEntityTracker : EntityCollisionEventResponder, IFixedUpdate
    {
        [Header("Dependencies")]
        [SerializeField]
        private HashSetIFixedUpdate _fixedUpdateGroup = default;

        [SerializeField]
        private ContactFilterReference contactFilter = default;

        public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => ActionEntityTracker_HandleTriggerEnter;

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerExitHandler => ActionEntityTracker_HandleTriggerExit;

        protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler => ActionEntityTracker_HandleCollisionEnter;

        protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionExitHandler => ActionEntityTracker_HandleCollisionExit;

        public ActionEntity ClosestEntity { get; private set; }

        /// <summary>
        /// Keyed by collider instance ID, so a collider reported by both a trigger and a collision
        /// event counts once; the entity is looked up on entry and reused every update.
        /// </summary>
        private Dictionary<int, ActionEntity> _validContacts = new Dictionary<int, ActionEntity>(4);
        /// <summary>
        /// int.MinValue stands for no closest contact yet; ManagedFixedUpdate compares against it
        /// to decide whether the indicator needs moving.
        /// </summary>
        private int _closestContactID;

        [SerializeField]
        private AssetBoundsCache _boundsCache = default;

        private bool _runUpdateLoop;

        [SerializeField]
        private EntityPickupIndicator _indicator;

        [SerializeField]
        private EntityPickupController _pickupController;

        private bool _wasCarryingLastFrame;

        [System.NonSerialized]
        [HideInInspector]
        public bool isCarrying;

        protected override void OnDisable()
        {
            base.OnDisable();

            // Clearing all tracking state means re-enabling starts with no contacts, and leaving
            // the group stops fixed updates until a new contact arrives.
            _validContacts.Clear();
            _closestContactID = int.MinValue;
            _wasCarryingLastFrame = false;
            isCarrying = false;

            _fixedUpdateGroup.Values.Remove(this);
        }

        private void ActionEntityTracker_HandleCollisionEnter(Collision2D collision)
        {
            ProcessincomingCollider(collision.collider);
        }

        private void ActionEntityTracker_HandleCollisionExit(Collision2D collision)
        {
            ProcessOutgoingCollider(collision.collider);
        }

        private void ActionEntityTracker_HandleTriggerEnter(Collider2D other)
        {
            ProcessincomingCollider(other);
        }

        private void ActionEntityTracker_HandleTriggerExit(Collider2D other)
        {
            ProcessOutgoingCollider(other);
        }

        public void ProcessincomingCollider(Collider2D incomingCollider)
        {
            var instanceID = incomingCollider.GetInstanceID();
            // Repeated enter events for a tracked collider are ignored, which also keeps
            // Dictionary.Add below from throwing on a duplicate key.
            if (_validContacts.ContainsKey(instanceID)) return;

            if (ContactIsValid(incomingCollider) && GetActionEntity(incomingCollider, out var entity))
            {
                // Only the first contact starts the loop; resetting the ID forces the next update
                // to position the indicator even if the same collider comes back.
                if (_validContacts.Count == 0)
                {
                    _closestContactID = int.MinValue;
                    _fixedUpdateGroup.Values.Add(this);
                    _runUpdateLoop = true;
                    _pickupController.enabled = true;
                }

                _validContacts.Add(instanceID, entity);
            }
        }

        private void ProcessOutgoingCollider(Collider2D outgoingCollider)
        {
            var instanceID = outgoingCollider.GetInstanceID();

            // Remove returns false for colliders that were never accepted, so their exits change
            // nothing.
            if (_validContacts.Remove(instanceID))
            {
                if (_validContacts.Count == 0)
                {
                    _runUpdateLoop = false;
                    _indicator.Deactivate();
                    _pickupController.enabled = false;
                }
            };
        }

        private bool ContactIsValid(Collider2D incomingCollider)
        {
            return
            incomingCollider.gameObject.CompareTag("CanPickUp") &&
            contactFilter.ContainsLayer(incomingCollider.gameObject);
        }

        private bool GetActionEntity(Collider2D collider, out ActionEntity entity)
        {
            // The ActionEntity sits on the collider's parent transform, not on the collider's own
            // object.
            entity = collider.transform.parent.GetComponent<ActionEntity>();
            return entity != null;
        }

        public void ManagedFixedUpdate()
        {
            if (!_runUpdateLoop) return;

            var position = attachedEntity.transform.position;

            int closestID = int.MinValue;
            var closestBounds = new AssetBounds();
            Vector3 closestActionCenter = Vector3.zero;
            float closestDistanceSqr = float.PositiveInfinity;

            // Linear scan by squared distance from this entity's position to each entity's bounds
            // centre; with contacts at squared distances 9 and 4, the second ends as closest. The
            // first entry always wins at first, since any finite distance beats infinity.
            foreach (var action in _validContacts)
            {
                var entity = action.Value;
                var bounds = _boundsCache.Get(entity.Data.block.Asset);
                var actionCenter = bounds.GetCenterInEntitySpace(entity.transform);
                var distanceSqr = (actionCenter - position).sqrMagnitude;

                if (distanceSqr < closestDistanceSqr)
                {
                    closestDistanceSqr = distanceSqr;
                    ClosestEntity = entity;
                    closestID = action.Key;
                    closestBounds = bounds;
                    closestActionCenter = actionCenter;
                }
            }

            // && binds tighter than ||, so the indicator moves only when the closest contact
            // changes or carrying stopped since the last update.
            if (closestID != _closestContactID || _wasCarryingLastFrame && !isCarrying)
            {
                _closestContactID = closestID;
                _indicator.AdjustPosition(closestBounds, closestActionCenter, isCarrying);
            }

            _wasCarryingLastFrame = isCarrying;
        }
    }
}
