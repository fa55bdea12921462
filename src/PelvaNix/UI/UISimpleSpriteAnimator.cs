/*
 * Cycles a UI Image through a sprite array, one sprite per frame duration read from
 * UnityTimeCache. Awake finds the Image if unassigned and shows the first sprite, or disables
 * itself when the array is empty. OnEnable sets the first deadline.
 */
using PelvaNix.Utilities.Time;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.UI
{
	public class UISimpleSpriteAnimator : MonoBehaviour
	{
		[SerializeField]
		private float _frameDuration = 1f / 6f;

		[SerializeField]
		private bool _autoPlayOnAwake = true;
		
		[SerializeField]
		private Sprite[] _sprites;

		[SerializeField]
		private Image _image;

		private float _endTime;
		private int _currentSpriteIndex;
		private UnityTimeCache _unityTime;
		private int _spriteCount;

		public float CurrentFrameRate { get; private set; }

		public Image Image
		{
			get { return _image; }
		}

		private void Awake()
		{
			_unityTime = UnityTimeCache.Instance;
			
			if (_image == null)
			{
				_image = GetComponent<Image>();
			}

			_currentSpriteIndex = 0;
			if (_sprites == null || _sprites.Length == 0)
			{
				enabled = false;
				return;
			}

			_image.sprite = _sprites[_currentSpriteIndex];
			_spriteCount = _sprites.Length;
		}

		private void OnEnable()
		{
			_endTime = _unityTime.time + _frameDuration;
		}

		/// <summary>
		/// Clears the sequence and blanks the Image when given null or an empty array, and reports
		/// whether it did so.
		/// </summary>
		public bool ResetIfInvalid(Sprite[] sprites)
		{
			var stopped = sprites == null || sprites.Length == 0;
			if (stopped)
			{
				_sprites = null;
				_spriteCount = 0;
				_currentSpriteIndex = 0;
				_image.sprite = null;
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
			_image.sprite = _sprites[_currentSpriteIndex];
			enabled = true;
		}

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
				// The deadline advances from the previous one, not from now. With the default 1/6
				// s duration and a deadline at 1.0 s, a frame at 1.2 s switches once and sets the
				// next deadline to about 1.167 s.
				_currentSpriteIndex = (_currentSpriteIndex + 1) % _spriteCount;
				_image.sprite = _sprites[_currentSpriteIndex];
				_endTime += _frameDuration;
			}
		}
	}
}
