using System.Collections;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
	public class CharacterSwapAnimationController : MonoBehaviour
	{
		[SerializeField] private CharacterSwapParticleSystem _particleSystem;
		[SerializeField] private ByteArray frameByteBuffer;

		public void Play(DynamicEntity entity, Frame currentFrame, Frame targetFrame)
		{
			StartCoroutine(Spawn(entity, currentFrame, targetFrame));
		}

		private IEnumerator Spawn(DynamicEntity entity, Frame currentFrame, Frame targetFrame)
		{
			//Handle position and scale.
			var selfTransform = _particleSystem.transform;
			var scale = selfTransform.localScale;
			selfTransform.localPosition = entity.transform.localPosition;
			selfTransform.localScale = new Vector3(Mathf.Sign(entity.transform.localScale.x) * scale.x, scale.y, scale.z);

			//Disable the entity and make it invisible.
			entity.DisableCollision();
			entity.enabled = false;
			entity.RendererComponent.SetInvisible();

			//Get the color data of the original frame.
			currentFrame.GetRawTextureData(frameByteBuffer);

			//Spawn.
			_particleSystem.Play(frameByteBuffer, currentFrame.width, currentFrame.height, false);

			//Get the color data of the target frame.
			targetFrame.GetRawTextureData(frameByteBuffer);

			SingletonComponent<SoundManager>.Instance.PlaySound(SingletonComponent<SoundManager>.Instance.destructSFX);
			TODO.Log("If the player died somehow during the transition, we need to bail on the coroutine and destroy the effect.");
			// Colors are swapped seven particles per fixed update, then particles return to place
			// over ten fixed updates.
			yield return _particleSystem.UpdateParticleColors(frameByteBuffer, 7);

			SingletonComponent<SoundManager>.Instance.PlaySound(SingletonComponent<SoundManager>.Instance.powerUpSFX);
			yield return _particleSystem.ReturnParticlesToStartPosition(10);

			//Enable the entity and make it visible.
			entity.RendererComponent.SetVisible();
			entity.enabled = true;
			entity.EnableCollision();

			//Destroy the particle system.
			Object.Destroy(gameObject);
		}
	}
}
