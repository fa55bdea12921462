/*
 * Plays a short rotation shake on a chosen RectTransform, and passes a sound to a callback set by
 * Initialize.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace PelvaNix.UI
{
	public class UINegativeShake : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _transformToShake;
		
		[SerializeField]
		private AudioClip _negativeSound;
		
		private Action<AudioClip> _playSound;
		private Tweener _tweener;

		public void Initialize(Action<AudioClip> playSound)
		{
			_playSound = playSound;
		}
		
		public void Play()
		{
			if (_tweener != null)
			{
				// Completes the previous shake first, so a new shake starts from the settled
				// rotation.
				_tweener.Kill(true);
			}
	
			_playSound?.Invoke(_negativeSound);
			_tweener = _transformToShake.DOShakeRotation(0.1f, 20f, 5, 0f, true);
		}
	}
}
