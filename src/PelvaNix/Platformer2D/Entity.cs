/*
 * Base class for gameplay entities. In the editor, OnValidate fills the hidden references: the
 * transform, the single child EntityRenderer and an optional child named "Collision". At runtime
 * it remembers the coordinate it was loaded at and reports lifecycle changes through events. Kill
 * raises OnKill, clears every OnKill subscriber, and then runs HandleDeath, which by default calls
 * Unload(true). Unload raises OnUnload with both the loaded coordinate and the rounded current
 * coordinate. Collision is switched on and off by activating or deactivating the "Collision" child
 * object.
 */
using PelvaNix.Utilities;
using System;
using UnityEngine;
using static PelvaNix.Platformer2D.Entity;

namespace PelvaNix.Platformer2D
{
    public abstract class Entity : MonoBehaviour
    {
        /// <summary>
        /// This public field hides the inherited transform and is serialized. It is only assigned
        /// in GatherHiddenFieldReferences, during editor validation.
        /// </summary>
        [HideInInspector] public Transform transform;
        [HideInInspector, SerializeField] protected EntityRenderer rendererComponent;
        [SerializeField, HideInInspector] protected GameObject colliderObject;
        [SerializeField] private AudioClip _hitAudioClip;
        public EntityRenderer RendererComponent => rendererComponent;
        public AudioClip HitAudioClip => _hitAudioClip;
        protected IntPoint2D loadedCoordinate = IntPoint2D.defaultPoint;

        public event HandleEntityInteraction OnKill;
        public event HandleEntityInteraction OnHit;
        public event HandleUnload OnUnload;
        public delegate void HandleEntityInteraction(Entity entity);
        public delegate void HandleUnload(Entity entity, IntPoint2D originalCoordinate, IntPoint2D currentCoordinate, bool shouldRespawn);

        private void GatherHiddenFieldReferences()
        {
            transform = gameObject.transform;
            rendererComponent = GetExactlyOneChildReference<EntityRenderer>(gameObject);

            /* Find inactive transforms */
            colliderObject = null;
            // Only a direct child with this exact name is matched. When there is none,
            // colliderObject stays null, which the enable and disable methods check for.
            colliderObject = transform.Find("Collision")?.gameObject;
        }

        /// <summary>
        /// Inactive children are searched too. Zero matches or two or more matches throw, so the
        /// caller either gets the single component or stops.
        /// </summary>
        protected static T GetExactlyOneChildReference<T>(GameObject root) where T : Component
        {
            T[] components = root.GetComponentsInChildren<T>(true);
            if (components == null || components.Length == 0 || components.Length > 1)
            {
                throw new Exception($"{nameof(Entity)} must have exactly one {typeof(T).Name} among its child objects.");
            }
            return components[0];
        }

        protected virtual void OnValidate()
        {
            /* Avoid modifying scene or assets while in playmode or baking lighting. */
            if (Application.isPlaying) return;
            /* Errored because of the serialization stack. */
            if (gameObject.transform is RectTransform) throw new Exception($"Gameplay entity cannot have a RectTransform.");
            GatherHiddenFieldReferences();
        }

        public static bool CheckEntityInParent<T>(T componentToCheck, out Entity attachedEntity) where T : MonoBehaviour
        {
            // Only the immediate parent is checked. The method never returns false, because a
            // missing Entity throws instead.
            attachedEntity = componentToCheck.transform.parent.GetComponent<Entity>();
            if (attachedEntity == null)
            {
                throw new Exception($"{typeof(T)} must have a parent gameObject with an {typeof(Entity)} component.");
            }
            return true;
        }

        public void EnableCollision()
        {
            /* Enable the collider component if the player is respawning */
            if (colliderObject != null && !colliderObject.activeSelf)
            {
                colliderObject.SetActive(true);
            }
        }

        public void DisableCollision()
        {
            if (colliderObject != null && colliderObject.activeSelf)
            {
                colliderObject.SetActive(false);
            }
        }

        #region Class Functions
        public virtual void Load(IntPoint2D coordinate)
        {
            loadedCoordinate = coordinate;
        }

        public virtual void Unload(bool permanent)
        {
            if (transform == null || transform.gameObject == null) return;
            // Positions are rounded to the nearest grid point. For example, local (2.6, -0.4)
            // becomes (3, 0).
            IntPoint2D currentCoordinate = new IntPoint2D(Mathf.RoundToInt(transform.localPosition.x), Mathf.RoundToInt(transform.localPosition.y));
            OnUnload?.Invoke(this, loadedCoordinate, currentCoordinate, permanent); //You don't have to respawn to be unloaded unfortunately!
        }

        public void Kill()
        {
            OnKill?.Invoke(this);
            // Clearing after the call means each subscriber is told only once. A second Kill still
            // runs HandleDeath but notifies no OnKill listeners.
            OnKill = null;
            HandleDeath();
        }

        protected virtual void HandleDeath()
        {
            Unload(true);
        }

        public void Hit()
        {
            OnHit?.Invoke(this);
        }

        public void SetCollisionLayer(int layer)
        {
            colliderObject.layer = layer;
        }

        public virtual void SetPositionDelta(Vector3 deltaLocalPosition)
        {
            transform.localPosition += deltaLocalPosition;
        }

        public virtual void SetPostion(Vector3 localPosition)
        {
            transform.localPosition = localPosition;
        }
        #endregion
    }
}
