using UnityEngine.EventSystems;

/// <summary>
/// A UIInteractable that can be made non-interactable: while interactable is false, presses and
/// clicks raise none of its events. Activate is the hook for a button's active look.
/// </summary>
public class UIButton : UIInteractable
{
    public bool interactable = true;

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (interactable)
            base.OnPointerDown(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (interactable)
            base.OnPointerUp(eventData);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (interactable)
            base.OnPointerClick(eventData);
    }

    /// <summary>
    /// Shows the button as the active one. A plain button has no active look.
    /// </summary>
    public virtual void Activate()
    {
    }
}
