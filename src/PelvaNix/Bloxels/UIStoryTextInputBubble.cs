/*
 * Drives the enlarged editing bubble for story text. Initialize must run once to hook a
 * StoryTextInputValidator to the input field, which validates each edit. Show copies a config
 * bubble's rect and text, then tweens scale, position and the lines' fade to an active layout; at
 * the end it notifies the listener and focuses the field. Hide either tweens back to the recorded
 * position or slides off downward when the text is empty, then deactivates and notifies the
 * listener. GetCleanText returns the text with zero-width spaces removed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using AdvancedInputFieldPlugin;
using PelvaNix.UI;
using PelvaNix.Bloxels.Editor2;
using DG.Tweening;
using System.Text;

namespace PelvaNix.Bloxels
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(RectTransform))]
  public class UIStoryTextInputBubble : MonoBehaviour
  {
    /// <summary>
    /// Uniform scale of the bubble while it is being edited.
    /// </summary>
    [SerializeField] private float _activeScale = 1.8f;
    /// <summary>
    /// Distance below the anchor, in anchored units, used to place the active bubble.
    /// </summary>
    [SerializeField] private float _activeTopMargin = 140f;

    private ITransitionListener _transitionListener;

    /// <summary>
    /// Shared buffer reused by every CleanText call.
    /// </summary>
    private StringBuilder _textBuffer = new StringBuilder();

    [HideInInspector] public RectTransform rectTransform;

    [SerializeField] private Image _fillImage;

    [SerializeField] private AdvancedInputField _inputField;
    [SerializeField] private TextMeshProUGUI _textComponent;
    [SerializeField] private TMP_FontAsset _font;
    [SerializeField] private StoryTextInputValidator _validator;

    public string Text { set { _inputField.Text = value; } }
    /// <summary>
    /// Counts the raw field text, including any zero-width spaces.
    /// </summary>
    public int CharacterCount { get { return _inputField.Text.Length; } }

    [SerializeField] private CanvasGroup _linesCanvasGroup;

    /// <summary>
    /// Position restored by Hide when text remains.
    /// </summary>
    private Vector2 _originalBubbleAnchoredPosition;

    private Tweener _scaleTween;
    private Tweener _anchoredPositionTween;
    private Tweener _linesFadeTween;

    private bool _initialized;

    private void OnDisable()
    {
      // Completing on kill snaps scale and position to their targets instead of leaving them
      // partway.
      _scaleTween?.Kill(true);
      _anchoredPositionTween?.Kill(true);
    }

    public void Initialize()
    {
      // A second call would subscribe the validator handlers and the value listener again.
      if (_initialized)
      {
        Debug.LogWarning("Already Initialized. Why DO!?");
        return;
      }

      _initialized = true;

      rectTransform = transform as RectTransform;
      
      InitializeInputField();
    }

    private void InitializeInputField()
    {
      _validator.OnSizeLimitReached += HandleSizeLimitReached;
      _validator.OnInvalidCharacter += HandleInvalidCharacterTyped;

      // The starting capacity of the validator's text buffer; the buffer grows as needed, so this
      // limits nothing (the validator itself keeps story text to three lines).
      int maxCharacters = 4;
      _validator.Initialize(_textComponent, _font, _inputField, maxCharacters);

      // Each non-empty change passes the new text, caret position and last character to the
      // validator.
      _inputField.OnValueChanged.AddListener((s) =>
      {
        if (string.IsNullOrEmpty(s)) { return; }

        char[] characters = s.ToCharArray();

        if (characters.Length == 0)
        {
          return;
        }

        char lastCharacter = characters[characters.Length - 1];
        int pos = _inputField.CaretPosition;

        _validator.Validate(ref s, ref pos, lastCharacter);
      });
    }

    public void Show(UIStoryTextConfigBubble bubble, ITransitionListener transitionListener, float transitionDuration)
    {
      _transitionListener = transitionListener;

      // Starts exactly over the config bubble so the transition grows out of it.
      rectTransform.MatchPositionAndSize(bubble.rectTransform);

      var scale = new Vector3(_activeScale, _activeScale, _activeScale);
      // Example: a 100-unit-high bubble at scale 1.8 with margin 140 targets y = -140 - 90 = -230.
      var anchoredPosition = new Vector2(0, -_activeTopMargin - (bubble.rectTransform.rect.size.y * _activeScale * 0.5f));
      TransitionToActive(anchoredPosition, scale, transitionDuration);

      // Activated after the tweens are created, and before the text is copied in.
      gameObject.SetActive(true);

      Text = bubble.Text;
    }

    public void Hide(float transitionDuration)
    {
      TransitionToInactive(transitionDuration);
    }

    private void TransitionToActive(Vector2 anchoredPosition, Vector3 scale, float transitionDuration)
    {
      rectTransform.ForceUpdateRectTransforms();

      // Read after forcing a layout update, so it reflects the rect just matched.
      _originalBubbleAnchoredPosition = rectTransform.anchoredPosition;

      _linesCanvasGroup.DOFade(1, transitionDuration);

      // Killing without completing lets the new tween start from wherever the previous one left
      // off.
      _linesFadeTween?.Kill(false);
      _linesFadeTween = _linesCanvasGroup.DOFade(1, transitionDuration);

      _scaleTween?.Kill(false);
      _scaleTween = rectTransform.DOScale(scale, transitionDuration);

      _anchoredPositionTween?.Kill(false);
      // The listener is told first, then the field gets focus and the caret moves to the end.
      _anchoredPositionTween = rectTransform.DOAnchorPos(anchoredPosition, transitionDuration)
                                            .OnComplete(()=>
                                            {
                                              if (_transitionListener != null)
                                              {
                                                _transitionListener.NotifyShowComplete();
                                              }

                                              Focus();
                                            });
    }

    private void TransitionToInactive(float transitionDuration)
    {
      var characterCountIsMoreThanNone = (_inputField.Text.Length > 0);

      // Non-empty text returns over the original bubble; empty text slides 1080 units below where
      // the bubble is now.
      var anchoredPosition = (characterCountIsMoreThanNone) ? _originalBubbleAnchoredPosition : (rectTransform.anchoredPosition + new Vector2(0, -1080f));

      _linesFadeTween?.Kill(false);
      _linesFadeTween = _linesCanvasGroup.DOFade(0, transitionDuration);

      _scaleTween?.Kill(false);
      _scaleTween = rectTransform.DOScale(Vector3.one, transitionDuration);

      _anchoredPositionTween?.Kill(false);
      _anchoredPositionTween = rectTransform.DOAnchorPos(anchoredPosition, transitionDuration)
                                            .OnComplete(()=>
                                            {
                                              // Deactivated before the listener is notified.
                                              gameObject.SetActive(false);

                                              if (_transitionListener != null)
                                              {
                                                _transitionListener.NotifyHideComplete();
                                              }
                                            });
    }

    private void HandleInvalidCharacterTyped()
    {
    }

    private void HandleSizeLimitReached()
    { 
    }

    private void PlayInvalidCharacterVFX()
    {
      var rt = _fillImage.GetComponent<RectTransform>();

      if (rt == null)
      {
        Debug.LogError("Somehow, _fillImage doesn't have a rect transform attached to it.");
        return;
      }

      rt.DOKill(true);

      // Shakes the fill for 0.25 s with strength 10 and 20 vibrations, snapped to whole pixels.
      rt.DOShakeAnchorPos(.25f, 10f, 20, 90, false, true);
    }

    private void PlaySizeLimitVFX()
    {
      var rt = _fillImage.GetComponent<RectTransform>();

      if (rt == null)
      {
        Debug.LogError("Somehow, _fillImage doesn't have a rect transform attached to it.");
        return;
      }

      // Completing earlier tweens first means the shake and colour start from their resting
      // values.
      rt.DOKill(true);
      rt.DOShakeAnchorPos(.5f, 20f, 20, 90, false, true);

      _fillImage.DOKill(true);
      // Lerp(red, white, 0.4) is (1, 0.4, 0.4): a pink flash for 0.25 s, then back to white.
      _fillImage.DOColor(Color.Lerp(Color.red, Color.white, .4f), .25f).OnComplete(() =>
      {
        _fillImage.DOColor(Color.white, .25f);
      });
    }

    private void Focus()
    {
      _inputField.Select();
      _inputField.SetCaretToTextEnd(false);
    }

    public string GetCleanText()
    {
      return CleanText(_inputField.Text);
    }

    public string CleanText(string text)
    {
      _textBuffer.Clear();

      foreach (char character in text)
      {
        if (character == '\u200B')
        {
          continue;
        }

        _textBuffer.Append(character);
      }

      return _textBuffer.ToString();
    }
  }
}
