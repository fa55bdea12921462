/*
 * Two jump effects scale their particle systems to the character's size in Play and then schedule
 * their own destruction. `JumpFXDust` scales a particle system and its mirrored twin, while
 * `JumpFXSparkle` scales a single system.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;

namespace PelvaNix.Bloxels.Gameplay.FX
{
    public class JumpFXDust : MonoBehaviour, IJumpFX
    {
        [SerializeField] ParticleSystem _particles;
        [SerializeField] ParticleSystem _particlesMirror;

        public void Play(EntityMeshRenderer renderer, CharacterConfig config)
        {
            // 1 for Normal, 2 for Double, 3 for Triple; any other size falls back to 1.
            float scale = 1;
            switch (config.size)
            {
                case CharacterConfig.Size.Double: scale *= 2; break;
                case CharacterConfig.Size.Triple: scale *= 3; break;
            }

            _particles.transform.localScale = new Vector3(scale, scale, scale);
            _particlesMirror.transform.localScale = new Vector3(scale, scale, scale);
            // The whole object, mirror included, is removed after the first system's main
            // duration.
            Destroy(gameObject, _particles.main.duration);
		}
    }

    public class JumpFXSparkle : MonoBehaviour, IJumpFX
    {
        [SerializeField] ParticleSystem _particles;
        
        public void Play(EntityMeshRenderer renderer, CharacterConfig config)
        {
            float scale = 1;
            switch (config.size)
            {
                case CharacterConfig.Size.Double: scale *= 2; break;
                case CharacterConfig.Size.Triple: scale *= 3; break;
            }

            _particles.transform.localScale = new Vector3(scale, scale, scale);
            // Destroys the whole effect object once the system's main duration has elapsed.
            Destroy(gameObject, _particles.main.duration);
        }
    }
}
