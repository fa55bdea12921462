using UnityEngine;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Trigger that adds its movement filter to each dynamic entity entering it and removes it on
    /// exit. The filter set counts uses, so HandleFilterAdded runs on the first use and
    /// HandleFilterRemoved when the last use ends, however many colliders or modifiers share it.
    /// </summary>
    public abstract class MovementModifierOther : MonoBehaviour
    {
        [SerializeField] private MovementFilter _filter;

        public MovementFilter Filter
        {
            get
            {
                if (_filter == null)
                {
                    _filter = ScriptableObject.CreateInstance<MovementFilter>();
                }
                return _filter;
            }
        }

        protected virtual void Start()
        {
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var entity = other.GetComponentInParent<DynamicEntity>();
            if (entity == null || entity.MovementFilters == null) return;
            if (entity.MovementFilters.AddFilter(Filter) == 1)
            {
                HandleFilterAdded(entity);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            var entity = other.GetComponentInParent<DynamicEntity>();
            if (entity == null || entity.MovementFilters == null) return;
            if (entity.MovementFilters.RemoveFilter(Filter) == 0)
            {
                HandleFilterRemoved(entity);
            }
        }

        protected abstract void HandleFilterAdded(DynamicEntity entity);

        protected abstract void HandleFilterRemoved(DynamicEntity entity);
    }
}
