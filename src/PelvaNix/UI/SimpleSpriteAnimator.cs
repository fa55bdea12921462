/*
 * Cycles a SpriteRenderer through a sprite array at a fixed frame duration, reading time from
 * UnityTimeCache. Awake shows the first sprite, or disables the component if there are none.
 * OnEnable schedules the first frame change, and SetSprites and SetFrameRate replace the sequence
 * or the timing at runtime.
 */
using PelvaNix.Utilities.Time;
using UnityEngine;

namespace PelvaNix.UI
{
	public class SimpleSpriteAnimator : MonoBehaviour
	{
		[SerializeField]
		private float _frameDuration = 1f / 6f;

		[SerializeField]
		private bool _autoPlayOnAwake = true;
		
		[SerializeField]
		private Sprite[] _sprites;

		[SerializeField]
		private SpriteRenderer _renderer;

		private float _endTime;
		private int _currentSpriteIndex;
		private UnityTimeCache _unityTime;
		private int _spriteCount;

		public float CurrentFrameRate { get; private set; }

		public SpriteRenderer Renderer
		{
			get { return _renderer; }
		}

		private void Awake()
		{
			_unityTime = UnityTimeCache.Instance;
			
			if (_renderer == null)
			{
				_renderer = GetComponent<SpriteRenderer>();
			}

			_currentSpriteIndex = 0;
			if (_sprites == null || _sprites.Length == 0)
			{
				enabled = false;
				return;
			}

			_renderer.sprite = _sprites[_currentSpriteIndex];
			_spriteCount = _sprites.Length;
		}

		private void OnEnable()
		{
			_endTime = _unityTime.time + _frameDuration;
		}

		public bool ResetIfInvalid(Sprite[] sprites)
		{
			var stopped = sprites == null || sprites.Length == 0;
			if (stopped)
			{
				_sprites = null;
				_spriteCount = 0;
				_currentSpriteIndex = 0;
				_renderer.sprite = null;
				enabled = false;
			}

			return stopped;
		}

		public void SetSprites(Sprite[] sprites)
		{
			if (ResetIfInvalid(sprites)) return;
			
			_currentSpriteIndex = 0;
			_sprites = sprites;
			_spriteCount = _sprites.Length;
			_renderer.sprite = _sprites[_currentSpriteIndex];
			enabled = true;
		}

		/// <summary>
		/// A rate of 0 makes the duration infinite, so frames stop once _endTime has grown to
		/// infinity. A later rate then restarts the schedule from now.
		/// </summary>
		public void SetFrameRate(float fps)
		{
			CurrentFrameRate = fps;
			_frameDuration = 1f / fps;
			if (float.IsPositiveInfinity(_endTime) && _unityTime != null)
			{
				_endTime = _unityTime.time + _frameDuration;
			}
		}

		private void Update()
		{
			if (_sprites == null || _sprites.Length == 0)
			{
				return;
			}

			if (_unityTime.time >= _endTime)
			{
				// Advances at most one frame per Update and adds the duration to the previous
				// deadline rather than to now, so the average rate holds. For example, index 2 of
				// 3 wraps to 0.
				_currentSpriteIndex = (_currentSpriteIndex + 1) % _spriteCount;
				_renderer.sprite = _sprites[_currentSpriteIndex];
				_endTime += _frameDuration;
			}
		}
	}
}
