/*
 * Fades an Image's alpha from 0 to 1 over an in-time and back to 0 over an out-time inside a
 * coroutine, enabling the image only while it flashes. Flash stores both durations and starts the
 * routine only when none is running. A call made during a flash only replaces the durations the
 * routine has yet to read. The routine clears its handle when it finishes, so the next call can
 * start a new flash.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;



[RequireComponent(typeof(Image))]
public class UIImageFlash : MonoBehaviour
{
    [SerializeField]
    private Image _image;

    private float _inTime;
    private float _outTime;
    Coroutine _flashRoutine; 
    public void Flash(float inTime = 0.1f, float outTime = 0.25f)
    {
        this._inTime = inTime;
        this._outTime = outTime;
        if(_flashRoutine == null)
            _flashRoutine = StartCoroutine(flash());
    }

    private void OnDisable()
    {
        // Deactivation stops the running routine (and disabling alone does not), so stop it,
        // hide the image and clear the handle here.
        if (_flashRoutine != null)
        {
            StopCoroutine(_flashRoutine);
            _flashRoutine = null;
            _image.enabled = false;
        }
    }

    IEnumerator flash()
    {
        // Waits one frame before the image is turned on.
        yield return null;
        _image.enabled = true;
        Color color = _image.color;
        float s = 0f;
        float _startInTime = Time.time;
        float _endInTime = _startInTime + _inTime;
        while (Time.time < _endInTime)
        {
            color.a = s;
            _image.color = color;
            // s is computed after the alpha is applied, so each frame shows the previous frame's
            // value. For example, with inTime 0.1 and 0.05 s elapsed, s becomes 0.5 and is shown
            // on the next frame.
            s = Mathf.Min(1f, (Time.time - _startInTime) / _inTime);
            yield return null;
        }

        // Forces full opacity, because the loop can exit before s reaches 1.
        s = color.a = 1f;
        _image.color = color;
        yield return null;

        float _startOutTime = Time.time;
        float _endOutTime = _startOutTime + _outTime;
        while (Time.time < _endOutTime)
        {
            color.a = 1f - s;
            _image.color = color;
            s = Mathf.Min(1f, (Time.time - _startOutTime) / _outTime);
            yield return null;
        }

        s = color.a = 0f;
        _image.color = color;
        _image.enabled = false;
        _flashRoutine = null;
    }
}
