/*
 * Cycles an Image through a looping list of sprites: enabling restarts at the first frame, and
 * each Update after the delay has passed advances one frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleUIAnimator : MonoBehaviour
{
    [SerializeField]
    Image _renderer = null;

    [SerializeField]
    Sprite[] _frames = null;

    [SerializeField]
    float _delay = 0f;

    float _nextFrame = 0f;
    int _currentFrame = 0;

    void OnEnable()
    {
        _nextFrame = Time.time + _delay;
        _currentFrame = 0;
        _renderer.sprite = _frames[_currentFrame];
    }

    void OnDisable()
    {
        _nextFrame = float.PositiveInfinity;
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time > _nextFrame)
        {
            _nextFrame = Time.time + _delay;

            // The index is incremented first and then compared. With 3 frames, index 2 becomes 3,
            // which equals Length, so it resets to 0.
            if (++_currentFrame == _frames.Length)
            {
                _currentFrame = 0;
            }
            _renderer.sprite = _frames[_currentFrame];
        }
    }
}
