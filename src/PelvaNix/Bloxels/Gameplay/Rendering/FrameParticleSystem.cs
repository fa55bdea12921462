using UnityEngine;
using Variables = PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
    using System;
    using static ColorUtilities;

    /// <summary>
    /// Turns a byte-per-pixel frame into one particle per pixel, coloured through the palette and
    /// laid out on a unit grid.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class FrameParticleSystem : MonoBehaviour
    {
        public Transform transform;

        /// <summary>
        /// Shifts the grid so pixel (0,0) sits at (-6,-6) relative to the system.
        /// </summary>
        [SerializeField] private Vector3 _offset = new Vector3(-6f, -6f, 0);
        [SerializeField] protected ParticleSystem _particleSystem;
        [SerializeField] protected Variables.ParticleArray _particleBuffer;

        private void Reset()
        {
            GatherComponentReferences();
            // Starts disabled when first added in the editor.
            enabled = false;
        }

        protected void GatherComponentReferences()
        {
            transform = gameObject.transform;
            _particleSystem = GetComponent<ParticleSystem>();
            if(_particleSystem == null)
            {
                throw new NullReferenceException($"{nameof(FrameParticleSystem)} requires a {nameof(ParticleSystem)} component.");
            }
        }

        /// <summary>
        /// colorData is row-major, width*height bytes, each a palette index. The particle buffer
        /// must hold at least colorData.Length entries.
        /// </summary>
        public virtual void Play(byte[] colorData, int width, int height, bool includeBlank)
        {
            int count = colorData.Length;

            // -- Plays the particle system and emits one particle per byte
            _particleSystem.Play(true); 
            // Emits one particle per byte even when blanks are skipped; when they are, the count
            // passed on below is reduced to the coloured-pixel count.
            _particleSystem.Emit(count);

            // -- Copies the emitted particles into the buffer
            var particles = _particleBuffer.Value;
            // The particles are only read back here and filled in below, so Emit and GetParticles
            // must come before the layout loops.
            _particleSystem.GetParticles(particles);

            Color32[] palette = AllPaletteColors;
            Vector3 offset = this._offset;
            if(includeBlank)
            {
                // -- y is the height, or the rows of pixels
                for(int y = 0, byteIndex = 0; y < height; y++)
                {
                    // -- x is the width, or the columns of pixels
                    for(int x = 0; x < width; x++)
                    {
                        ParticleSystem.Particle p = particles[byteIndex];
                        p.startColor = palette[colorData[byteIndex]];
                        p.position = offset + new Vector3(x, y);
                        particles[byteIndex] = p;
                        byteIndex++;
                    }
                }
            }
            else
            {
                // -- y is the height, or the rows of pixels
                // -- byteIndex is incremented checking every byte of the colorData array
                // -- p is taken using an index that only increments when a non-zero color data is found
                int i = 0;
                for(int y = 0, byteIndex = 0; y < height && i < count; y++)
                {
                    // -- x is the width, or the columns of pixels
                    for(int x = 0; x < width && i < count; x++)
                    {
                        byte b = colorData[byteIndex];
                        if(b != 0)
                        {
                            ParticleSystem.Particle p = particles[i];
                            p.startColor = palette[b];
                            p.position = offset + new Vector3(x, y);
                            particles[i] = p;
                            i++;
                        }
                        byteIndex++;
                    }
                }
                count = i;
            }

            // -- subclasses override function to initialize particle variables with current particle system variables
            FinishParticleInitialization(particles, count);

            // -- Sets particle system particles with count
            _particleSystem.SetParticles(particles, count);
        }

        /// <summary>
        /// Hook called after layout and before SetParticles; overrides see final positions and
        /// colours.
        /// </summary>
        protected virtual void FinishParticleInitialization(ParticleSystem.Particle[] particles, int particleCount) { }
    }
}
