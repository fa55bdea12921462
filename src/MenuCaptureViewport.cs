/*
 * Runs the live camera step of the capture flow, with the camera texture, a progress bar driven by
 * processing passes, a help message and overlay, and a flip toggle. While the panel is enabled,
 * processing events arrive through the capture event manager. On classification complete it resets
 * the bar, fills the results panel and moves the sequential menu forward. A timer shows help if
 * too few passes succeed, and opening the help overlay pauses board finding until it is closed.
 */
using DG.Tweening;
using OpenCVForUnity.CoreModule;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Capture;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Events;
using PelvaNix.Bloxels.Capture.UI;
using PelvaNix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuCaptureViewport : UIMenuPanel {

	[Header("UI")]
	public RectTransform container;
	public RectTransform selfRectTransform;
	public RectTransform rectMessage;
	public RectTransform rectProgressContainer;
	public UIProgressBar uiProgressBar;
	public RawImage uiRawImage;
	public Color rendererInitializeColor;
	public RectTransform rendererInitMessage;
	public UIButton uiButtonHelp;
	public RectTransform rectHelpOverlay;
	public UICaptureFlipToggle _uiFlipToggle;
	public GameObject retardDerpDerp;

	[Header("State Tracking")]
	public float helpTimer = 5.0f;
	public ParticleSystem confetti;

	UIInteractable _helpOverlay;
	SequentialMenu _seqMenu;
	private bool _helpVisible;
	private int _successfulPasses;
	private float _timer;
	private bool _helpOverlayActive;
	private int _progressBarIndex;

	void Awake() {
		base.Awake();
		_seqMenu = GetComponent<SequentialMenu>();
		_helpOverlay = rectHelpOverlay.GetComponent<UIInteractable>();

		selfRectTransform = GetComponent<RectTransform>();

		// Initialize rects to 0 scale
		rectMessage.localScale = Vector3.zero;
		rectHelpOverlay.localScale = Vector3.zero;
		// The raw image keeps this tint until SetRenderer supplies the camera texture.
		uiRawImage.color = rendererInitializeColor;
	}

	void Start () {
		base.Start();
		OverrideDismiss();
		uiButtonDismiss.OnClick += Dismiss;
		uiButtonHelp.OnClick += HandleHelpOverlay;
		_helpOverlay.OnClick += HandleHelpOverlay;
		_uiFlipToggle.OnToggle += HandleCaptureFlipToggle;
		// Started by name so that StopCoroutine("HelpTimer") in HandleHelpOverlay can cancel it.
		StartCoroutine("HelpTimer");
	}

void Update() {
	// The object is active only in landscape-right orientation and only on device models whose
	// name contains neither string below.
	if(Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
		if(SystemInfo.deviceModel.Contains("5X") || SystemInfo.deviceModel.Contains("KFSAW")) {
			retardDerpDerp.SetActive(false);
		} else {
			retardDerpDerp.SetActive(true);
		}

	} else {
		retardDerpDerp.SetActive(false);
	}
}

	void OnEnable() {
		UnityCaptureEventManager.instance.StartListening(CaptureEvent.ProcessPass, HandleProcessPass);
		UnityCaptureEventManager.instance.StartListening(CaptureEvent.ClassificationComplete, HandleProcessComplete);
	}

	void OnDisable() {
		UnityCaptureEventManager.instance.StopListening(CaptureEvent.ProcessPass, HandleProcessPass);
		UnityCaptureEventManager.instance.StopListening(CaptureEvent.ClassificationComplete, HandleProcessComplete);
	}

	void OnDestroy() {
		uiButtonDismiss.OnClick -= Dismiss;
		_uiFlipToggle.OnToggle -= HandleCaptureFlipToggle;
		uiButtonHelp.OnClick -= HandleHelpOverlay;
		_helpOverlay.OnClick -= HandleHelpOverlay;
		base.OnDestroy();
	}

	public override void Dismiss() {
		Bloxels2CaptureManager.instance.DismissPopup();
	}

	void HandleHelpOverlay() {
		SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.appearance);
		// Unless a "help" sequence has been recently completed we do not terminate this coroutine
		if (!_helpOverlayActive) {
			// Turn on Overlay
			rectHelpOverlay.localScale = Vector3.one;
			// Opening the overlay shows the help message only once; later openings leave the timer
			// and the message alone.
			if(!_helpVisible) {
				StopCoroutine("HelpTimer");
				ShowHelp();
			}
			Bloxels2CaptureManager.instance.PauseBoardFinding();
		} else {
			// Turn off Overlay
			rectHelpOverlay.localScale = Vector3.zero;
			Bloxels2CaptureManager.instance.ResumeBoardFinding();
		}

		_helpOverlayActive = !_helpOverlayActive;
	}

	void HandleCaptureFlipToggle(bool flip) {
		PrefsManager.instance.shouldFlipCamera = flip;
		Bloxels2CaptureManager.instance.ToggleCaptureFlip(flip);
	}

	void HandleCaptureModeToggle(bool isGrid) {
		Bloxels2CaptureManager.instance.ToggleBoardFindingMode(isGrid);
	}

	void HandleProcessPass() {
		// Each pass advances two segments while room remains; with 10 elements the index moves 0,
		// 2, 4, 6, 8 and then stops, leaving the final segments for completion.
		if (_progressBarIndex < uiProgressBar.elements.Length - 2) {
			uiProgressBar.Increment();
			uiProgressBar.Increment();
			_progressBarIndex += 2;
		}
		// Counts every pass, even after the bar has stopped advancing; HelpTimer reads this count.
		_successfulPasses++;
	}

	void HandleProcessComplete() {
		_progressBarIndex = 0;
		uiProgressBar.Increment();
		SingletonComponent<SoundManager>.Instance.PlaySound(SingletonComponent<SoundManager>.Instance.challengeUnlock);
		Bloxels2CaptureManager.instance.ResetOnProcessComplete();
		confetti.Play();
		uiProgressBar.Reset();
		((UIPopupCapture)controller).menuCaptureResults.Init();
		((UIPopupCapture)controller).menuCaptureResults.HandleClassificationComplete();
		// The results panel has already been initialized and filled above, so the next step opens
		// on the finished preview.
		_seqMenu.NextImmediate();
	}

	IEnumerator HelpTimer() {
		yield return new WaitForSeconds(helpTimer);

		// Help appears after helpTimer seconds (5 by default) only if fewer than two passes have
		// succeeded.
		if(_successfulPasses < 2) {
			ShowHelp();
		}
	}

	void ShowHelp() {
		// Grows the message from the zero scale set in Awake, height first and then width with a
		// bounce.
		Sequence sequence = DOTween.Sequence();

		// Scale Y Animation
		sequence.Append(rectMessage.DOScaleY(1.0f, UIAnimationManager.speedFast)
			);
		// Scale X Animation
		sequence.Append(rectMessage.DOScaleX(1.0f, UIAnimationManager.speedMedium)
			.SetEase(Ease.OutBounce));
		// Play Sequence
		sequence.Play();

		_helpVisible = true;
	}

	public void SetRenderer() {
		uiRawImage.texture = Bloxels2CaptureManager.instance.displayTexture;
		// A white tint leaves the texture's colors unchanged and replaces the initialization tint.
		uiRawImage.color = Color.white;
		rendererInitMessage.DOScale(0.0f, UIAnimationManager.speedMedium).SetEase(Ease.InOutBounce);
	}
}
