/*
 * Plays the cartridge-insert animation. Play fires the animator trigger, and animation events call
 * the Animation_ methods to play the sweep and insert sounds and, at the end, report completion.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public class PlayInfoCartAnimation : MonoBehaviour
	{
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private Cartridge _cartridgeVisualizer;
		[SerializeField]
		private AudioClip _insertClip;
		[SerializeField]
		private AudioClip _sweep;

		private SoundManager _soundManager;
		private ICartAnimationListener _controller;

		private SharedGameMeta _sharedGameMeta;
		private GameMetaData _gameMetaData;

		/// <summary>
		/// These trigger names must match parameters in the animator controller.
		/// </summary>
		private const string _cartIntoConsole = "Play";
		private const string _eject = "Eject";

		/// <summary>
		/// Init must run before the animation ends, since the end event hands the stored shared and
		/// game metadata to the listener.
		/// </summary>
		public void Init(ICartAnimationListener listener, SoundManager soundManager, SharedGameMeta sharedGameMeta, GameMetaData gameMeta)
		{
			_controller = listener;
			_soundManager = soundManager;
			_sharedGameMeta = sharedGameMeta;
			_gameMetaData = gameMeta;
		}

		public void Play()
		{
			_animator.SetTrigger(_cartIntoConsole);
		}

		public void SetCartridgeStyles(CartridgeOptions options)
		{
			_cartridgeVisualizer.Initialize(options);
		}

		///ANIMATION EVENTS
		public void Animation_OnStart()
		{
			_soundManager.PlaySound(_sweep);
		}

		public void Animation_OnInsertCart()
		{
			_soundManager.PlaySound(_insertClip);
		}

		public void Animation_OnEnd()
		{
			_controller.OnCartAnimationComplete(_sharedGameMeta, _gameMetaData);
		}
	}
}
