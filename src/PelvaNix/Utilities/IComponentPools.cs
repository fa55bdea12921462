/*
 * Lets pooled Unity components return themselves to a pool. The generic constraints tie each
 * component type to its pool type, so Pool is strongly typed.
 */
using UnityEngine;

namespace PelvaNix.Utilities
{
    public interface IReturnToPool
    {
        void Despawn();
    }

    public interface IPooledComponent<T, U> : IReturnToPool where T : Component, IPooledComponent<T, U> where U : ComponentPool<T, U>
    {
        U Pool { get; set; }
    }
}
