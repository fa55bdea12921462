/*
 * Sends the app to the scene chosen in the inspector whenever the attached UIButton raises
 * OnClick, subscribing to that event in Awake.
 */
using UnityEngine;

using PelvaNix.Utilities;

public class UIGoToSceneButton : MonoBehaviour
{
    [SerializeField]
    UIButton attachedButton = null;
    [SerializeField]
    SceneName destination = SceneName.Main;

    private void Awake()
    {
        attachedButton.OnClick += GoToScene;
    }

    private void Destroy()
    {
        attachedButton.OnClick -= GoToScene;
    }

    private void GoToScene()
    {
        BloxelsSceneManager.Instance.GoTo(destination);
    }
}
