/*
 * Makes one step in a chain of menus linked through menuPrev and menuNext, where the visible step
 * sits at scale 1 and hidden steps at scale 0. Back and Next shrink this menu and then grow the
 * neighbour. They keep isAnimating true until the second tween finishes and OnAnimationEnd fires.
 * The optional back and next buttons are wired in Awake to the immediate versions, which swap
 * scales at once; OnDestroy or the Unsubscribe methods detach them.
 */
using DG.Tweening;
using UnityEngine;

public class SequentialMenu : MonoBehaviour
{
    public delegate void HandleAnimation();
    public event HandleAnimation OnAnimationEnd;

    [Tooltip("Not Required")]
    public UIButton uiButtonBack;
    [Tooltip("Not Required")]
    public UIButton uiButtonNext;
    [Tooltip("Not Required")]
    public SequentialMenu menuPrev;
    [Tooltip("Not Required")]
    public SequentialMenu menuNext;

    public bool isAnimating;
    public bool canProgress;

    // MonoBehaviour

    protected virtual void Awake()
    {
        isAnimating = false;  

        if (uiButtonBack != null)
        {
            uiButtonBack.OnClick += BackImmediate;
        }

        if (uiButtonNext != null)
        {
            uiButtonNext.OnClick += NextImmediate;
        }      
    }

    protected virtual void OnDestroy()
    {
        if (uiButtonBack != null)
        {
            uiButtonBack.OnClick -= BackImmediate;
        }

        if (uiButtonNext != null)
        {
            uiButtonNext.OnClick -= NextImmediate;
        }
        
    }

    public virtual void Init()
    {
        gameObject.SetActive(true);
        // The object is activated but collapsed to scale 0; Show or a neighbour's Back or Next
        // makes it visible.
        this.transform.localScale = Vector3.zero;
    }

    public void UnsubscribeNext()
    {
        if (uiButtonNext != null)
        {
            uiButtonNext.OnClick -= NextImmediate;
        }
    }

    public void UnsubscribeBack()
    {
        if (uiButtonBack != null)
        {
            uiButtonBack.OnClick -= BackImmediate;
        }
    }

    public virtual void Back()
    {
        isAnimating = true;
        // The neighbour starts growing only once this menu has reached scale 0.
        Hide().OnComplete(() => 
        {
            menuPrev.transform.DOScale(1.0f, UIAnimationManager.speedMedium).SetEase(Ease.OutExpo).OnComplete(() => 
            {
                isAnimating = false;

                if(OnAnimationEnd != null) OnAnimationEnd();

            });       
        });

        
    }

    public virtual void Next()
    {
        isAnimating = true;
        Hide().OnComplete(() => 
        {
            menuNext.transform.DOScale(1.0f, UIAnimationManager.speedMedium).SetEase(Ease.OutExpo).OnComplete(() => 
            {
                isAnimating = false;
                
                if(OnAnimationEnd != null) OnAnimationEnd();

            });       
        });
    }

    /// <summary>
    /// Skips tweens and isAnimating, so OnAnimationEnd is not raised for button-driven moves.
    /// </summary>
    public virtual void BackImmediate()
    { 
        this.transform.localScale = Vector3.zero;
        menuPrev.transform.localScale = Vector3.one;
    }

    public virtual void NextImmediate()
    {
        this.transform.localScale = Vector3.zero;
        menuNext.transform.localScale = Vector3.one;
    }

    public Tweener Show()
    {
        // Grows with InExpo easing, like Hide, whereas Back and Next grow the neighbour with
        // OutExpo.
        return transform.DOScale(1.0f, UIAnimationManager.speedMedium).SetEase(Ease.InExpo);
    }

    public Tweener Hide()
    {
        return this.transform.DOScale(0.0f, UIAnimationManager.speedMedium).SetEase(Ease.InExpo);
    }

    public void ToggleNextButtonState()
    {
        // canProgress affects the button only when this method is called.
        uiButtonNext.interactable = canProgress;
    }
}
