/*
 * Pushes the effect by zOffset along z (default -4) when it wakes, and destroys it when CleanUp is
 * called.
 */
using UnityEngine;

using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
    public class VFXEnemyHit : MonoBehaviour
    {
        [SerializeField] private float zOffset = -4;
        
        private void Awake()
        {
            transform.position += new Vector3(0, 0, zOffset);
        }

        public void CleanUp()
        {
            Destroy(gameObject);
        }
    }
}
