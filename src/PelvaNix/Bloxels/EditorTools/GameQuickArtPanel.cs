/*
 * Binds the quick-art hotbar to the current game's stored quick palette. On enable it fills the
 * slots from the editor state and subscribes to game loads and tool-mode changes, and it
 * unsubscribes on disable. A game load repopulates the slots. Additions and removals are written
 * into the game's asset data and the project is then saved.
 */
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools
{
	public sealed class GameQuickArtPanel : QuickArtPanel
	{
		Initializer _editorInitializer;

		protected override void Awake()
		{
			base.Awake();
			_editorInitializer = new Initializer(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// Populating comes before subscribing, so the slots reflect the game that is already
			// loaded before any later load events arrive.
			_editorInitializer.InitFromEditorState(editorState);
			_editorInitializer.Subscribe();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			_editorInitializer.Unsubscribe();
		}

		protected override void PopulateQuickArt(QuickPalette quickArt)
		{
			base.PopulateQuickArt(quickArt);
			// Palette index i maps to views[i]; the base call has already cleared every slot and
			// thrown if the palette is longer than the view list, so views[i] is in range.
			for (int i = 0, q = quickArt.Assets.Length; i < q; i++)
			{
				var asset = quickArt.Assets[i];
				// A null entry leaves that slot cleared and showing its add indicator.
				if (asset == null) continue;

				// TrySetData also selects the slot, and selecting a filled slot makes its asset
				// the editor's asset tool, so the last non-null entry ends up as the active slot
				// and tool.
				views[i].TrySetData(asset);
			}
		}

		public override void HandleQuickArtAdded(Asset cloneWithNewId, int position)
		{
			//Set the data in the EditorState and save down Project to disk.
			editorState.CurrentGame.AssetData.quickArt.AddAssetAtPosition(cloneWithNewId, position);
			editorState.SaveCurrentProject();
		}

		protected override void SetViewData(Asset asset, int position)
		{
			//Set the data in the UI
			views[position].TrySetData(asset);
		}

		public override void HandleQuickArtRemoved(int position)
		{
			//Set the data in the EditorState and save down Project to disk.
			if (editorState.CurrentGame.AssetData.quickArt.RemoveFromPosition(position))
			{
				editorState.SaveCurrentProject();
			}
		}

		/// <summary>
		/// Connects the panel to editor-state events; container is the owning panel, and its
		/// HandleTool receives tool-mode changes.
		/// </summary>
		sealed class Initializer : EditorStateInitializer<GameQuickArtPanel>
		{
			public Initializer(GameQuickArtPanel container) : base(container)
			{

			}

			public override void Subscribe()
			{
				editorState.OnGameLoaded += InitForGame;
				editorState.OnToolModeChanged += container.HandleTool;
			}

			public override void Unsubscribe()
			{
				editorState.OnGameLoaded -= InitForGame;
				editorState.OnToolModeChanged -= container.HandleTool;
			}

			public override void InitForGame(Game game)
			{
				// A null game throws instead of leaving the slots showing a previous game's art.
				if (game == null) throw new System.NullReferenceException("Can't initialze GameQuickArtPanel with a null Game.");
				container.PopulateQuickArt(game.AssetData.quickArt);

			}
		}
	}
}
