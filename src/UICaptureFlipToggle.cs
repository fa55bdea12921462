/*
 * Keeps a flip flag that Toggle inverts and reports through OnToggle. Both the handle's UIButton
 * press and a pointer-down on this object call Toggle. Start resets the flag to false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UICaptureFlipToggle : MonoBehaviour, IPointerDownHandler
{
    public delegate void HandleToggle(bool flip);

    public event HandleToggle OnToggle;

    public RectTransform rectHandle;

    public bool flip;

    public Image theImage;
    public Sprite spriteFlip;

    private UIButton _uiButtonHandle;

    // MonoBehaviour

    private void Awake()
    {
        // The UIButton is looked up here so that Start can subscribe to its OnDown.
        _uiButtonHandle = rectHandle.GetComponent<UIButton>();
    }

    private void Start()
    {
        flip = false;

        theImage.sprite = spriteFlip;
        _uiButtonHandle.OnDown += Toggle;
        
    }

    private void OnDestroy()
    {
        _uiButtonHandle.OnDown -= Toggle;
    }

    // Public  

    public void Toggle()
    {
        flip = !flip;

        if (OnToggle != null)
        {
            OnToggle(flip);
        }
    }

    // IPointerDownHandler

    public void OnPointerDown(PointerEventData eData)
    {
        Toggle();
    }
}
