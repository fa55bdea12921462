/*
 * This hit effect registers itself with a managed update group when enabled, optionally mirrors
 * itself horizontally, and plays a random clip from its list. It destroys itself once its particle
 * system's main duration has passed, counted in its own accumulated time.
 */
using UnityEngine;
using Time = PelvaNix.Utilities.Time;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
    public sealed class VFXProjectileHit : MonoBehaviour, Time.IUpdate
    {
        [SerializeField] private Time.HashSetIUpdate _updateGroup;
        [SerializeField] private ParticleSystem _particles;
        [SerializeField] private AudioClip[] _sfx;
        [Header("Config")]
        [SerializeField] private bool _randomFlip;
        public Time.HashSetIUpdate UpdateGroup { get => _updateGroup; }

        private Time.UnityTimeCache _unityTime;
        private float _currentTime;
        private float _expirationTime;

        private void OnEnable()
        {
            _unityTime = Time.UnityTimeCache.Instance;
            _currentTime = _unityTime.time;
            // Expiry uses only the main duration; e.g. a time of 10 with a duration of 0.5 expires
            // at 10.5.
            _expirationTime = _currentTime + this._particles.main.duration;

            _updateGroup.Values.Add(this);

            // -- randomly flip image
            if(this._randomFlip && UnityEngine.Random.Range(0f, 1) < 0.5f)
            {
                Vector3 scale = this.transform.localScale;
                this.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
            }

            // -- play sfx
            if(this._sfx.Length > 0)
            {
                SoundManager.PlayProjectileSoundRandom(this._sfx);
            }
        }

        /// <summary>
        /// Removal goes through the update manager's delayed path rather than editing the set
        /// directly.
        /// </summary>
        private void OnDisable() 
            => Utilities.SingletonComponent<Time.UpdateManager>.Instance.RemoveListenerDelayed(_updateGroup, this);

        public void ManagedUpdate()
        {
            // Checked before advancing, so destruction happens on the update after the time
            // crosses expiry.
            if(_currentTime >= _expirationTime)
            {
                Destroy(gameObject);
                return;
            }

            _currentTime += _unityTime.deltaTime;
        }
    }
}
