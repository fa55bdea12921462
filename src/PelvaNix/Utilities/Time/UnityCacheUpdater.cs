/*
 * Keeps the shared Unity time cache current. It fills the cache from Unity's time on wake and
 * again at Start. While enabled, it sits in both the update and the fixed-update group, so each
 * managed tick refreshes the matching cached values.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Time
{
    [DisallowMultipleComponent]
    public sealed class UnityCacheUpdater : SingletonComponent<UnityCacheUpdater>, IUpdate, IFixedUpdate
    {
        [Header("Depencencies")]
        [SerializeField] HashSetIUpdate _updateGroup;
        public HashSetIUpdate UpdateGroup => _updateGroup;

        [SerializeField] HashSetIFixedUpdate _fixedUpdateGroup;
        public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;

        UnityTimeCache _cache;

        protected override void AwakeInit()
        {
            _cache = UnityTimeCache.Instance;
            _cache.SetToCurrentUnityTime();
        }

        /// <summary>
        /// Membership follows the enabled state, so the cache stops refreshing while this component
        /// is off.
        /// </summary>
        void OnEnable()
        {
            _updateGroup.Values.Add(this);
            _fixedUpdateGroup.Values.Add(this);
        }

        void OnDisable()
        {
            _updateGroup.Values.Remove(this);
            _fixedUpdateGroup.Values.Remove(this);
        }

        void Start()
        {
            _cache.SetToCurrentUnityTime();
        }

        public void ManagedUpdate()
        {
            _cache.Update();
        }

        public void ManagedFixedUpdate()
        {
            _cache.FixedUpdate();
        }
    }
}
