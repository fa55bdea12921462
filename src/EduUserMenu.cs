/*
 * A singleton slide-in user menu with tabs (avatars, messages, badges, account info, logout), each
 * a button paired with a view that ActivateButton and ActivateView swap in. Init must run first:
 * it stores the listener that Open, Close, logout, avatar and account-info changes report to. Open
 * decides which tabs appear from the edu session and the saved role. The avatar tab chains two
 * data service requests while blocking input, and errors from either request go through
 * HandleServerError, which lifts the block. The messages tab is rebuilt from Messages.Cache only
 * while that view is open.
 */
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Achievements;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class EduUserMenu : SingletonComponent<EduUserMenu>, IHandleServerError {
	#region Members
	/// <summary>
	/// Set only by Init; Open, Close and the confirm handlers call it without a null check.
	/// </summary>
	private IUserMenuListener _controller;
	/// <summary>
	/// True only while messagesView is the active view; ActivateView keeps it in step, and
	/// PopulateMessagesScroller does nothing while it is false.
	/// </summary>
	private bool _messagePanelOpen;

	public NotificationCenter Notifications { get { return SingletonComponent<NotificationCenter>.Instance; } }
	public UIBadgeController BadgeController { get { return _badgeController; } }

	[Space, Header("General Components")]
	[SerializeField]
	private UIMoveable _uiMovable;
	[SerializeField]
	private GameObject _overlay;
	[SerializeField]
	private UIInteractable _dismissOverlay;

	[SerializeField]
	private TextMeshProUGUI _environment;

	[Space, Header("Log In")]
	[SerializeField]
	private GameObject _notLoggedInPanel;
	[SerializeField]
	private UIInteractable _loginButton;

	[Space, Header("Buttons")]
	public UIButton dismissButton;
	public UIInteractable confirmLogoutButton;
	public UIInteractable avatarButton;
	public UIInteractable messagesButton;
	public UIInteractable badgesButton;
	public UIInteractable logoutButton;
	public UIInteractable accountInfoButton;
	public UIInteractable submitAccountInfoButton;
	public Transform progressBar;
	public TextMeshProUGUI usernameLabel;

	/// <summary>
	/// Starts as the badges button so ActivateButton always has a previous button to reset to the
	/// inactive sprite.
	/// </summary>
	private UIInteractable _activeButton;

	[Space, Header("Views")]
	public GameObject avatarsView;
	public GameObject messagesView;
	public GameObject badgesView;
	public GameObject accountInfoView;
	public GameObject logoutView;

	private GameObject _activeView;

	[Space, Header("Avatars")]
	[SerializeField]
	private RawImage avatarImage;
	[SerializeField]
	private GameObject _avatarGridViewPrefab;
	[SerializeField]
	private ScrollRect _avatarScroller;
	[SerializeField]
	private GameObject _noAvatarResults;

	public GridLayoutGroup avatarsGridLayout;

	[Space, Header("Messages")]
	[SerializeField]
	private ScrollRect _messagesScroller;
	[SerializeField]
	private GameObject _messageViewPrefab;
	[SerializeField]
	private GameObject _noMessagesOverlay;

	[Space, Header("Badges")]
	[SerializeField]
	private UIBadgeController _badgeController;

	[Space, Header("Account Info")]
	[SerializeField]
	private TMP_InputField _accountInfoEmailInput;
	[SerializeField]
	private TMP_InputField _accountInfoUsernameInput;

	[Header("Other")]
	[SerializeField]
	private Sprite _inactiveButtonSprite;
	[SerializeField]
	private Sprite _activeButtonSprite;
	#endregion

	#region MonoBehaviour Functions
	/// <summary>
	/// Badges is the default tab, and both overlays start hidden; Init repeats these defaults if
	/// _activeButton is still null when it runs.
	/// </summary>
	protected override void AwakeInit() {
		_activeButton = badgesButton;
		_activeView = badgesView;

		_overlay.SetActive(false);
		_noAvatarResults.SetActive(false);
		_notLoggedInPanel.SetActive(false);
	}

	private void OnEnable() {
		avatarButton.OnClick += HandleAvatarButtonPressed;
		messagesButton.OnClick += HandleMessagesButtonPressed;
		badgesButton.OnClick += HandleBadgesButtonPressed;
		logoutButton.OnClick += HandleLogoutButtonPressed;
		confirmLogoutButton.OnClick += HandleConfirmLogout;
		accountInfoButton.OnClick += HandleAccountInfoButtonPressed;
		submitAccountInfoButton.OnClick += HandleSubmitAccountInfoPressed;

		dismissButton.OnClick += Close;

		_dismissOverlay.OnClick += Close;
		_loginButton.OnClick += HandleLogin;
	}

	private void OnDisable() {
		avatarButton.OnClick -= HandleAvatarButtonPressed;
		messagesButton.OnClick -= HandleMessagesButtonPressed;
		badgesButton.OnClick -= HandleBadgesButtonPressed;
		logoutButton.OnClick -= HandleLogoutButtonPressed;
		confirmLogoutButton.OnClick -= HandleConfirmLogout;
		accountInfoButton.OnClick -= HandleAccountInfoButtonPressed;
		submitAccountInfoButton.OnClick -= HandleSubmitAccountInfoPressed;

		dismissButton.OnClick -= Close;

		_dismissOverlay.OnClick -= Close;
		_loginButton.OnClick -= HandleLogin;
	}
	#endregion

	#region State Functions
	public void Init(IUserMenuListener listener) {
		_controller = listener;

		// The label reads "<environment> : <version>", taken from the services manager and the app
		// state.
		_environment.SetText(string.Format("{0} : {1}", SingletonComponent<ServicesManager>.Instance.WebServiceInfo.environment, AppStateManager.Version), true);

		if (_activeButton == null) {
			_activeButton = badgesButton;
			_activeView = badgesView;

			_overlay.SetActive(false);
			_noAvatarResults.SetActive(false);
			_notLoggedInPanel.SetActive(false);
		}
	}

	/// <summary>
	/// The overlay and panel are shown even when logged out; the not-logged-in panel then covers
	/// the menu and false is returned.
	/// </summary>
	public bool TryOpen() {
		_overlay.SetActive(true);
		_uiMovable.Show();

		return CheckLogin();
	}

	/// <summary>
	/// When logged out, Open stops after showing the panel, so the listener is not told and the
	/// avatar and name are not updated. An edu session opens on badges, and educators also get
	/// account info. A consumer without one opens on avatars with no badges tab. Every other case
	/// hides the tabs and shows the no-avatar notice.
	/// </summary>
	public void Open(Texture avatarTexture, string userName) {
		if (!TryOpen()) {
			return;
		}
		
		_controller.OnUserMenuOpen();
		
		avatarImage.texture = avatarTexture;
		usernameLabel.text = userName;

		if (UserSessionPrefs.HasActiveEduSession()) {
			ActivateButton(badgesButton);
			HandleBadgesButtonPressed();

			badgesButton.gameObject.SetActive(true);
			messagesButton.gameObject.SetActive(true);

			if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Educator) {
				accountInfoButton.gameObject.SetActive(true);
				submitAccountInfoButton.gameObject.SetActive(true);
			}
		}
		else if (UserSessionPrefs.Role == UserSessionPrefs.UserRole.Consumer) {
			ActivateButton(avatarButton);
			HandleAvatarButtonPressed();

			badgesButton.gameObject.SetActive(false);
			messagesButton.gameObject.SetActive(true);

			accountInfoButton.gameObject.SetActive(true);
			submitAccountInfoButton.gameObject.SetActive(true);
		}
		else {
			badgesButton.gameObject.SetActive(false);
			messagesButton.gameObject.SetActive(false);
			
			// Besides hiding these buttons, their handlers and the avatar handler are detached;
			// they stay detached until OnDisable and OnEnable run again, while the avatar button
			// itself stays visible.
			accountInfoButton.OnClick -= HandleAccountInfoButtonPressed;
			submitAccountInfoButton.OnClick -= HandleSubmitAccountInfoPressed;

			accountInfoButton.gameObject.SetActive(false);
			submitAccountInfoButton.gameObject.SetActive(false);
			
			// Only the badges tab shows the progress bar; every other tab scales it to zero.
			progressBar.transform.localScale = Vector3.zero;
			_noAvatarResults.SetActive(true);
			
			avatarButton.OnClick -= HandleAvatarButtonPressed;
		}
	}

	/// <summary>
	/// The listener is notified before the overlay and panel are hidden.
	/// </summary>
	public void Close() {
		_controller.OnUserMenuClose();
		_overlay.SetActive(false);
		_uiMovable.Hide();
	}

	private bool CheckLogin() {
		// This checks for any session, while Open separately checks for an edu session to choose
		// its tabs.
		bool isLoggedIn = UserSessionPrefs.HasActiveSession();

		_notLoggedInPanel.SetActive(!isLoggedIn);

		return isLoggedIn;
	}
	#endregion

	#region Button Handlers
	private void HandleAvatarButtonPressed() {
		ActivateButton(avatarButton);
		ActivateView(avatarsView);
		
		PopulateAvatarScroller();
		
		progressBar.transform.localScale = Vector3.zero;
	}

	private void HandleMessagesButtonPressed() {
		ActivateButton(messagesButton);
		ActivateView(messagesView);
		
		PopulateMessagesScroller();
		
		progressBar.transform.localScale = Vector3.zero;
	}
	
	private void HandleAccountInfoButtonPressed() {
		// The fields are refilled from the saved user each time the tab opens, so unsent edits are
		// discarded.
		_accountInfoEmailInput.text = UserSessionPrefs.ActiveUser.email;
		_accountInfoUsernameInput.text = UserSessionPrefs.ActiveUser.username;
		
		ActivateButton(accountInfoButton);
		ActivateView(accountInfoView);
		
		progressBar.transform.localScale = Vector3.zero;
	}
	
	private void HandleSubmitAccountInfoPressed() {
		// On success the returned user replaces the saved session, and dismissing the confirmation
		// runs HandleConfirmAccountInfoChanges; a failure only shows the server's message.
		SingletonComponent<ServicesManager>.Instance.DataService.UpdateUserById(UserSessionPrefs.ActiveUser._id, _accountInfoEmailInput.text, _accountInfoUsernameInput.text,
			(User user) => {
				UserSessionPrefs.SerializeUserSession(user);
				SingletonComponent<NotificationCenter>.Instance.ShowGenericMessage(true, "Okay!", "Your account has been updated.", () => HandleConfirmAccountInfoChanges());
			}, 
			(ServerError error) => { SingletonComponent<NotificationCenter>.Instance.ShowGenericMessage(true, "Uh Oh!", error.message, null); }
		);
	}

	private void HandleBadgesButtonPressed() {
		ActivateButton(badgesButton);
		ActivateView(badgesView);
		
		progressBar.transform.localScale = Vector3.one;
	}

	private void HandleLogoutButtonPressed() {
		ActivateButton(logoutButton);
		ActivateView(logoutView);
		
		progressBar.transform.localScale = Vector3.zero;
	}

	private void HandleLogin() {
		SingletonComponent<BloxelsSceneManager>.Instance.GoTo(SceneName.Home);
	}
	#endregion

	#region Helper Functions
	/// <summary>
	/// Resets the previous button's sprite, then marks the new one. Passing the current button sets
	/// its sprite inactive and then active again, so it ends active.
	/// </summary>
	private void ActivateButton(UIInteractable button) {
		_activeButton.GetComponent<Image>().sprite = _inactiveButtonSprite;
		_activeButton = button;
		_activeButton.GetComponent<Image>().sprite = _activeButtonSprite;
	}

	private void ActivateView(GameObject view) {
		// Switching to the view already shown does nothing, so the message flag changes only on
		// real transitions: leaving messages clears it, entering sets it.
		if (_activeView != view) {
			if (_activeView == messagesView) {
				_messagePanelOpen = false;
			} else if (view == messagesView) {
				_messagePanelOpen = true;
			}

			// The no-avatar notice is hidden on every tab switch; the avatar populate call may
			// show it again afterwards.
			_noAvatarResults.SetActive(false);

			_activeView.SetActive(false);
			view.SetActive(true);

			_activeView = view;
		}
	}

	/// <summary>
	/// Only the sprite's texture is shown here; the frame goes straight to the listener along with
	/// it.
	/// </summary>
	public void UpdateAvatar(Image avatar, Frame frame) {
		avatarImage.texture = avatar.sprite.texture;
		_controller.OnUpdateAvatar(avatarImage.texture, frame);
	}
	#endregion

	#region Logout Handlers
	/// <summary>
	/// The panel is snapped to its hidden position instead of calling Hide, and the listener gets
	/// OnLogout rather than OnUserMenuClose.
	/// </summary>
	private void HandleConfirmLogout() {
		_overlay.SetActive(false);
		_uiMovable.rect.anchoredPosition = _uiMovable.hiddenPosition;
		_badgeController.Reset();
		_controller.OnLogout();
	}
	#endregion

	#region Account Info Handlers
	private void HandleConfirmAccountInfoChanges() {
		_overlay.SetActive(false);
		_uiMovable.rect.anchoredPosition = _uiMovable.hiddenPosition;
		_badgeController.Reset();
		_controller.OnUpdateAccountInfo();
	}
	#endregion

	#region Avatar Grid View
	private void PopulateAvatarScroller() {
		// Input stays blocked until the library query returns or HandleServerError runs. The
		// no-session return below unregisters the block before returning.
		InputBlockingManager.Instance.RegisterBlock(this);
		// Cleared so the selection outline does not keep pointing at avatar views destroyed below.
		SelectableAvatar.CurrentSelectionOutline = null;

		// Children are gathered into an array first, then destroyed in a separate loop.
		GameObject[] avatarViews = new GameObject[_avatarScroller.content.transform.childCount];
		for (int i = 0; i < _avatarScroller.content.transform.childCount; ++i) {
			avatarViews[i] = _avatarScroller.content.transform.GetChild(i).gameObject;
		}

		foreach (GameObject avatarView in avatarViews) {
			Destroy(avatarView);
		}

		if (!UserSessionPrefs.HasActiveSession()) {
			InputBlockingManager.Instance.UnregisterBlock(this);
			_noAvatarResults.SetActive(true);
			return;
		}

		// The first request returns the user's library ids; only the character ids are passed to
		// the second request, which returns display data. The block is lifted only in the inner
		// success callback or in HandleServerError.
		SingletonComponent<ServicesManager>.Instance.DataService.GetLibraryIdsForUser(UserSessionPrefs.ActiveUser._id, new LibraryInitRequest("", "_id", false), (LibraryInitResponse initResponse) => {
			List<string> ids = initResponse.characters;

			SingletonComponent<ServicesManager>.Instance.DataService.GetLibraryDisplayMetaForIds(new LibraryQueryRequest(ids, AssetType.Character), (LibraryQueryResponse queryResponse) => {
				InputBlockingManager.Instance.UnregisterBlock(this);

				LibraryQueryResponseCharacter[] characters = queryResponse.characters;
				// A null or empty character list shows the no-avatar notice instead of an empty
				// grid.
				if (characters == null || characters.Length == 0) {
					_noAvatarResults.SetActive(true);
					return;
				}

				for (int i = 0; i < characters.Length; ++i) {
					GameObject avatarView = Instantiate(_avatarGridViewPrefab, _avatarScroller.content, false);
					avatarView.GetComponent<SelectableAvatar>().SetAvatar(new Decoration(int.MinValue, new Frame[] { characters[i].frame }, 1));
				}
			}, HandleServerError);
		}, HandleServerError);
	}
	#endregion

	#region Message Grid View
	public void PopulateMessagesScroller() {
		// A refresh from outside the menu is ignored unless the messages view is currently shown.
		if (!_messagePanelOpen) { return; }

		GameObject[] messagesGrid = new GameObject[_messagesScroller.content.transform.childCount];
		for (int i = 0; i < _messagesScroller.content.transform.childCount; ++i) {
			messagesGrid[i] = _messagesScroller.content.transform.GetChild(i).gameObject;
		}

		foreach (GameObject messageView in messagesGrid) {
			Destroy(messageView);
		}

		UserMessage[] messages = null;
		int count = 0;

		// The inline assignments fill messages and count while testing them; for example, a cache
		// of three messages gives count 3 and three views, and a null or empty cache shows the
		// empty overlay.
		if (Messages.Cache == null || (messages = Messages.Cache) == null || (count = messages.Length) == 0) {
			_noMessagesOverlay.SetActive(true);
			return;
		}

		_noMessagesOverlay.SetActive(false);

		for (int i = 0; i < count; ++i) {
			GameObject messageView = Instantiate(_messageViewPrefab, _messagesScroller.content, false);
			messageView.GetComponent<MessageView>().Initialize(messages[i]);
		}

		// Waits for the end of the frame so the scrollbar value is applied after the new message
		// views exist.
		StartCoroutine(ResetScrollerPosition(0, _messagesScroller));
	}

	/// <summary>
	/// The scrollbar value is set after the frame's end, and the position is a normalized value
	/// between 0 and 1.
	/// </summary>
	private IEnumerator ResetScrollerPosition(float normalizedPosition, ScrollRect scroller) {
		yield return new WaitForEndOfFrame();
		scroller.verticalScrollbar.value = normalizedPosition;
	}
	#endregion

	#region IHandleServerError
	/// <summary>
	/// The block is lifted first; when NotificationCenter does not treat the error as a connection
	/// problem, the no-avatar notice is shown instead.
	/// </summary>
	public void HandleServerError(ServerError error) {
		InputBlockingManager.Instance.UnregisterBlock(this);

		if (!Notifications.TryConnectionMessaging(error)) {
			_noAvatarResults.SetActive(true);
		}
	}

	/// <summary>
	/// The message argument is unused; unblocking and display both go through HandleServerError,
	/// which unregisters the block a second time.
	/// </summary>
	public void HandleServerErrorWithMessage(ServerError error, string message) {
		InputBlockingManager.Instance.UnregisterBlock(this);
		HandleServerError(error);
	}
	#endregion
}
