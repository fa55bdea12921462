using System.Collections;
using UnityEngine;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
    using static ColorUtilities;
    using static Math;

    public sealed class FrameDissolveParticleSystem : FrameParticleSystem
    {
        private Vector3[] _startPositions;

        public override void Play(byte[] colorData, int width, int height, bool includeBlank)
        {
            // Blank pixels are always skipped here, whatever the caller passes, so only coloured
            // pixels become particles to dissolve.
            base.Play(colorData, width, height, false);

            StartCoroutine(AnimateParticles());
        }

        protected override void FinishParticleInitialization(ParticleSystem.Particle[] particles, int particleCount)
        {
            // Snapshot of the laid-out positions; the dissolve reads columns from these rather
            // than from live particles, which may already have moved.
            _startPositions = new Vector3[particleCount];
            for(int i = 0; i < particleCount; i++)
            {
                _startPositions[i] = particles[i].position;
            }
        }

        /// <summary>
        /// Walks particles from the last index down, releasing one group of equal start height per
        /// fixed step; everything not yet released is held at full duration so it stays put.
        /// </summary>
        private IEnumerator AnimateParticles()
        {
            ParticleSystem.Particle[] particles = _particleBuffer.Value;
            int particleCount = _particleSystem.GetParticles(particles);

            Color32[] palette = AllPaletteColors;
            // Index 8 of the palette is used as the flash colour for released particles.
            Color32 white = palette[8];

            float duration = _particleSystem.main.duration;
            var startLifetimeCurve = _particleSystem.main.startLifetime;

            int currentParticleIndex = particleCount - 1;
            float columnMax = 0;
            float nextPosY = 0;

            // -- store the current number of alive particles to see if any particles have died
            int currentParticlesAlive = particleCount;
            // Stops early as soon as the live count differs from the emitted count, since indices
            // would no longer match the stored start positions.
            while(currentParticleIndex >= 0)
            {
                // -- break coroutine if particles have died
                if(currentParticlesAlive != particleCount)
                {
                    break;
                }

                // -- find the current highest particle
                do
                {
                    columnMax = _startPositions[currentParticleIndex].y;

                    if(currentParticleIndex - 1 >= 0)
                    {
                        nextPosY = _startPositions[currentParticleIndex - 1].y;
                    }

                    // -- after found highest particle in column, set current particle's color to white
                    particles[currentParticleIndex].startColor = white;
                    // Resets released particles to the lifetime sampled at time 0 of the
                    // start-lifetime curve, so they begin expiring from here.
                    particles[currentParticleIndex].remainingLifetime = startLifetimeCurve.Evaluate(0);

                    currentParticleIndex--;

                    // -- while loop will stop if the current particle does not belong to the same column
                } while(currentParticleIndex >= 0 && Math.ApproximatelyEqual(columnMax, nextPosY, 0.0000001f));

                // -- keep the remaining particles alive for the full duration
                for(int i = 0; i <= currentParticleIndex; i++)
                {
                    particles[i].remainingLifetime = duration;
                }

                // -- set particles
                _particleSystem.SetParticles(particles, particleCount);

                // One group per physics step: a frame with 10 distinct rows takes 10 fixed steps
                // to release fully.
                yield return new WaitForFixedUpdate();

                // -- store the current number of alive particles
                currentParticlesAlive = _particleSystem.GetParticles(particles);
            }
        }
    }
}
