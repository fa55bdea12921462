/*
 * Runs a login form: the log-in button unlocks once both fields have text, and submitting sends
 * the email and password to the data service. On success the returned role and token are saved to
 * UserSessionPrefs, and onLoginResponse routes by role, either fetching the user from the server
 * or building a guest locally, before handing it to one of controller's session setters. Failures
 * go through handleServerError. For two error types it retries once, offline or online, with the
 * current field contents. Listeners exist only between OnEnable and OnDisable, and Start must run
 * before a retry because it caches the services manager.
 */
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EduTeacherLoginController : MonoBehaviour {
	#region Members
	/// <summary>
	/// Set from code, not the inspector; it must be assigned before a login succeeds, because
	/// building the session-setter delegate in Complete's callers reads it.
	/// </summary>
	[HideInInspector]
	public EduLoginController controller;

	/// <summary>
	/// VerifyCredentials swaps this text and the cover's scale together to show whether the button
	/// is usable.
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI _logInButtonText;
	[SerializeField]
	private Image _logInButtonCover;

	public UIButton passwordHelpButton;
	public Button nextButton;
	public TMP_InputField emailInput;
	public TMP_InputField passwordInput;
	public TMP_Text errorText;

	/// <summary>
	/// Cached in Start and used only by the two retry paths; Login itself fetches the singleton
	/// again.
	/// </summary>
	private ServicesManager _servicesManager;
	#endregion

	#region MonoBehaviour Functions
	private void Start() {
		_servicesManager = SingletonComponent<ServicesManager>.Instance;

		errorText.text = string.Empty;
		emailInput.text = string.Empty;
		passwordInput.text = string.Empty;
	}

	/// <summary>
	/// Tab moves focus only from email to password; nothing handles the reverse direction.
	/// </summary>
	private void Update() {
		if (emailInput.isFocused && Input.GetKeyDown(KeyCode.Tab)) {
			passwordInput.ActivateInputField();
			passwordInput.Select();
		}
	}

	private void OnEnable() {
		nextButton.onClick.AddListener(HandleNextButtonPressed);
		emailInput.onValueChanged.AddListener(VerifyCredentials);
		passwordInput.onValueChanged.AddListener(VerifyCredentials);
		
		// onSubmit passes the field text, so it binds to the string overload below; pressing Enter
		// in the password field logs in like the button does.
		passwordInput.onSubmit.AddListener(HandleNextButtonPressed);
	}

	private void OnDisable() {
		nextButton.onClick.RemoveListener(HandleNextButtonPressed);
		emailInput.onValueChanged.RemoveListener(VerifyCredentials);
		passwordInput.onValueChanged.RemoveListener(VerifyCredentials);
		
		passwordInput.onSubmit.RemoveListener(HandleNextButtonPressed);
	}
	#endregion

	#region Login Functions
	public void HandleNextButtonPressed() {
		Login(emailInput.text, passwordInput.text, onLoginResponse);
	}

	/// <summary>
	/// The submitted string is ignored; both fields are read fresh, as in the parameterless
	/// overload.
	/// </summary>
	public void HandleNextButtonPressed(string ignore) {
		Login(emailInput.text, passwordInput.text, onLoginResponse);
	}

	/// <summary>
	/// Wraps the data service call so both outcomes reach callback as one LoginResponse. A success
	/// saves role and token first, so callback can read UserSessionPrefs.Role. A failure clears the
	/// session before reporting.
	/// </summary>
	private void Login(string email, string password, Action<LoginResponse> callback) {
		SingletonComponent<ServicesManager>.Instance.DataService.LoginEmailAndPassword(email, password,
			(SecurityInfo response) => {
				// A null or unrecognised role reaches default and is saved as Guest with a
				// warning, so some role is always stored on success.
				switch (response.role) {
					case "student":
						UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Student);
						break;
					case "educator":
						UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Educator);
						break;
					case "consumer":
						UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Consumer);
						break;
					case "guest":
						UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);
						break;
					default :
						Debug.LogWarning("No role returned from login, defaulting to guest");
						UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);
						break;
				}

				UserSessionPrefs.SerializeSecretKey(response.token);

				callback(new LoginResponse() {
					success = true,
					serverError = null,
					securityInfo = response
				});
			}, 
			(ServerError e) => {
				UserSessionPrefs.Logout();
				callback(new LoginResponse() {
					success = false,
					serverError = e,
					securityInfo = null
				});
			}
		);
	}

	private void onLoginResponse(LoginResponse response) {
		if (response.success) {
			string userId = response.securityInfo.user;

			// The branch is picked from the role just saved, but the guest branch compares the raw
			// string, so a student or an unknown role (saved as Guest) is logged out again.
			if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Educator) {
				// The educator's full user record is fetched; onTeacherFetched then checks that at
				// least one classroom exists.
				SingletonComponent<ServicesManager>.Instance.DataService.GetUserById(userId, onTeacherFetched, handleServerError);
			}
			else if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Consumer) {
				SingletonComponent<ServicesManager>.Instance.DataService.GetUserById(userId, onConsumerFetched, handleServerError);
			}
			else if (response.securityInfo.role == "guest") {
				Frame frame = null;
				// A guest is built locally with no server fetch, using the default character's
				// first non-empty frame as its avatar.
				DefaultAssets.Instance.DefaultCharacter.GetFirstNonemptyFrame(out frame);

				User guest = User.CreateGuest(userId, "Guest", "guest@school.example", frame);
				Complete(guest, controller.SetGuestSession);
			}
			else {
				UserSessionPrefs.Logout();
				errorText.text = "This account type cannot log in here";
			}
		}
		else {
			handleServerError(response.serverError);
		}
	}

	/// <summary>
	/// Clears any earlier error before handing the user on; a null action leaves only the cleared
	/// text.
	/// </summary>
	private void Complete(User user, Action<User> action) {
		errorText.text = string.Empty;

		if (action != null)
			action(user);
	}

	private void onTeacherFetched(User teacher) {
		// An educator with zero classrooms is logged out again and shown the message instead of
		// getting a session.
		if (teacher.classrooms.Length < 1) {
			errorText.text = "Create a class in the EDU Hub before you log in";
			UserSessionPrefs.Logout();
		}
		else {
			Complete(teacher, controller.SetTeacherSession);
		}
	}

	private void onConsumerFetched(User consumer) {
		Complete(consumer, controller.SetConsumerSession);
	}

	private void handleServerError(ServerError error) {
		// The switch uses the nested error type, while the text shown is the top-level message.
		string type = error.error.type;
		string message = error.message;

		switch (type) {
			case "NetworkUnreachable":
				Debug.Log("Network not reachable with message " + message);
				// The retry reads the input fields again rather than reusing earlier arguments, so
				// edits made meanwhile are sent.
				TryGuest(emailInput.text, passwordInput.text);
				break;
			case "AuthenticationErrorGuest":
				Debug.Log("Invalid creds with message " + message);
				TryReconnectingToWeb(emailInput.text, passwordInput.text);
				break;
			case "AuthenticationError":
				Debug.Log("Not authenticated with message: " + message);
				break;
			case "AccountOutOfDateError":
				Debug.Log("Your account is out of date with message: " + message);
				break;
			case "AccountLockedError":
				Debug.Log("Your account has been locked with message: " + message);
				break;
			case "NotFoundError":
				Debug.Log("User not found with message: " + message);
				break;
			case "MissingFieldError":
				Debug.Log("Missed something on the login form with message: " + message);
				break;
			default:
				Debug.Log("Unexpected error: " + message);
				break;
		}

		// Every error type, including those that started a retry, shows the server message.
		errorText.text = message;
	}

	/// <summary>
	/// The offline retry reports its failure through NotificationCenter rather than
	/// handleServerError, so a second NetworkUnreachable cannot start yet another retry. On failure
	/// the service is put back online before the health check is reported.
	/// </summary>
	private void TryGuest(string email, string password) {
		Debug.Log("Going to try Guest mode");
		_servicesManager.GoOffline();
		Login(email, password, (LoginResponse response) => {
			if (response.success) {
				onLoginResponse(response);
			}
			else {
				_servicesManager.GoOnline((bool success) => {
					if (success) {
						SingletonComponent<NotificationCenter>.Instance.HandleInternetHealthCheck(true, null);
					}
					else {
						SingletonComponent<NotificationCenter>.Instance.HandleInternetHealthCheck(false, response.serverError.message);
					}
				});
			}
		});
	}

	private void TryReconnectingToWeb(string email, string password) {
		Debug.Log("Going to try reconnecting to ONLINE mode");
		// The login is repeated only when going online succeeds; otherwise the message already set
		// by handleServerError stays.
		_servicesManager.GoOnline((bool success) => {
			if (success) {
				Login(email, password, onLoginResponse);
			}
		});
	}

	/// <summary>
	/// The value argument is unused; both fields are checked on every keystroke. For example, email
	/// "a" with an empty password shows the cover with "..." and clears the error, and typing one
	/// password character scales the cover to zero to reveal the button.
	/// </summary>
	public void VerifyCredentials(string value) {
		if (emailInput.text.Length > 0 && passwordInput.text.Length > 0) {
			_logInButtonCover.transform.localScale = Vector3.zero;
			_logInButtonText.text = "Log in";
		} else {
			_logInButtonCover.transform.localScale = Vector3.one;
			_logInButtonText.text = "...";

			errorText.text = string.Empty;
		}
	}
	#endregion
}
