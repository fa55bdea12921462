/*
 * Sets starting HP from a byte lookup indexed by intensity, then resets current HP. OnValidate
 * reapplies this whenever the value is edited in the Inspector.
 */
using PelvaNix.Platformer2D;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class DestructibleController : TakeDamageController, IConfigurable
    {
        [SerializeField]
        [Range(0, 2)]
        private byte _intensity;

        [SerializeField]
        private ByteArray _hpLookup;

        public byte Intensity => _intensity;

        private void OnValidate()
        {
            SetIntensity(_intensity);
        }

        public void SetIntensity(byte intensity)
        {
            _intensity = intensity;
            // Intensity is limited to 0..2 in the Inspector; with no lookup assigned, HP falls
            // back to 1.
            int hp = _hpLookup != null ? _hpLookup[_intensity] : 1;
            startingHP.SetValue(hp);
            ResetHP();
        }
    }
}
