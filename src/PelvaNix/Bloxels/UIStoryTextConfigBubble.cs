/*
 * Displays one story text entry as a clickable bubble created under a container by a controller
 * implementing IStoryTextConfig. A click reports the bubble to the controller. Holding the delete
 * button fades in a cover for one second and then asks the controller to delete; releasing early
 * fades the cover back out. When Delete is called, the bubble hides its content, shrinks its
 * height to zero and destroys itself when the shrink completes. Each bubble adds its delete cover
 * to the controller's PanelsToDarkenForInput and removes it on destroy.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using PelvaNix.UI;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Utilities.Tweening;

namespace PelvaNix.Bloxels
{
  [DisallowMultipleComponent]
  [RequireComponent(typeof(RectTransform))]
  public class UIStoryTextConfigBubble : MonoBehaviour
  {
    private IStoryTextConfig _controller;

    [HideInInspector] public RectTransform rectTransform;

    [SerializeField] private TextMeshProUGUI _textArea;
    private string _text;

    [SerializeField] private Button _clickArea;

    [SerializeField] private InputReceiver _buttonDelete;
    [SerializeField] private Image _deleteButtonCover;

    [SerializeField] private CanvasGroup _canvasGroup;

    private RectSizeTween _deleteTween;

    [SerializeField] private Image _deleteBubbleTransitionImage;

    private DG.Tweening.Tweener _deleteBubbleCoverTween;

    public string Text
    {
      get
      {
        return _text;
      }

      set
      {
        _text = value;
        _textArea.text = _text;
      }
    }

    /// <summary>
    /// Must be used instead of plain instantiation, since Initialize sets the controller that every
    /// handler and OnDestroy use.
    /// </summary>
    public static UIStoryTextConfigBubble Create(GameObject prefab, IStoryTextConfig controller,
        Transform container, int index, string text)
    {
      var ui = Instantiate(prefab, container, false);

      var bubble = ui.GetComponent<UIStoryTextConfigBubble>();
      bubble.Initialize(controller, text, index);

      return bubble;
    }

    private void Initialize(IStoryTextConfig controller, string text, int index)
    {
      _controller = controller;

      rectTransform = transform as RectTransform;
      // The index sets the bubble's order among the container's children.
      rectTransform.SetSiblingIndex(index);

      Text = text;

      // Placeholder sizes; Delete sets the real ones before replaying.
      _deleteTween = new RectSizeTween(rectTransform, Vector2.one, Vector2.one, true);
      _deleteTween.OnComplete += HandleDeleteComplete;
      
      // Adds the cover only if the list doesn't already hold it.
      if (!_controller.PanelsToDarkenForInput.Contains(_deleteButtonCover))
      {
        _controller.PanelsToDarkenForInput.Add(_deleteButtonCover);
      }
    }

    private void OnDestroy()
    {
      _controller.PanelsToDarkenForInput.Remove(_deleteButtonCover);
    }

    private void OnEnable()
    {
      _clickArea.onClick.AddListener(HandlePointerClick);

      _buttonDelete.OnPointerDownEvent += HandleDeletePointerDown;
      _buttonDelete.OnPointerUpEvent += HandleDeletePointerUp;
    }

    private void OnDisable()
    {
      _clickArea.onClick.RemoveListener(HandlePointerClick);

      _buttonDelete.OnPointerDownEvent -= HandleDeletePointerDown;
      _buttonDelete.OnPointerUpEvent -= HandleDeletePointerUp;
    }

    private void HandlePointerClick()
    {
      _controller.NotifyBubbleClicked(this);
    }

    private void HandleDeletePointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
      BeginDelete();
    }
    
    private void HandleDeletePointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
      CancelDelete();
    }
    
    private void BeginDelete()
    {
      _deleteBubbleCoverTween?.Kill();

      float duration = 1.0f;

      // Resumes from the cover's current alpha. For example, alpha 0.4 left by a cancelled fade
      // makes the new fade start 0.4 s in. Alpha is zeroed so the tween's start value is 0 and the
      // jump lands back on 0.4.
      var startTime = _deleteBubbleTransitionImage.color.a;
      startTime *= duration;

      _deleteBubbleTransitionImage.SetAlpha(0);
      
      _deleteBubbleCoverTween = _deleteBubbleTransitionImage.DOFade(1, duration)
        .OnComplete(() => { _controller.NotifyTryBubbleDelete(this); });
      
      _deleteBubbleCoverTween.Goto(startTime, true);
    }

    private void CancelDelete()
    {
      // Nothing to cancel if no hold has started.
      if (_deleteBubbleCoverTween == null)
      {
        return;
      }

      _deleteBubbleCoverTween.Kill();

      _deleteBubbleCoverTween = _deleteBubbleTransitionImage.DOFade(0, .25f);
    }

    /// <summary>
    /// A disabled CanvasGroup no longer applies its alpha, so the content shows again.
    /// </summary>
    public void ShowImmediate()
    {
      _canvasGroup.enabled = false;
    }

    public void HideImmediate()
    {
      _canvasGroup.alpha = 0;

      _canvasGroup.enabled = true;
    }

    /// <summary>
    /// The height goes from its current value to 0 with the width kept; the tween's OnComplete
    /// destroys the object.
    /// </summary>
    public void Delete(float transitionDuration)
    {
      HideImmediate();

      _buttonDelete.ClearAllListeners();

      var size = rectTransform.rect.size;
      _deleteTween.ChangeValues(size, new Vector2(size.x, 0), false);
      _deleteTween.Replay(transitionDuration);
    }

    private void HandleDeleteComplete()
    {
      Destroy(gameObject);
    }
  }
}
