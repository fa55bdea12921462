/*
 * Slides a notification panel into view when Initialize is called and back out when Dismiss runs,
 * using DOTween on the panel's anchored Y position. Any tween still running is killed before a new
 * one starts. The dismiss button is subscribed only while the component is enabled. Dismiss raises
 * onDestroy at once, while the object itself is destroyed only after the slide-out time.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

namespace PelvaNix.Bloxels.EduWebservice {
public class GlobalNotification : MonoBehaviour {

    [SerializeField]
    private RectTransform _moduleRect;
    [SerializeField]
    private UIInteractable _dismiss;
    [SerializeField]
    private TextMeshProUGUI _title;
    [SerializeField]
    private TextMeshProUGUI _message;
    [SerializeField]
    private float _tweenDuration = 0.2f;
    [SerializeField]
    private Vector2 _hiddenPosition;
    [SerializeField]
    private Vector2 _visiblePosition;
    [SerializeField]
    private Ease _tweenEase;

    public delegate void HandleDestroy();
    public event HandleDestroy onDestroy;

    private Tweener _tween;

    private void OnEnable() {
        _dismiss.OnClick += Dismiss;
    }

    private void OnDisable() {
        _dismiss.OnClick -= Dismiss;
    }

    public void Initialize(ServerGlobalAlert alert) {
        if (_tween != null) {
            _tween.Kill();
        }

        _title.SetText(alert.title);
        _message.SetText(alert.message);
        // Non-dismissible alerts hide the button, so the user has no way to trigger Dismiss.
        _dismiss.gameObject.SetActive(alert.dismissible);
        _tween = _moduleRect.DOAnchorPosY(_visiblePosition.y, _tweenDuration).SetEase(_tweenEase);
    }

    private void Dismiss() {
        if (_tween != null) _tween.Kill();
        _tween = _moduleRect.DOAnchorPosY(_hiddenPosition.y, _tweenDuration).SetEase(_tweenEase);
        // The delay equals the tween duration, so the slide-out finishes before the object goes
        // away.
        Destroy(gameObject, _tweenDuration);

        if (onDestroy != null) {
            onDestroy();
        }
    }

}

}
