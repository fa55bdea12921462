/*
 * Times a long press for the InputReceiver on the same object. Being enabled means a press is
 * pending, so Update polls only then.
 */
using UnityEngine;

namespace PelvaNix.UI
{
	public class LongPressTimer : MonoBehaviour
	{
		private const float DEFAULT_INTERVAL = 1.0f / 3.0f;
		
		[Tooltip("Use this field to specify a custom interval to trigger a long press.")]
		[SerializeField]
		private float _interval = DEFAULT_INTERVAL;

		private float _timeThreshold;
		private InputReceiver _inputReceiver;
			
		private void OnValidate()
		{
			if (!Application.isPlaying)
			{
				enabled = false;
			}
		}
		
		private void Awake()
		{
			_inputReceiver = GetComponent<InputReceiver>();
		}
		
		private void Update()
		{
			// Fires once. With the default 1/3 s interval, a press at 5.0 s triggers on the first
			// frame at or after about 5.333 s, and then the timer disables itself.
			if (Time.time >= _timeThreshold)
			{
				_inputReceiver.LongPress();
				StopCheckingForLongPress();
			}
		}

		public void StartCheckingForLongPress()
		{
			_timeThreshold = Time.time + _interval;
			enabled = true;
		}

		public void StopCheckingForLongPress()
		{
			enabled = false;
		}
	}
}
