/*
 * A help panel. Tapping the overlay hides it by scaling it to zero, and the learn-more button
 * clears the saved onboardingUserType preference before loading the onboarding scene.
 */
using UnityEngine;
using PelvaNix.Utilities;

public class StudentHelpPanel : MonoBehaviour
{
    [SerializeField] private UIInteractable _tapOverlay;
    [SerializeField] private UIInteractable _learnMoreButton;

    private void OnEnable()
    {
        _tapOverlay.OnClick += HandleDonePressed;
        _learnMoreButton.OnClick += HandleLearnMorePressed;
    }

    private void OnDisable()
    {
        _tapOverlay.OnClick -= HandleDonePressed;
        _learnMoreButton.OnClick -= HandleLearnMorePressed;
    }

    private void HandleDonePressed()
    {
        // Hidden by scale, so the object stays active and its click handlers stay subscribed.
        transform.localScale = Vector3.zero;
    }

    private void HandleLearnMorePressed()
    {
        PlayerPrefs.DeleteKey("onboardingUserType");
        BloxelsSceneManager.Instance.GoTo(SceneName.Onboarding);
    }
}
