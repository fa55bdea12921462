/*
 * Recycles instances of a prefab's component T instead of creating and destroying them. Awake
 * fills a stack with _initialSize instances, each parented under the pool and told its pool. Spawn
 * pops one, first adding _expansionSize more when the stack is empty. Despawn reparents a
 * component under the pool and pushes it back. Subclasses hook creation, spawn and despawn through
 * the three virtual methods.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Utilities
{
    public abstract class ComponentPool<T,U> : MonoBehaviour, ISpawner<T>
        where T : Component, IPooledComponent<T, U>
        where U : ComponentPool<T, U>
    {
        [SerializeField] private GameObject _prefab;
        [SerializeField] private int _initialSize;
        [SerializeField] private int _expansionSize;

        /// <summary>
        /// Hides Component.transform; it is filled in OnValidate in the editor and serialized, so
        /// the value is there at runtime.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        public Transform transform;

        private void OnValidate()
        {
            transform = gameObject.transform;
        }

        private Stack<T> _pool = new Stack<T>();

        private void Awake()
        {
            WarmUp();
        }

        protected void WarmUp()
        {
            Expand(_initialSize);
        }

        private void Expand(int size)
        {
            // U is the concrete pool type, so each component gets a typed reference back to its
            // pool.
            var pool = this as U;

            for (int i = 0; i < size; i++)
            {
                T newPooledComponent = Instantiate(_prefab, transform).GetComponent<T>();
                newPooledComponent.Pool = pool;

                InitializePooledComponent(newPooledComponent);

                _pool.Push(newPooledComponent);
            }
        }

        protected virtual void InitializePooledComponent(T pooledComponent) { }

        protected virtual void PrepareSpawnPooledComponent(T pooledComponent) { }

        protected virtual void PrepareDespawnPooledComponent(T pooledComponent) { }

        public T Spawn()
        {
            // With an _expansionSize of 0 the stack stays empty, and Pop throws
            // InvalidOperationException.
            if (_pool.Count == 0)
            {
                Expand(_expansionSize);
            }

            T pooledComponentToSpawn = _pool.Pop();
            PrepareSpawnPooledComponent(pooledComponentToSpawn);
            return pooledComponentToSpawn;
        }

        public void Despawn(T component)
        {
            PrepareDespawnPooledComponent(component);

            component.transform.SetParent(transform);

            _pool.Push(component);
        }
    }
}
