/*
 * Shows and hides the character editing UI and creates blank characters. Show activates the
 * canvas, binds the test button to the gameplay controller and shows the color tools. Hide turns
 * all of these off, along with the timeline and paint board. LoadEditor stretches the editor
 * container over its parent and then shows the timeline and paint board again. Create builds a 13
 * by 13 blank character, hands it to the AssetManager and passes the resulting metadata to an
 * optional callback.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
  public class CharacterCanvas : MonoBehaviour
  {
    #region Reference
    [SerializeField] CharacterTestGameplayController _gameplayController;
    /// <summary>
    /// Set only by the first instance to run Awake.
    /// </summary>
    public static CharacterCanvas Instance;
    #endregion

    #region UIElements

    [SerializeField] PixelEditorPaintBoard _paintBoard;
    [SerializeField] AnimationTimeline _animationTimeline;
    [SerializeField] GameObject _characterEditorContainer;

    [SerializeField] PlayEditSwapButton _testButton;
    [SerializeField] PelvaNix.UI.UIVisibilityEffect _colorToolsVisibility;
    #endregion

    EditorState _editorState;

    /// <summary>
    /// CharacterEditor.OnCaptureComplete reads this and clears it, and it acts on a capture only
    /// while this is true.
    /// </summary>
    public static bool IsCaptureCreation;

    void Awake()
    {
      // A later instance's Awake leaves the existing Instance in place.
      if (Instance == null) Instance = this;
      // Caches whatever EditorState.Instance holds at Awake time.
      _editorState = EditorState.Instance;
    }

    public void Show()
    {
      gameObject.SetActive(true);
      // The test button is rebound to the gameplay controller on every Show.
      _testButton.Show(_gameplayController);
      _colorToolsVisibility.Show();
    }

    public void Hide()
    {
      gameObject.SetActive(false);
      _testButton.Hide();
      // Show does not reopen the timeline and paint board; LoadEditor does.
      _animationTimeline.Hide();
      _paintBoard.Hide();
    }

    public void Create(System.Action<IAssetMetaData> callback = null)
    {
      var character = DataStructures.Utilities.CreateBlankCharacter(13, 13, 1, 6);

      SingletonComponent<AssetManager>.Instance.Create<Character>(character, delegate (IAssetMetaData meta)
      {
        // The null-conditional call makes the callback optional.
        callback?.Invoke(meta);

      });
    }

    public void LoadEditor()
    {
      EnableEditor();
      _animationTimeline.Show();
      _paintBoard.Show();
    }

    void EnableEditor()
    {
      // The cast throws if the container has no RectTransform.
      var rect = (RectTransform)_characterEditorContainer.transform;
      rect.localPosition = Vector3.zero;
      rect.localScale = Vector3.one;
      // Anchors at 0 and 1 with zero offsets stretch the container to fill its parent, replacing
      // any earlier position or scale.
      rect.anchorMin = Vector2.zero;
      rect.anchorMax = Vector2.one;
      rect.offsetMin = Vector2.zero;
      rect.offsetMax = Vector2.zero;
      _characterEditorContainer.SetActive(true);
    }
  }
}
