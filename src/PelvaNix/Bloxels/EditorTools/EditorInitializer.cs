/*
 * Opens the right editor canvas when the shared editor state reports that an asset was selected.
 * The handler first shows the color tools, then picks a loader by the runtime type of the current
 * asset. Each loader switches the scene controller's canvas mode. The art, character and
 * background loaders also load that canvas's editor.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;


namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class EditorInitializer : MonoBehaviour
	{
		private EditorState _editorState;
		[HideInInspector]
		public EditorSceneController controller;

		public DecorationCanvas decorationEditor;
		public CharacterCanvas characterEditor;
		public BackgroundCanvas backgroundEditor;
		public GameBuilderCanvas gameEditor;

		[SerializeField]
		private ColorToolsController _colorTools;

		private void Awake()
		{
            // Needs an EditorSceneController on the same GameObject; the field is hidden in the
            // inspector because it is filled here.
            controller = GetComponent<EditorSceneController>();
			_editorState = EditorState.Instance;
		}

		private void OnEnable()
		{
			_editorState.OnEditorSelected += HandleAssetSelect;
		}

		private void OnDisable()
		{
			_editorState.OnEditorSelected -= HandleAssetSelect;
		}
		private void HandleAssetSelect()
		{
            _colorTools.Show();
			// If the asset is null or of another type, no branch matches, and only the color tools
			// have changed.
			var asset = _editorState.CurrentMetaData.Asset;
			if (asset is Decoration)
			{
				LoadDecoration(asset as Decoration);
			}
			else if (asset is Character)
			{
				LoadCharacter(asset as Character);
			}
			else if (asset is Background)
			{
				LoadBackground(asset as Background);
			}
			else if (asset is Game)
			{
				LoadGame(asset as Game);
			}
		}

		public void LoadDecoration(Decoration decoration)
		{
			controller.SwitchCanvasMode(EditorState.Mode.Art);
			decorationEditor.LoadEditor();
		}

		public void LoadCharacter(Character character)
		{		
			controller.SwitchCanvasMode(EditorState.Mode.Character);
			characterEditor.LoadEditor();
		}

		public void LoadBackground(Background background)
		{
			controller.SwitchCanvasMode(EditorState.Mode.Background);
			backgroundEditor.LoadEditor();
		}

		public void LoadGame(Game game)
		{
			controller.SwitchCanvasMode(EditorState.Mode.Game);
		}
	}
}
