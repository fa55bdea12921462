using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Effect of a power-up dropped back into the level: its particles play and the block pops up
    /// from a smaller scale.
    /// </summary>
    public sealed class PowerupDropFX : MonoBehaviour
    {
        [SerializeField] private ParticleSystem _particles;
        [SerializeField] private float _duration = 0.3f;
        private float _elapsed = -1f;

        public void Play()
        {
            if (_particles != null) _particles.Play();
            _elapsed = 0f;
            transform.localScale = Vector3.zero;
        }

        private void Update()
        {
            if (_elapsed < 0f) return;
            _elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(_elapsed / _duration);
            transform.localScale = Vector3.one * t;
            if (t >= 1f) _elapsed = -1f;
        }
    }
}
