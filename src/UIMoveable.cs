/*
 * Shows, hides and nudges a UI panel by tweening its anchored position with DOTween. The
 * GameObject is activated before showing and deactivated after hiding. basePosition is the shown
 * spot and hiddenPosition the hidden one; Move offsets from basePosition without changing it.
 * Visibility is tracked in _isVisible and announced through OnVisibilityChange when a show or hide
 * tween actually starts, not when it is requested.
 */
using DG.Tweening;
using UnityEngine;

public class UIMoveable : MonoBehaviour
{
    public delegate void HandleVisibilityChange(bool _isVisible);

    public event HandleVisibilityChange OnVisibilityChange;
    [HideInInspector]
    public RectTransform rect;
    public Vector2 basePosition;
    public Vector2 hiddenPosition;

    bool _isVisible;

    [SerializeField]
    bool _startVisible = false;

    protected virtual void Awake()
    {
        rect = transform as RectTransform;
    }

    protected virtual void Start()
    {
        if (!_startVisible)
        {
            gameObject.SetActive(false);
            _isVisible = false;
        }
        else
        {
            gameObject.SetActive(true);
            _isVisible = true;
        }
    }

    /// <summary>
    /// Only the component along the given direction is used. With base (100, 0), Right and
    /// amountChange (20, 5) target (120, 0); Up adds y and Down subtracts it. A direction with no
    /// case returns null.
    /// </summary>
    public virtual Tweener Move(Direction dir, Vector2 amountChange = default)
    {
        Tweener result = null;
        switch(dir)
        {
            case Direction.Up:
                result = rect.DOAnchorPos(new Vector2(basePosition.x, basePosition.y + amountChange.y), UIAnimationManager.speedMedium);
                break;
            case Direction.Right:
                result = rect.DOAnchorPos(new Vector2(basePosition.x + amountChange.x, basePosition.y), UIAnimationManager.speedMedium);
                break;
            case Direction.Down:
                result = rect.DOAnchorPos(new Vector2(basePosition.x, basePosition.y - amountChange.y), UIAnimationManager.speedMedium);
                break;
            case Direction.Left:
                result = rect.DOAnchorPos(new Vector2(basePosition.x - amountChange.x, basePosition.y), UIAnimationManager.speedMedium);
                break;
        }
        return result;
    }

    public void VisiblityChange()
    {
        if (OnVisibilityChange != null)
            OnVisibilityChange(_isVisible);
    }

    public virtual Tweener Show()
    {
        // Killing the tweens on rect first stops a running Hide, whose OnComplete would otherwise
        // deactivate the object mid-show.
        rect.DOKill();
        gameObject.SetActive(true);
        Tweener result = rect.DOAnchorPos(basePosition, UIAnimationManager.speedMedium).SetEase(Ease.OutBack).OnStart(() =>
        {
            _isVisible = true;
            VisiblityChange();
        });
        // The show waits one medium duration before moving, so OnStart and the visibility event
        // fire only after that delay.
        result.SetDelay(UIAnimationManager.speedMedium);
        return result;
    }

    public virtual Tweener Hide()
    {
        rect.DOKill();
        // An inactive panel is left as it is: no tween runs, no event fires, and callers receive
        // null.
        if (!gameObject.activeInHierarchy)
        {
            return null; // make sure null is handled outside
        }
        return rect.DOAnchorPos(hiddenPosition, UIAnimationManager.speedMedium).SetEase(Ease.InBack).OnStart(() =>
        {
            _isVisible = false;
            VisiblityChange();
        }).OnComplete(() => gameObject.SetActive(false));
    }
}
