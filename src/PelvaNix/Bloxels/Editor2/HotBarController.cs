/*
 * Runs the editor's hot bar: its tool groups, its tabs, the marquee toggle and the eraser.
 * Initialize must run first, since every other path uses the stored controller. Tab switches
 * arrive in HandleTabSelected, which collapses the marquee and hides the old tab's tools. It then
 * shows the new tab's tools and sets eraser visibility by tab type. SelectTab and tab clicks both
 * go through the controller's NotifyHotBarTabSelected rather than switching directly. Selecting a
 * tool generally turns the eraser off.
 */
using PelvaNix.Utilities.UI;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
	public sealed class HotBarController : MonoBehaviour
	{
		IHotBarListener _controller;

		[SerializeField]
		HotBarColorTools _colorTools = null;

		[SerializeField]
		HotBarTab _colorTab = null;

		[SerializeField]
		HotBarArtTools _artTools = null;

		[SerializeField]
		HotBarTab _artTab = null;

        [SerializeField]
		HotBarTab _mgArtTab = null;

		[SerializeField]
		GameObject _configToolsContainer = null;

		[SerializeField]
		HotBarTab _configTab = null;

		[SerializeField]
		HotBarTriggerTools _triggerTools = null;

		[SerializeField]
		HotBarTab _triggersTab = null;

		[SerializeField]
		private MarqueeToggle _marqueeToggle;

		[SerializeField]
		private AnchorAccordionHorizontal _marqueeAccordion;

		[SerializeField]
		private GameEditorEraserTool _eraser;

		private HotBarTab _activeTab;



		public HotBarColorTools ColorTools => _colorTools;
		public HotBarArtTools ArtTools => _artTools;
		public HotBarTriggerTools TriggerTools => _triggerTools;
		public GameEditorEraserTool Eraser => _eraser;
		public HotBarTab ActiveTab => _activeTab;


		public void Initialize(IEditor controller)
        {
			_controller = controller;

			// HotTools
			_colorTools.Initialize(controller);
			_artTools.Initialize(controller);
			_triggerTools.Initialize(controller);

			// HotTabs
			_colorTab.Initialize(controller);
			_artTab.Initialize(controller);
            _mgArtTab.Initialize(controller);
			_configTab.Initialize(controller);
			_triggersTab.Initialize(controller);

			// Other Controls
			_marqueeToggle.Initialize(controller);
			_eraser.Initialize(controller);

			// Only records the default tab; nothing is shown or hidden here.
			_activeTab = _colorTab;
        }

        public void PostInitForLoadedGame()
        {
            _mgArtTab.PostInitForLoadedGame();
        }

		/// <summary>
		/// Returns the slot that ended up selected. An index of -1 selects the default art slot if
		/// one exists; any other index selects that slot and returns it unchanged.
		/// </summary>
		public int LoadArtState(Asset[] artAssets, int index)
		{
			_artTools.LoadState(artAssets);

			if (index == -1)
			{
				ArtTool tool;
				int slotIndex;
				if (_artTools.GetDefaultArtToolSlot(out tool, out slotIndex))
                {
					_controller.NotifyArtToolSelected(tool, true);
					// Rebuilds canvas layouts before the indicator is positioned against the tool.
					Canvas.ForceUpdateCanvases();
					SetSelectionIndicatorToArtTool(tool);
					return slotIndex;
				}
			}
			else
			{
				var tool = _artTools.GetByIndex(index);
				_controller.NotifyArtToolSelected(tool, true);
				Canvas.ForceUpdateCanvases();
				SetSelectionIndicatorToArtTool(tool);
				return index;
			}

			// Reached only when the index is -1 and no default slot exists. In that case no tool
			// is selected and 0 is returned.
			return 0;
		}

		public void SelectTab(HotBarTab.Type type)
		{
			HotBarTab tab;
			switch (type)
			{
				case HotBarTab.Type.BlockColors:
					tab = _colorTab;
					break;
				case HotBarTab.Type.Art:
					tab = _artTab;
					break;
				case HotBarTab.Type.Config:
					tab = _configTab;
					break;
				case HotBarTab.Type.MidgroundArt:
					tab = _mgArtTab;
					break;
                case HotBarTab.Type.Triggers:
					tab = _triggersTab;
					break;
                default:
					// Any tab type without a case here throws.
					throw new System.NotImplementedException($"Programmatic tab selection not implemented for type: {type}");
            }

			_controller.NotifyHotBarTabSelected(tab);
		}

		/// <summary>
		/// This function is to be called only programmatically
		/// </summary>
		public void SelectMarquee()
        {
			_marqueeToggle.ToggleOn();
        }

		public void HandleBlockColorToolSelected(GameBlockColorTool tool)
		{
			_colorTools.HandleSelection(tool);

			// Choosing the Empty colour leaves the eraser as it is; any other colour turns it off.
			if (tool.BlockColor != BlockColor.Empty) Eraser.DeActivate();
		}

		public void HandleArtToolSelected(ArtTool tool, bool showLibrary)
		{
			_artTools.HandleSelection(tool, showLibrary);
			Eraser.DeActivate();
		}

		public void HandleTriggerToolSelected(EditorTriggerTool tool)
		{
			_triggerTools.HandleSelection(tool);
			Eraser.DeActivate();
		}

        /// <summary>
        /// Art and Config tabs hide the eraser; the other three types show it.
        /// </summary>
        private bool IsEraserableTab(HotBarTab tab)
        {
			return 
				tab.HotType == HotBarTab.Type.BlockColors ||
				tab.HotType == HotBarTab.Type.MidgroundArt ||
				tab.HotType == HotBarTab.Type.Triggers;
        }

		public void HandleTabSelected(HotBarTab tab)
		{
			// CollapseMarqueeMenu runs while the old tab is still active. The final ShowEraser
			// call below then sets eraser visibility for the new tab.
			CollapseMarqueeMenu();
			HideActiveTab();
			_activeTab = tab;
			ShowActiveTab();
			Eraser.DeActivate();
			ShowEraser(IsEraserableTab(tab));
		}

		private void ShowEraser(bool isEraserUsable)
        {
			if(isEraserUsable)
            {
				Eraser.Show();
				_marqueeToggle.SetupWithEraser();
			}
			else
            {
				Eraser.Hide();
				_marqueeToggle.SetupWithoutEraser();
			}
		}
		
		private void HideActiveTab()
		{
			if (_activeTab != null)
			{
				_activeTab.SetActive(false);

				switch (_activeTab.HotType)
				{
					case HotBarTab.Type.BlockColors:
						_colorTools.Hide();
						break;

					case HotBarTab.Type.Art:
					// Both art tab types share one tools panel, so switching between them hides it
					// and then shows it again.
					case HotBarTab.Type.MidgroundArt:
						_artTools.Hide();
						break;

					case HotBarTab.Type.Config:
						_configToolsContainer.gameObject.SetActive(false);
						break;

						case HotBarTab.Type.Triggers:
							_triggerTools.Hide();
							break;

						default:
						Debug.LogError("Not Implemented");
						break;
				}
			}
		}

		void ShowActiveTab()
		{
			// _activeTab must already be set; unlike HideActiveTab, no null check is done here.
			_activeTab.SetActive(true);

			switch (_activeTab.HotType)
			{
				case HotBarTab.Type.BlockColors:
					_colorTools.Show();
					break;

				case HotBarTab.Type.Art:
				case HotBarTab.Type.MidgroundArt:
					_artTools.Show();
					break;

				case HotBarTab.Type.Config:
					_configToolsContainer.gameObject.SetActive(true);
					break;

				case HotBarTab.Type.Triggers:
					_triggerTools.Show();
					break;

				default:
					Debug.LogError("Not Implemented");
					break;
			}
		}

		public void ExpandMarqueeMenu()
        {
			ShowEraser(false); //have to always hide eraser tool
			_marqueeToggle.ShowText();
			_marqueeToggle.SetToggleButton(true);
			// Expanding the right side here and the left side in CollapseMarqueeMenu uses the same
			// value.
			_marqueeAccordion.ExpandRightSide(0.33333334f);
        }

		public void CollapseMarqueeMenu()
        {
			_marqueeToggle.HideText();
			_marqueeToggle.SetToggleButton(false);
			_marqueeAccordion.ExpandLeftSide(0.33333334f);
			// Restores the eraser, which ExpandMarqueeMenu hid, if the active tab allows it.
			ShowEraser(IsEraserableTab(_activeTab));
		}

		public void SetSelectionIndicatorToArtTool(ArtTool tool)
        {
			_artTools.SetSelectionIndicatorToArtTool(tool);
        }
	}
}
