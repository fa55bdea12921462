/*
 * Builds a row of art tool slots from a prefab, moves a selection indicator between them, and
 * opens the library overlay so a picked asset can fill the active slot. Initialize stores the
 * listener and creates the tools once. GetByIndex, LoadState and GetDefaultArtToolSlot index into
 * the list it creates, so they depend on it having run first. The overlay's callbacks either
 * download the chosen asset into the controller's active tool or, on hide, put the controller's
 * ArtToolsContainer back under the hot bar parent.
 */
using System;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities.UI;
using SubjectNerd.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
   public class HotBarArtTools : MonoBehaviour
   {
      [SerializeField] private RectTransform _selectionIndicator;
      [SerializeField] private RectTransform _hotBarParentContainer;
      [SerializeField] private Transform _toolContainer;
      [SerializeField] private Transform _toolDecorationsContainer;
      [SerializeField] private GameObject _toolPrefab;

      // Inspector
      [SerializeField] private int _toolCount;

      // State
      private IHotBarListener _controller;
      /// <summary>
      /// Guards InitializeTools, so repeated Initialize calls keep the first set of tools instead
      /// of instantiating more.
      /// </summary>
      private bool _toolsInitialized;

      // Runtime
      private List<ArtTool> _artTools;
      public bool LibraryVisible { get; private set; }

      // Init
      public void Initialize(IHotBarListener controller)
      {
         _controller = controller;
         InitializeTools();
      }

      public ArtTool GetByIndex(int index) { return _artTools[index]; }

      public void DeSelectAll() { _selectionIndicator.gameObject.SetActive(false); }

      /// <summary>
      /// Scans from slot 0 and returns the first slot holding an asset; for slots [empty, A, B] it
      /// gives tool A and index 1, and with every slot empty it gives false, null and -1.
      /// </summary>
      public bool GetDefaultArtToolSlot(out ArtTool defaultTool, out int defaultIndex)
      {
         for (int i = 0; i < _artTools.Count; i++)
         {
            ArtTool tool = _artTools[i];

            if (tool.Asset != null)
            {
               defaultTool = tool;
               defaultIndex = i;
               return true;
            }
         }

         defaultTool = null;
         defaultIndex = -1;
         return false;
      }

      private void InitializeTools()
      {
         if (_toolsInitialized) return;
         _toolsInitialized = true;

         _artTools = new List<ArtTool>();

         for (int i = 0; i < _toolCount; i++)
         {
            var artTool = Instantiate(_toolPrefab, _toolContainer).GetComponent<ArtTool>();
            // Each tool receives its slot index and the shared decorations container.
            artTool.Initialize(_controller, _toolDecorationsContainer, i);
            _artTools.Add(artTool);
         }
      }

      // User Actions
      public void SetSelectionIndicatorToArtTool(ArtTool tool)
      {
         // A tool at anchored position (0,0) hides the indicator instead of moving it there;
         // Approximately absorbs float rounding.
         if (Mathf.Approximately(tool.AnchoredPosition.x, 0f) &&
             Mathf.Approximately(tool.AnchoredPosition.y, 0f))
         {
            _selectionIndicator.gameObject.SetActive(false);
            return;
         }

         _selectionIndicator.gameObject.SetActive(true);
         _selectionIndicator.anchoredPosition = tool.AnchoredPosition;
      }

      public void HandleSelection(ArtTool tool, bool showLibrary)
      {
         SetSelectionIndicatorToArtTool(tool);

         if (showLibrary)
         {
            LibraryOverlay.ShowForHotBar(HandleLibraryViewSelected,
                                         HandleLibraryHide,
                                         LibraryOverlay.CurrentCategory,
                                         TapOverlayEffect.DarkenedGrayscale, 
                                         Direction.Up,
                                         _controller.ArtToolsContainer);
            // Stays true until the overlay calls HandleLibraryHide.
            LibraryVisible = true;
         }
      }

      public void Show() { gameObject.SetActive(true); }

      public void Hide() { gameObject.SetActive(false); }

      private void HandleLibraryHide()
      {
         LibraryVisible = false;
         _controller.ArtToolsContainer.transform.SetParent(_hotBarParentContainer);
         // As the first sibling, the container is drawn before, and so behind, the parent's other
         // UI children.
         _controller.ArtToolsContainer.transform.SetAsFirstSibling();
      }

      public void LoadState(Asset[] assets)
      {
         // assets[i] goes into slot i, so slots past the array's end keep their current asset, and
         // an array longer than the tool list throws an out-of-range exception.
         for (int i = 0; i < assets.Length; i++)
         {
            Asset asset = assets[i];
            
            _artTools[i].SetAsset(asset);
         }
      }

      private void HandleLibraryViewSelected(ILibraryView view)
      {
         // Input is blocked, with this component as the key, before the download starts.
         InputBlockingManager.Instance.RegisterBlock(this);
         switch (view)
         {
            case ArtContentView artView:
               // The downloaded asset goes to whichever tool is the controller's active tool when
               // the download completes.
               artView.DownloadAsset(_controller.ActiveTool.SetAsset);
               return;
            case CharacterContentView characterView:
               characterView.DownloadAsset(_controller.ActiveTool.SetAsset);
               return;
            // Only art and character views are supported; any other view type throws.
            default:
               throw new NotImplementedException("Quick art view selection not implemented for type: " + view.GetType().Name);
         }
      }
   }
}
