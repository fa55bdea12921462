/*
 * Animates one panel of a popup menu owned by a UIPopupMenu controller, which is found among the
 * parents if not assigned. A panel marked isIndex starts at full scale and runs Init when the
 * controller raises OnInit. Init grows the background, then the dismiss button, then starts the
 * title animation and raises this panel's OnInit. The dismiss button shrinks the panel and then
 * asks the controller to dismiss the whole popup, unless OverrideDismiss has been called first.
 */
using DG.Tweening;
using UnityEngine;

public class UIMenuPanel : MonoBehaviour
{
    public delegate void HandleInit();

	public event HandleInit OnInit;

    [Header("Data")]
    public UIPopupMenu controller;

    [Header("UI")]
    public UIButton uiButtonDismiss;
    public UIMenuTitle uiMenuTitle;
    public Transform bgTransform;
    /// <summary>
    /// Holds the sequence built by the latest Init call.
    /// </summary>
    public Sequence initSequence;

    [Header("State Tracking")]
    public bool isIndex;
    public bool initComplete;

    private bool _overrideDismiss;

    //MonoBehaviour

    public void Awake()
    {
        if (controller == null)
        {
            controller = GetComponentInParent<UIPopupMenu>();
        }
    }

    public void Start()
    {
        if (isIndex)
        {
            transform.localScale = Vector3.one;
            controller.OnInit.AddListener(ControllerInitComplete);
        }
        uiButtonDismiss.OnClick += Dismiss;
    }

    public void OnDestroy()
    {
        if (isIndex)
            controller.OnInit.RemoveListener(ControllerInitComplete);
        uiButtonDismiss.OnClick -= Dismiss;
    }

    private void ControllerInitComplete()
    {
        Init();
    }

    public void OverrideDismiss()
    {
        // The button is unhooked and the flag is set, because the flag also blocks direct calls to
        // Dismiss, not only button clicks.
        uiButtonDismiss.OnClick -= Dismiss;
        _overrideDismiss = true;
    }

    public virtual void ResetUI()
    {
        uiMenuTitle.ResetUI();
        // This collapses the same pieces that Init grows, so calling ResetUI before Init lets the
        // bounce-in show from zero.
        uiButtonDismiss.transform.localScale = Vector3.zero;
        bgTransform.localScale = Vector3.zero;
    }

    public virtual Sequence Init()
    {
        initSequence = DOTween.Sequence();
        initSequence.Append(bgTransform.DOScale(1.0f, UIAnimationManager.speedMedium).SetEase(Ease.OutBounce));
        initSequence.Append(uiButtonDismiss.transform.DOScale(1.0f, UIAnimationManager.speedMedium).SetEase(Ease.OutBounce));
        initSequence.Play().OnComplete(() => 
        {
            uiMenuTitle.Init();

            if (OnInit != null)
            {
                OnInit();
            }
        });

        return initSequence;
    }

    public virtual Tweener Hide()
    {
        return transform.DOScale(0.0f, UIAnimationManager.speedMedium).SetEase(Ease.InExpo);
    }

    public void FastHide()
    {
        transform.localScale = Vector3.zero;
    }

    public virtual Tweener Show()
    {
        return transform.DOScale(1.0f, UIAnimationManager.speedMedium).SetEase(Ease.OutExpo);
    }

    public virtual void Dismiss()
    {
        if(_overrideDismiss) return;
        
        transform.DOScale(0.0f, UIAnimationManager.speedMedium).SetEase(Ease.InExpo).OnComplete(() => 
        {
            if(isIndex)
                controller.OnInit.RemoveListener(ControllerInitComplete);
            controller.Dismiss();
        });
    }
}
