/// Used to manage cached event calls for every physics update
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    public class PhysicsEventManager : SingletonComponent<PhysicsEventManager>
    {
        [SerializeField] private PhysicsEventCache _eventCache;

        /// <summary>
        /// Drained once per fixed step, so all damage queued between two fixed updates lands as one
        /// hit per target.
        /// </summary>
        private void FixedUpdate()
        {
            _eventCache.ProcessEvents();
        }
    }
}
