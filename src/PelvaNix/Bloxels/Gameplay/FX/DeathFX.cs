/*
 * Three death effects share the `Play(renderer, config)` entry point, which plays a sound and
 * scales the effect by the character's size. `DeathFXBye` shows the dead entity's cached mesh and
 * shakes it with Perlin noise every frame. It also holds a visibility reference on that mesh until
 * it is disabled or destroyed. `DeathFXClassic` is a particle burst that removes itself after its
 * duration, and `DeathFXPurpleCloud` randomly picks an animation variant and a horizontal flip.
 * Both animator-driven effects remove themselves when an animation event calls
 * `AnimatorNotifyFinished`.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;

namespace PelvaNix.Bloxels.Gameplay.FX
{
    public class DeathFXBye : MonoBehaviour, IDeathFX
    {
        [SerializeField] MeshFilter _meshFilter;
        [SerializeField] AudioClip _sfx;
        [SerializeField] AudioClip _fallSfx;
        [Tooltip("Distance covered per second along X axis of Perlin plane")]
        [SerializeField] float _perlinScale = 1;
        [Tooltip("Magnitude of perlin shake on position")]
        [SerializeField] float _shakeMagnitude;
        /// <summary>
        /// Random start point on the noise X axis, set in Play, so effects spawned together do not
        /// shake in step.
        /// </summary>
        float _perlinStartOffset;
        [SerializeField] Transform _shakeContainerTransform;

        /// <summary>
        /// Borrowed from the renderer in Play and null until then, which is why both unregister
        /// calls check it first.
        /// </summary>
        MeshCache.CachedMesh _cachedMesh;

        /// <summary>
        /// Releases the visibility reference taken in Play, passing the same instance ID used to
        /// register it and the current fixed time.
        /// </summary>
        void OnDisable()
        {
            if (_cachedMesh != null)
                _cachedMesh.UnregisterVisibleRendererReference(GetInstanceID(), Time.fixedTime);
        }

        void OnDestroy()
        {
            if (_cachedMesh != null)
                _cachedMesh.UnregisterVisibleRendererReference(GetInstanceID(), Time.fixedTime);
        }

        void Update()
        {
            // X and Y read the same moving X coordinate on two separate noise rows (0.25 and
            // 0.75), so the axes wobble independently; PerlinNoise gives roughly 0 to 1, so each
            // offset stays near 0 to _shakeMagnitude.
            float shakeX = _shakeMagnitude * Mathf.PerlinNoise(_perlinStartOffset + Time.time * _perlinScale, 0.25f);
            float shakeY = _shakeMagnitude * Mathf.PerlinNoise(_perlinStartOffset + Time.time * _perlinScale, 0.75f);
            
            // Z is reset to -0.95 every frame; only X and Y shake.
            _shakeContainerTransform.localPosition = new Vector3(shakeX, shakeY, -0.95f);
        }

        public void Play(EntityMeshRenderer renderer, CharacterConfig config)
        {
            SoundManager.Instance.PlaySound(_sfx);
            _perlinStartOffset = Random.Range(0f, 1f);

            // The filter shares the renderer's current mesh instead of building its own;
            // registering this instance keeps the mesh counted as visible while the effect lives.
            _cachedMesh = renderer.CurrentCachedMesh;
            _meshFilter.mesh = _cachedMesh.SharedMesh;
            _cachedMesh.RegisterVisbleRendererReference(GetInstanceID());

            // Base scale 1/13 times the size factor: Normal stays 1/13, Double gives 2/13, Triple
            // 3/13; any other size keeps the base.
            float xzScale = 1f / 13f;
            switch (config.size)
            {
                case CharacterConfig.Size.Double: xzScale *= 2; break;
                case CharacterConfig.Size.Triple: xzScale *= 3; break;
            }

            // The sign of the owning entity's X scale mirrors the mesh to match its facing: with
            // entity scale -1 on X, flipX is -1 and the mesh scale becomes (-s, -s, s); Y is
            // always negated.
            int flipX = (int)Mathf.Sign(renderer.GetComponentInParent<Platformer2D.Entity>().transform.localScale.x);
            _meshFilter.transform.localScale = new Vector3(xzScale * flipX, xzScale * -1f, xzScale);
            // Takes the renderer's X and Y but keeps this effect's own Z.
            transform.position = new Vector3(renderer.transform.position.x, renderer.transform.position.y, transform.position.z);
        }

        // Oneshot Animation Events / Anim Notifiers
        void AnimatorNotifyFallStart() => SoundManager.Instance.PlaySound(_fallSfx);
        /// <summary>
        /// Fired by an animation event at the end of the clip; the effect destroys its own object.
        /// </summary>
        void AnimatorNotifyFinished() => Destroy(gameObject);

    }

    [RequireComponent(typeof(ParticleSystem))]
    public sealed class DeathFXClassic : MonoBehaviour, IDeathFX
    {
        [SerializeField, HideInInspector] ParticleSystem _particles;
        [SerializeField] AudioClip _sfx;

        /// <summary>
        /// Editor reset callback that fills the hidden particle reference; the ParticleSystem is
        /// required on this object.
        /// </summary>
        void Reset()
        {
            this.GetComponentForced(ref _particles);
        }

        public void Play(EntityMeshRenderer renderer, CharacterConfig config)
        {
            SoundManager.Instance.PlaySound(_sfx);

            // Integer factor 1, 2 or 3 by size, applied uniformly on all axes.
            int scale = 1;
            switch (config.size)
            {
                case CharacterConfig.Size.Normal: scale = 1; break;
                case CharacterConfig.Size.Double: scale = 2; break;
                case CharacterConfig.Size.Triple: scale = 3; break;
            }

            transform.localScale = new Vector3(scale, scale, scale);
            // Removal is timed by the main module's duration, not by how long individual particles
            // live.
            Destroy(gameObject, _particles.main.duration);
        }
    }

    public sealed class DeathFXPurpleCloud : MonoBehaviour, IDeathFX
    {
        /// <summary>
        /// Animator state played instead of the default one on the variant branch.
        /// </summary>
        const string VARIANT_STATE_NAME = "VFX-enemy-death-variant";

        [SerializeField] Animator _animator;
        [SerializeField] AudioClip _sfx;

        public void Play(EntityMeshRenderer renderer, CharacterConfig config)
        {
            SoundManager.Instance.PlaySound(_sfx);

            // About half of deaths play the variant; otherwise the animator stays in its default
            // state.
            if (Random.Range(0f, 1f) > 0.5f)
            {
                _animator.Play(VARIANT_STATE_NAME);
            }

            int scale = 1;
            switch (config.size)
            {
                case CharacterConfig.Size.Normal: scale = 1; break;
                case CharacterConfig.Size.Double: scale = 2; break;
                case CharacterConfig.Size.Triple: scale = 3; break;
            }

            // A separate coin flip mirrors X only; for example, Double with a flip gives scale
            // (-2, 2, 2).
            int flip = Random.Range(0f, 1f) > 0.5f ? -1 : 1;
            transform.localScale = new Vector3(scale * flip, scale, scale);
        }

        /// <summary>
        /// Animation event at the end of either state; destroys the effect.
        /// </summary>
        void AnimatorNotifyFinished() => Destroy(gameObject);
    }
}
