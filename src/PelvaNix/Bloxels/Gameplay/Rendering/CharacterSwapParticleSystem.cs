/*
 * Animates the particles of a frame-based particle system during a character swap.
 * FinishParticleInitialization records where each particle starts. UpdateParticleColors recolors
 * particles from one palette-index byte per particle, and ReturnParticlesToStartPosition moves
 * them back to the recorded positions. Both coroutines read the live particles into the shared
 * buffer, edit them, write them back, and wait for fixed updates between steps.
 */
using System.Collections;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
	public sealed class CharacterSwapParticleSystem : FrameParticleSystem
	{
		private Vector3[] _startPositions;





		public IEnumerator ReturnParticlesToStartPosition(int numFrames)
		{
			//Get the current particles.
			var particles = _particleBuffer.Value;
			int particleCount = _particleSystem.GetParticles(particles);

			//Lerp the particles back to their start positions.
			for (int i = 1; i <= numFrames; i++)
			{
				for (int p = 0; p < particleCount; p++)
				{
					// Each step lerps from the current position, so with 10 frames the first step
					// covers 10% of the remaining distance and step 10 uses t of 1.
					particles[p].position = Vector3.Lerp(particles[p].position, _startPositions[p], i / (float)numFrames);
				}

				_particleSystem.SetParticles(particles, particleCount);
				yield return new WaitForFixedUpdate();
			}

			//Ensure that they all get to the start position.
			for (int p = 0; p < particleCount; p++)
			{
				// This also snaps particles into place when numFrames is zero or less and the loop
				// never runs.
				particles[p].position = _startPositions[p];
			}
			_particleSystem.SetParticles(particles, particleCount);
		}

		public IEnumerator UpdateParticleColors(byte[] colorData, int batchSize = 0)
		{
			var particles = _particleBuffer.Value;
			var colorLookup = ColorUtilities.AllPaletteColors;
			int particleCount = _particleSystem.GetParticles(particles);

			//Switch each particle to its new color.
			for (int i = 0; i < particleCount; ++i)
			{
				// colorData is indexed by particle, so it must hold at least particleCount
				// entries.
				particles[i].startColor = colorLookup[colorData[i]];

				//Yield every "batchSize" iterations.
				if (batchSize > 0 && i % batchSize == 0)
				{
					_particleSystem.SetParticles(particles, particleCount);
					yield return new WaitForFixedUpdate();
					// The particles are reread after the wait so that changes the system made
					// meanwhile are kept. The colors set so far survive because they were written
					// just before the wait.
					_particleSystem.GetParticles(particles);
				}
			}


			_particleSystem.SetParticles(particles, particleCount);
		}

		protected override void FinishParticleInitialization(ParticleSystem.Particle[] particles, int particleCount)
		{
			// The array is sized to the particle count at initialization, and
			// ReturnParticlesToStartPosition indexes it by the current count.
			_startPositions = new Vector3[particleCount];
			for (int i = 0; i < particleCount; ++i)
			{
				_startPositions[i] = particles[i].position;
			}
		}
	}
}
