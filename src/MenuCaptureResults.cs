/*
 * Shows the classified board after a capture and lets the user confirm it, retake it, or, as an
 * educator, go on to share it. When classification ends, the capture viewport calls Init and then
 * HandleClassificationComplete. That call fills a reused 13 by 13 array with the latest colors and
 * animates the preview. ShareCapture later hands the same array to the share menu.
 */
using UnityEngine;
using UnityEngine.UI;

using PelvaNix.Utilities;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Capture;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Events;
using PelvaNix.Bloxels.Capture.UI;


public class MenuCaptureResults : UIMenuPanel {

	[SerializeField]
	private UIButton _confirmCaptureButton;

	private Bloxels2CaptureController _captureController;
	public CapturePreviewDisplay previewDisplay;

	SequentialMenu _seqMenu;

	[SerializeField]
	private MenuCaptureShare _shareMenu;

	bool _isTeacherLoggedIn = false;

	void Awake() {
		base.Awake();
		_seqMenu = GetComponent<SequentialMenu>();
	}

	void Start () {
		base.Start();
		OverrideDismiss();
		_seqMenu.UnsubscribeNext();
		_seqMenu.UnsubscribeBack();

		_isTeacherLoggedIn = UserSessionPrefs.Role == UserSessionPrefs.UserRole.Educator;

		// The next (share) button is shown only when the signed-in role is Educator.
		_seqMenu.uiButtonNext.gameObject.SetActive(_isTeacherLoggedIn);

		_captureController = ((UIPopupCapture)controller).CaptureController;
	}

	void OnEnable() {
		_confirmCaptureButton.OnClick += ConfirmCapture;
		_seqMenu.uiButtonBack.OnClick += RepeatCapture;
		_seqMenu.uiButtonNext.OnClick += ShareCapture;
		// Only the start event is subscribed here; classification completion reaches this panel
		// through direct calls from the capture viewport.
		UnityCaptureEventManager.instance.StartListening(CaptureEvent.ClassificationStart, HandleClassificationStart);
	}

	void OnDisable() {
		_confirmCaptureButton.OnClick -= ConfirmCapture;
		_seqMenu.uiButtonBack.OnClick -= RepeatCapture;
		_seqMenu.uiButtonNext.OnClick -= ShareCapture;
		UnityCaptureEventManager.instance.StopListening(CaptureEvent.ClassificationStart, HandleClassificationStart);
	}

	void OnDestroy() {
		_confirmCaptureButton.OnClick -= ConfirmCapture;
		_seqMenu.uiButtonBack.OnClick -= RepeatCapture;
		base.OnDestroy();
	}

	void handleBlockClassified(int col, int row, BlockColor color) {
		previewDisplay.UpdateBlock(col, row, color, true);
	}

	BlockColor[,] blockColors = new BlockColor[13, 13];

	public void HandleClassificationStart() {
		// Back and next stay disabled until HandleClassificationComplete re-enables them, so the
		// user cannot leave during classification.
		_seqMenu.uiButtonBack.interactable = false;
		_seqMenu.uiButtonNext.interactable = false;
	}

	public void HandleClassificationComplete() {
		_seqMenu.uiButtonBack.interactable = true;
		_seqMenu.uiButtonNext.interactable = true;
		// blockColors is then read by SetBlockColors below and later by ShareCapture.
		_captureController.CopyLatestColors(blockColors);
		previewDisplay.SetBlockColors(blockColors, true);

	}

	public void RepeatCapture() {
		// Rejecting a capture records analytics, clears the viewport progress bar, restarts
		// capture and steps the menu back.
		AnalyticsManager.CaptureConfirmEvent(false);
		SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.cancelA);
		((UIPopupCapture)controller).menuCaptureViewport.uiProgressBar.Reset();
		((UIPopupCapture)controller).CaptureRepeat();
		_seqMenu.BackImmediate();
	}

	public void ConfirmCapture() {
		UnityCaptureEventManager.instance.StopListening(CaptureEvent.ClassificationComplete, HandleClassificationComplete);
		AnalyticsManager.CaptureConfirmEvent(true);
		SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.gameboardUnlock);
		((UIPopupCapture)controller).CaptureComplete();
	}

	public void ShareCapture()
	{
		_shareMenu.SetPreview(blockColors);
		_shareMenu.LoadStudents();
		_seqMenu.NextImmediate();
	}
}
