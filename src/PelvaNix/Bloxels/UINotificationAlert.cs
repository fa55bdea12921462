using System;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels {
/// <summary>
/// This is unique for a couple reasons. First it has a special input bridge, UIInteractable, and second it only invokes the _handler
/// if there is a _handler to invoke.
/// </summary>
public class UINotificationAlert : MonoBehaviour {

    [Space, Header("Wires")] 
    [SerializeField] UIInteractable _interactable;
    [SerializeField] TextMeshProUGUI _titleComponent;
    [SerializeField] TextMeshProUGUI _messageComponent;

    /// <summary>
    /// This holds only the latest handler: Initialize and RegisterHandler each replace it rather
    /// than add to it.
    /// </summary>
    Action _handler;


    #region MonoInit
    /// <summary>
    /// Subscribing in OnEnable and unsubscribing in OnDisable keeps disabled alerts from receiving
    /// clicks and avoids double subscriptions when re-enabled.
    /// </summary>
    protected virtual void OnEnable()
    {
        //here we listen to the input bridge's clicking process
        if(_interactable != null)
            _interactable.OnClick += HandleClick;
    }
    
    protected virtual void OnDisable()
    {
        //here we stop listening to the input bridge's clicking process
        if(_interactable != null)
            _interactable.OnClick -= HandleClick;
    }
    #endregion MonoInit
    
    #region init
    /// <summary>
    /// This method is used to establish the UINotification's state and build the message that it shows. 
    /// This especially useful for generic messaging implementations. 
    /// </summary>
    /// <param name="title"></param>
    /// <param name="message"></param>
    /// <param name="handler"></param>
    public virtual void Initialize(string title, string message, Action handler = null)
    {
        SetTitleText(title);
        SetBodyText(message);
        
        this._handler = handler;
    }

    public virtual void InitializeWithButtonText(string title, string message, string buttonText, Action handler = null)
    {
        // Only the first text found under the button is changed, including text on inactive
        // children.
        var buttonTexts = _interactable.GetComponentsInChildren<TextMeshProUGUI>(true);
        if (buttonTexts != null && buttonTexts.Length > 0)
        {
            buttonTexts[0].SetText(buttonText);
        }
        
        // Initialize runs last, so the handler passed here replaces any handler registered
        // earlier.
        Initialize(title, message, handler);
    }

    public virtual void SetTitleText(string title)
    {
        _titleComponent.SetText(title);
    }

    public virtual void SetBodyText(string body)
    {
        _messageComponent.SetText(body);
    }

    public virtual void RegisterHandler(Action handler)
    {
        this._handler = handler;
    }
    #endregion init

    void HandleClick()
    {
        if(_handler != null)
            _handler();
    }

}

}
