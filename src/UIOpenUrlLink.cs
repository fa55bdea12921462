/*
 * Opens the configured URL through Application.OpenURL when the linked UIInteractable is clicked,
 * subscribing on enable and unsubscribing on disable. It does nothing when no interactable is
 * assigned.
 */
using PelvaNix.Utilities;
using UnityEngine;

public sealed class UIOpenUrlLink : MonoBehaviour
{
    #region Inspector

    [SerializeField]
    private string _url = string.Empty;

    [SerializeField]
    private UIInteractable _interactable;

    #endregion

    private void OnEnable()
    {
        if (_interactable != null)
        {
            _interactable.OnClick += OpenUrl;
        }
    }
    private void OnDisable()
    {
        if (_interactable != null)
        {
            _interactable.OnClick -= OpenUrl;
        }
    }

    private void OpenUrl()
    {
        Application.OpenURL(_url);
    }
}
