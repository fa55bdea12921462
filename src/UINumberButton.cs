/*
 * Wraps a UIInteractable so that a click raises OnPress carrying this button, letting a listener
 * read its value field. The click handler is attached only while the component is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(UIInteractable))]
public class UINumberButton : MonoBehaviour
{
    public delegate void HandlePress(UINumberButton btn);
    public event HandlePress OnPress;


    [HideInInspector]
    public int value;
    UIInteractable _interactable;

    public UIInteractable Interaction
    {
        get
        {
            return _interactable;
        }
    }

    void Awake()
    {
        _interactable = GetComponent<UIInteractable>();
    }

    void OnEnable()
    {
        Interaction.OnClick += HandleClick;
    }

    void OnDisable()
    {
        Interaction.OnClick -= HandleClick;
    }


    void HandleClick()
    {
        if (OnPress != null)
            OnPress(this);
    }
}
