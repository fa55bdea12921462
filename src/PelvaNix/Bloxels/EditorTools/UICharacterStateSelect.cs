/*
 * A single animation-state button. A click plays a sound and raises OnSelect with this button, and
 * the controller sets its color through Activate and DeActivate. It shows either a placeholder
 * image or a live visualizer of a decoration.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
  [RequireComponent(typeof(Image),typeof(UIInteractable))]
  public class UICharacterStateSelect: MonoBehaviour
  {

    #region Reference
    [HideInInspector] public RectTransform rect;
    public Character.AnimationStates animationState;
    #endregion

    #region Component
    Image _uiImage;
    UIInteractable _uiButton;
    #endregion
    #region UIElements
    [SerializeField] TMPro.TextMeshProUGUI _uiText;
    [SerializeField] Color _activeColor;
    [SerializeField] Color _inactiveColor;
    [SerializeField] Image _decorationPlaceholder;
    [SerializeField] RawImage _visualizerRenderer;
    [SerializeField] DecorationVisualizer _visualizer;
    public DecorationVisualizer Visualizer { get { return _visualizer; } }
    #endregion

    public event HandleStateSelect OnSelect;
    public delegate void HandleStateSelect(UICharacterStateSelect state);

    void Awake()
    {
      _uiImage = GetComponent<Image>();
      _uiButton = GetComponent<UIInteractable>();
    }

    void OnEnable()
    {
      _uiButton.OnClick += Select;
    }

    void OnDisable()
    {
      _uiButton.OnClick -= Select;
      // Disabling also clears the preview, so the placeholder shows until InitVisualizer runs
      // again.
      ResetVisualization();
    }

    public void Activate()
    {
      _uiImage.color = _activeColor;
    }

    public void DeActivate()
    {
      _uiImage.color = _inactiveColor;
    }

    public void ResetVisualization()
    {
      // The placeholder and the rendered preview are switched as a pair, so only one of them is
      // visible.
      _decorationPlaceholder.enabled = true;
      _visualizerRenderer.enabled = false;
      Visualizer.Reset();
    }

    public void InitVisualizer(Decoration decoration)
    {
      // Hides the placeholder and shows the live preview of the given decoration.
      _decorationPlaceholder.enabled = false;
      _visualizerRenderer.enabled = true;
      Visualizer.Init(decoration);
    }


    public Character.AnimationStates GetStateDefinition()
    {
      // Derives the state from sibling position, so the child at index 2 maps to the state with
      // value 2; rect is not assigned here.
      return (Character.AnimationStates)(byte)rect.GetSiblingIndex();
    }


    public void Select()
    {
      SingletonComponent<SoundManager>.Instance.PlaySound(SingletonComponent<SoundManager>.Instance.flip);
      // The sound plays before listeners are told.
      OnSelect?.Invoke(this);
    }
  }
}
