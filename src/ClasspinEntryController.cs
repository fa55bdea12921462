/*
 * Handles the classroom PIN step of the education login. It unlocks the next step once exactly six
 * characters are typed, and looks the classroom up through the data service when Next or Return is
 * pressed. A classroom that is found is stored in the session prefs and passed to the login
 * controller to show user selection. A server error is logged and shown in the error text. The
 * controller field must be set before Start, because Start and OnDestroy subscribe and unsubscribe
 * its help handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;

public class ClassPinEntryController : MonoBehaviour
{
	[HideInInspector] public EduLoginController controller;

	public UIButton helpButton;
	public UIButton nextButton;

	public TextMeshProUGUI goButtonText;
	public TextMeshProUGUI errorText;

	[SerializeField] private Image nextButtonCover;

	public ClassroomPinEntry classroomPinEntry;

	/// <summary>
	/// Set only by VerifyPin, and gates the Return-key shortcut so it fires only for a
	/// six-character PIN.
	/// </summary>
	private bool canProceed;

	private void Start()
	{
		helpButton.OnClick += controller.HandleHelpPressed;
		nextButton.OnClick += HandleNextButtonPressed;

		classroomPinEntry.pinEntryField.onValueChanged.AddListener(VerifyPin);


		classroomPinEntry.pinEntryField.ActivateInputField();
		classroomPinEntry.pinEntryField.Select();
	}

	private void OnDestroy()
	{
		helpButton.OnClick -= controller.HandleHelpPressed;
		nextButton.OnClick -= HandleNextButtonPressed;

		classroomPinEntry.pinEntryField.onValueChanged.RemoveListener(VerifyPin);
	}

	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Return) && canProceed)
		{
			HandleNextButtonPressed();
		}
	}

	public void HandleNextButtonPressed()
    {
		// An empty field makes no request, but other lengths are still sent, since only the Return
		// path checks canProceed.
		if (string.IsNullOrEmpty(classroomPinEntry.pinEntryField.text))
			return;

		SingletonComponent<ServicesManager>.Instance.DataService.GetClassroomByCode(classroomPinEntry.pinEntryField.text,
		(classroom) =>
		{
			UserSessionPrefs.SerializeClassroom(classroom);
			controller.ShowEduUserSelect(classroom);
		},
		HandleServerError);
	}

	private void HandleServerError(ServerError error)
    {
		string type = error.error.type;
		string message = error.message;

		switch (type)
		{
			case "ValidationError":
				Debug.LogError("Validation Error with message : " + message);
				// Only validation errors swap the server text for a short user-facing one; every
				// other case shows the server message as it is.
				message = "Invalid Pin";
				break;

			case "AuthenticationError":
				Debug.LogError("Not authenticated with message: " + message);
				break;

			case "AccountOutOfDateError":
				Debug.LogError("Your account is out of date with message: " + message);
				break;

			case "AccountLockedError":
				Debug.LogError("Your account has been locked with message: " + message);
				break;

			case "NotFoundError":
				Debug.LogError("User not found with message: " + message);
				break;

			case "MissingFieldError":
				Debug.LogError("Missed something on the login form with message: " + message);
				break;

			default:
				Debug.LogError("Unexpected error: " + message);
				break;
		}

		errorText.text = message;
		errorText.transform.localScale = Vector3.one;
	}

	public void VerifyPin(string pin)
	{
		// Exactly six characters counts as complete, so a five- or seven-character entry covers
		// the button again and hides any earlier error.
		if(pin.Length == 6)
		{
			nextButtonCover.transform.localScale = Vector3.zero;
			goButtonText.text = "Go!";

			canProceed = true;

			// On a Chromebook a complete PIN is submitted at once, without pressing Next.
			if (DeviceManager.isChromebook)
				HandleNextButtonPressed();
		}
		else
		{
			nextButtonCover.transform.localScale = Vector3.one;
			goButtonText.text = "...";
			canProceed = false;

			errorText.transform.localScale = Vector3.zero;
		}
	}
}
