/*
 * Scales MovementConfig values with multiplier assets and gathers active filters into a
 * reference-counted set. MovementFilter.Apply multiplies seven config fields in place.
 * MovementFilterSet counts how many times each filter was added. ApplyFilters copies a base config
 * into an output and applies each distinct filter to it once.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Platformer2D
{
    [CreateAssetMenu(menuName = "PelvaNix/Platformer2D/MovementFilter")]
    public class MovementFilter : ScriptableObject
    {
        #region Serialized Fields
        /// <summary>
        /// Defaults of 1 leave values unchanged. A run speed scale of 0.5 turns a runSpeed of 5
        /// into 2.5.
        /// </summary>
        [SerializeField] public float _gravityScale = 1f;
        [SerializeField] public float _jumpGravityScale = 1f;
        [SerializeField] public float _shortJumpGravityScale = 1f;

        [SerializeField] public float _runSpeedScale = 1f;
        [SerializeField] public float _groundDampingScale = 1f;
        [SerializeField] public float _inAirDampingScale = 1f;
        [SerializeField] public float _jumpHeightScale = 1f;
        #endregion

        /// <summary>
        /// Changes the given config in place, so applying it twice to the same object compounds the
        /// scales. terminalFallingVelocity is left as it is.
        /// </summary>
        public void Apply(MovementConfig movement)
        {
            movement.gravity *= _gravityScale;
            movement.jumpGravity *= _jumpGravityScale;
            movement.shortJumpGravity *= _shortJumpGravityScale;
            movement.runSpeed *= _runSpeedScale;
            movement.groundDamping *= _groundDampingScale;
            movement.inAirDamping *= _inAirDampingScale;
            movement.jumpHeight *= _jumpHeightScale;
        }

        /// <summary>
        /// SetAll(1) resets every scale so Apply has no effect.
        /// </summary>
        public void SetAll(float value)
        {
            _gravityScale = value;
            _jumpGravityScale = value;
            _shortJumpGravityScale = value;
            _runSpeedScale = value;
            _groundDampingScale = value;
            _inAirDampingScale = value;
            _jumpHeightScale = value;
        }
    }

    [CreateAssetMenu(menuName = "PelvaNix/Platformer2D/Arrays/MovementFilter")]
    public sealed class MovementFilterArray : ArrayReference<MovementFilter> { }

    public class MovementFilterSet
    {
        /// <summary>
        /// Maps each filter asset to how many times it has been added. The key is removed when its
        /// count drops to zero.
        /// </summary>
        private readonly Dictionary<MovementFilter, int> _filters = new Dictionary<MovementFilter, int>();

        /// <summary>
        /// Returns the new count: 1 for the first add, then 2, 3 and so on.
        /// </summary>
        public int AddFilter(MovementFilter filter)
        {
            var count = 0;
            if (!_filters.TryGetValue(filter, out count))
            {
                count = 1;
                _filters.Add(filter, count);
                
                return count;
            }

            _filters[filter] = count += 1;
            return count;
        }

        /// <summary>
        /// A filter not in the set returns 0 and nothing changes. Otherwise the count drops by one,
        /// and the entry is removed when it reaches zero.
        /// </summary>
        public int RemoveFilter(MovementFilter filter)
        {
            var count = 0;
            if (!_filters.TryGetValue(filter, out count))
            {
                return count;
            }

            if (count == 1)
            {
                _filters.Remove(filter);
                return 0;
            }

            _filters[filter] = count -= 1;
            return count;
        }

        public void Clear()
        {
          _filters.Clear();
        }

        public void ApplyFilters(MovementConfig input, MovementConfig output)
        {
            // Copying first keeps the input unchanged and stops repeated calls on the same output
            // from compounding.
            input.CopyTo(output);
            // apply filters
            foreach(var kp in _filters)
            {
                var filter = kp.Key;
                filter.Apply(output);
            }
        }
    }
}
