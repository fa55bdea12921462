/*
 * Switches between a grid mode and an edge mode, with isGrid recording which is active. Toggle
 * plays a confirm sound, calls Edges or Grid, then raises OnToggle with the new isGrid. Each mode
 * method sets isGrid at once and runs several tweens in parallel. The image fades out, swaps its
 * sprite and fades back in. The chosen label goes to alpha 1 and the other to 0.5, and the handle
 * slides to that mode's position. Start snaps everything to grid mode without tweens.
 */
using PelvaNix.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class UICaptureModeToggle : MonoBehaviour, IPointerDownHandler
{
    public delegate void HandleToggle (bool _isGrid);

    public event HandleToggle OnToggle;

    /// <summary>
    /// Start forces this back to true, so an Inspector value of false does not survive.
    /// </summary>
    public bool isGrid = true;

    public RectTransform rectHandle;

    public Image theImage;
    public Sprite spriteGrid;
    public Sprite spriteEdge;

    public CanvasGroup textEdge;
    public CanvasGroup textGrid;

    public Vector2 positionEdge;
    public Vector2 positionGrid;

    private UIButton _uiButtonHandle;

    // MonoBehaviour

    private void Awake()
    {
        _uiButtonHandle = rectHandle.GetComponent<UIButton>();
    }

    private void Start()
    {
        isGrid = true;

        theImage.sprite = spriteGrid;
        rectHandle.anchoredPosition = positionGrid;
        textGrid.alpha = 1.0f;
        textEdge.alpha = 0.5f;

        _uiButtonHandle.OnDown += Toggle;
    }

    private void OnDestroy()
    {
        _uiButtonHandle.OnDown -= Toggle;
    }

    // Public

    public void Toggle()
    {
        SoundManager.PlayOneShot(PelvaNix.Utilities.SingletonComponent<SoundManager>.Instance.confirmB);
        
        if (isGrid)
        {
            Edges();
        }
        else
        {
            Grid();
        }
        
        if (OnToggle != null)
        {
            OnToggle(isGrid);
        }
    }

    public void Grid()
    {
        isGrid = true;
        // The sprite changes in OnStart, as the fade-out begins, not when the image has become
        // fully transparent.
        theImage.DOFade(0.0f, UIAnimationManager.speedMedium).OnStart(() => 
        {
            theImage.sprite = spriteGrid;
        }).OnComplete(() => 
        {
            // Fade In
            theImage.DOFade(1.0f, UIAnimationManager.speedMedium);
        });
        // End Fade

        textGrid.DOFade(1.0f, UIAnimationManager.speedMedium);
        textEdge.DOFade(0.5f, UIAnimationManager.speedMedium);

        rectHandle.DOAnchorPos(positionGrid, UIAnimationManager.speedMedium);
    }

    public void Edges()
    {
        isGrid = false;
        theImage.DOFade(0.0f, UIAnimationManager.speedMedium).OnStart(() => 
        {
            theImage.sprite = spriteEdge;
        }).OnComplete(() => 
        {
            // Fade In
            theImage.DOFade(1.0f, UIAnimationManager.speedMedium);
        });
        // End Fade

        textGrid.DOFade(0.5f, UIAnimationManager.speedMedium);
        textEdge.DOFade(1.0f, UIAnimationManager.speedMedium);

        rectHandle.DOAnchorPos(positionEdge, UIAnimationManager.speedMedium);
    }

    // EventSystems

    public void OnPointerDown(PointerEventData eData)
    {
        Toggle();
    }
}
