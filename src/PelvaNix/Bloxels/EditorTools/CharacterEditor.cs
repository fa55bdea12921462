/*
 * Runs the character editing screen. It holds the character being edited, keeps the animation
 * timeline and per-state thumbnails in step with the selected animation state, and switches
 * between editing and test gameplay. OnEnable initializes from EditorState through the nested
 * Initializer and subscribes to state, test and button events, and OnDisable removes them. Loading
 * a character selects Idle on the state controller, whose event comes back into HandleStateChange,
 * and then fills the thumbnails. A test puts the character into a default test game, and the
 * gameplay controller's enter and exit events fade the root canvas out and back in.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using static PelvaNix.Bloxels.Gameplay.HUD;
using PelvaNix.UI;
using PelvaNix.Utilities;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
  public class CharacterEditor : MonoBehaviour, ICaptureListener, IGameProvider
  {
    #region Reference
    [SerializeField] CharacterTestGameplayController _gameplayController;
    [SerializeField] Canvas _rootCanvas;
    [SerializeField] RectTransform _viewportRect;
    /// <summary>
    /// Stays null until SetCharacter, yet HandleStateChange and SetupVisualizers dereference it.
    /// </summary>
    public Character character { get; private set; }
    [SerializeField] AnimationTimeline _animationTimeline;
    [SerializeField] UICharacterStateController _uiStateController;
    [SerializeField] Button _uiButtonTestToggle;
    [SerializeField] CanvasGroup _overlayToolsGroup;
    [SerializeField] UIEditMetaController _metaEditor;
    #endregion

    public delegate void HandleStateUpdate(Character.AnimationStates _state);
    /// <summary>
    /// Raised at the end of each state change, after the timeline and thumbnails have been updated.
    /// </summary>
    public event HandleStateUpdate OnState;

    Character.AnimationStates _currentDecorationState;
    EditorState _editorState;

    Initializer _editorInitializer;

    /// <summary>
    /// Flipped only by Test and EndTest, and ToggleTest reads it to choose between them.
    /// </summary>
    bool _testing;

    /// <summary>
    /// Null until the first Test; exposed through GameMeta.
    /// </summary>
    GameMetaData _gameMeta;
    public GameMetaData GameMeta { get { return _gameMeta; } }

    void Awake()
    {
      _editorState = EditorState.Instance;
      // Built in Awake because OnEnable, which runs after it, uses it straight away.
      _editorInitializer = new Initializer(this);
      _currentDecorationState = Character.AnimationStates.Idle;
    }

    void OnEnable()
    {
      // Initialization from the current editor state runs before subscribing to later character
      // loads.
      _editorInitializer.InitFromEditorState(_editorState);
      _editorInitializer.Subscribe();

      _uiStateController.OnStateChange += HandleStateChange;
      _gameplayController.OnTestEnter += HideForTestGameplay;
      _gameplayController.OnTestExitComplete += ShowAfterTestGameplay;
      _uiButtonTestToggle.onClick.AddListener(ToggleTest);

      _animationTimeline.ShowCharacterTools();
      // Makes the overlay tools visible and clickable while the editor is enabled.
      _overlayToolsGroup.alpha = 1.0f;
      _overlayToolsGroup.blocksRaycasts = true;

      _gameplayController.Initialize(this);
      InitializeCamera();
    }

    void OnDisable()
    {
      _editorInitializer.Unsubscribe();

      _uiStateController.OnStateChange -= HandleStateChange;
      _gameplayController.OnTestEnter -= HideForTestGameplay;
      _gameplayController.OnTestExitComplete -= ShowAfterTestGameplay;
      _uiButtonTestToggle.onClick.RemoveListener(ToggleTest);

      _animationTimeline.HideCharacterTools();

      // A failure here is logged as a warning so the rest of OnDisable is not interrupted.
      try
      {
        _overlayToolsGroup.alpha = 0.0f;
        _overlayToolsGroup.blocksRaycasts = false;
      }
      catch(Exception e)
      {
        Debug.LogWarning("<color=red><b>TODO: DUCTTAPE: references spread across heirarchy.</b></color> ERROR:\n" + e);
      }
    }



    #region Capture
    /// <summary>
    /// Acts only when CharacterCanvas.IsCaptureCreation is set. It fills the existing character's
    /// states from the captured colors, reloads it and clears the flag so later captures are
    /// ignored.
    /// </summary>
    public void OnCaptureComplete(byte[] blockColors)
    {
      if (CharacterCanvas.IsCaptureCreation)
      {
        character.PopulateStates(blockColors);
        SetCharacter(character);
        CharacterCanvas.IsCaptureCreation = false;
      }
    }

    public void InitializeCamera()
    {
      // Get the size of the character editor viewport in screen pixels.
      Rect viewportScreenRect = _viewportRect.RectTransformToScreenRect(_rootCanvas.worldCamera);

      // Set the initial orthographic size of the character in the editor as big as will fit on screen in its entirety.
      _gameplayController.editorOrthoSize = Screen.height / (2 * viewportScreenRect.height);
    }
    #endregion

    #region Setup

    void HandleStateChange(Character.AnimationStates state)
    {
      _currentDecorationState = state;
      // The enum value indexes both character.States and the UI state array, so their orders must
      // match the enum.
      int index = (byte)_currentDecorationState;
      _animationTimeline.InitFromDecoration(character.States[index]);
      _uiStateController.States[index].InitVisualizer(character.States[index]);

      // Clears the thumbnails of other states that have no frames, leaving the current state and
      // non-empty states in place.
      for (int i = 0; i < character.States.Length; i++)
      {
        if (_uiStateController.States[i].animationState != _currentDecorationState
          && character.States[i].IsEmpty())
          _uiStateController.States[i].ResetVisualization();
      }

      if (OnState != null) OnState(_currentDecorationState);
    }


    void SetCharacter(Character character)
    {
      // Assigned before SwitchState because the HandleStateChange it triggers reads
      // this.character.
      this.character = character;
      // Every load starts the timeline on Idle.
      _uiStateController.SwitchState(Character.AnimationStates.Idle);
      _metaEditor.Initialize();
      SetupVisualizers();
    }

    void SetupVisualizers()
    {
      if (character.States == null) throw new System.ArgumentException("Character has no animations");

      // Having fewer character states than UI slots is allowed, and any extra slots are left
      // untouched.
      if (character.States.Length > _uiStateController.States.Length)
        throw new System.ArgumentException(string.Format("Character states count {0} > UIStateController Count {1}", character.States.Length, _uiStateController.States.Length));

      for (int i = 0; i < character.States.Length; i++)
      {
        UICharacterStateSelect uiState = _uiStateController.States[i];
        Decoration dec = character.States[i];
        // An empty decoration leaves its thumbnail as it was.
        if (!dec.IsEmpty()) uiState.InitVisualizer(dec);
      }
    }
    #endregion

    #region Test

    void ToggleTest()
    {
      if (_testing)
      {
        EndTest();
        return;
      }

      Test();
    }

    void Test()
    {
      _gameMeta = DefaultAssets.GetNextTestGame();
      ((Game)_gameMeta.Asset).AssetData.character = character;
      _gameplayController.Test(new IntPoint2D(0, 0), ElementType.GroupCharacterTestTopDownGameplay);
      _testing = true;
    }

    void EndTest()
    {
      _gameplayController.EndTest();
      _testing = false;
    }

    void HideForTestGameplay()
    {
      var roothCanvasGroup = _rootCanvas.GetComponent<CanvasGroup>();
      // Fades out over about a third of a second, turning off raycasts and the canvas only when
      // the fade completes.
      roothCanvasGroup.DOFade(0.0f, 0.333333f).OnComplete(() =>
      {
        roothCanvasGroup.blocksRaycasts = false;
        _rootCanvas.enabled = false;
      });

      // The raycaster is turned off at once, so input is blocked during the fade.
      _rootCanvas.GetComponent<GraphicRaycaster>().enabled = false;
    }

    void ShowAfterTestGameplay()
    {
      var roothCanvasGroup = _rootCanvas.GetComponent<CanvasGroup>();
      // Input and the canvas come back at the start of the fade-in, so the fade itself is visible.
      roothCanvasGroup.DOFade(1.0f, 0.333333f).OnStart(() =>
      {
        roothCanvasGroup.blocksRaycasts = true;
        _rootCanvas.enabled = true;
        _rootCanvas.GetComponent<GraphicRaycaster>().enabled = true;
      });
    }



    #endregion

    /// <summary>
    /// Connects EditorState to the editor: it adds and removes the OnCharacterLoaded handler, and
    /// when given a character it loads it and switches to block color tool mode.
    /// </summary>
    sealed class Initializer : EditorStateInitializer<CharacterEditor>
    {
      public Initializer(CharacterEditor container) : base(container) { }

      public override void Subscribe()
      {
        editorState.OnCharacterLoaded += container.SetCharacter;
      }

      public override void Unsubscribe()
      {
        editorState.OnCharacterLoaded -= container.SetCharacter;
      }

      public override void InitForCharacter(Character character)
      {
        container.SetCharacter(character);

        container._editorState.SetToolMode(EditorState.ToolMode.BlockColor);
      }
    }
  }
}
