/*
 * Turns EventSystem pointer and selection callbacks into parameterless C# events, so other
 * components can react to enter, exit, down, up, click and select without handling event data.
 * Each handler is virtual and raises its event only when it has subscribers. ManualOverrideClick
 * lets code raise OnClick without any pointer event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class UIInteractable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, ISelectHandler
{
    public delegate void HandleEnter();
    public delegate void HandleExit();
    public delegate void HandleDown();
    public delegate void HandleUp();
    public delegate void HandleClick();
    public delegate void HandleSelect();

    public event HandleClick OnClick;
    public event HandleEnter OnEnter;
    public event HandleExit OnExit;
    public event HandleDown OnDown;
    public event HandleUp OnUp;
    /// <summary>
    /// Named OnSelectEvent because the name OnSelect is already taken by the ISelectHandler method.
    /// </summary>
    public event HandleSelect OnSelectEvent;

    protected RectTransform rectTransform;

    protected virtual void Awake()
    {
        // The as-cast yields null for a plain Transform. RequireComponent makes Unity add a
        // RectTransform, so the cast finds one.
        rectTransform = transform as RectTransform;
    }

    public virtual void OnSelect(BaseEventData eData)
    {
        if (OnSelectEvent != null)
            OnSelectEvent();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        
        if (OnEnter != null)
            OnEnter();
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        
        if (OnExit != null)
            OnExit();
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (OnDown != null)
            OnDown();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        if (OnUp != null)
            OnUp();
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (OnClick != null)
            OnClick();
    }

    public virtual void ManualOverrideClick()
    {
        if (OnClick != null)
            OnClick();
    }
}
