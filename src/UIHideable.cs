/*
 * Slides a RectTransform between its authored anchored position and a configured hidden position
 * using DOTween. Awake records the starting position as the visible one and then snaps to hidden,
 * so the element begins hidden. Hide and Show each kill the opposite tween before starting their
 * own.
 */
using DG.Tweening;
using UnityEngine;

public class UIHideable : MonoBehaviour
{
    [SerializeField]
    Vector2 _hiddenPosition;
    Vector2 _visiblePosition;

    Tweener _hideTweener;
    Tweener _showTweener;

    RectTransform rect;

    [SerializeField]
    Ease ease;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        _visiblePosition = rect.anchoredPosition;
        rect.anchoredPosition = new Vector2(_hiddenPosition.x, _hiddenPosition.y);
    }

    public void Hide()
    {
        if (_showTweener != null)
        {
            _showTweener.Kill();
        }
        _hideTweener = rect.DOAnchorPos(_hiddenPosition, UIAnimationManager.speedSlow);
    }

    public void Show()
    {
        if (_hideTweener != null)
        {
            _hideTweener.Kill();
        }
        _showTweener = rect.DOAnchorPos(_visiblePosition, UIAnimationManager.speedSlow);
    }
}
