/*
 * A hotbar of ArtTool slots built from a QuickPalette, one slot per asset. Tapping a slot reports
 * it to the controller, which is expected to call ActivateTool. That moves the selection indicator
 * and, for an empty or already-active slot, opens the library overlay. Picking in the library
 * downloads that asset into the active tool. Asset changes reach the controller through
 * OnSetAsset, and SetStamp lets the controller put a decoration into the active slot.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.Library;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class StampsPalette : MonoBehaviour, IArtToolsListener {
        [SerializeField] private Image _selectionIndicator = null;
        [SerializeField] private RectTransform _stampContainer = null;
        [SerializeField] private GameObject _artToolPrefab = null;

        /// <summary>
        /// Stays null until the Wait coroutine runs.
        /// </summary>
        private ArtTool[] _stampOptions = null;
        private ArtTool _activeTool = null;
        private IStampsPaletteListener _controller = null;


        public ArtTool ActiveTool { get { return _activeTool; } }
        public GameObject ArtToolsContainer { get { return gameObject; } }


        public void Initialize(IStampsPaletteListener controller, QuickPalette qp) {
            _controller = controller;
            // The slots are built at the end of the current frame, so right after Initialize the
            // palette has no tools yet.
            StartCoroutine(Wait(qp));
        }

        private IEnumerator Wait(QuickPalette qp) {
            yield return new WaitForEndOfFrame();
            _stampOptions = new ArtTool[qp.Assets.Length];
            for (int i = 0; i < qp.Assets.Length; ++i) {
                ArtTool stamp = Instantiate(_artToolPrefab, _stampContainer).GetComponent<ArtTool>();
                _stampOptions[i] = stamp;
                // Each slot gets its array index, and this palette as its listener.
                stamp.Initialize(this, stamp.transform, i);
                stamp.SetAsset(qp.Assets[i]);
            }
        }

        /// <summary>
        /// selectOnly is ignored; selection is always just forwarded to the controller.
        /// </summary>
        public void NotifyArtToolSelected(ArtTool tool, bool selectOnly = true) {
            _controller.OnStampSelected(tool);
        }

        public void DeActivate() {
            _selectionIndicator.enabled = false;
        }

        public void ActivateTool(ArtTool tool) {
            // True for an empty slot, or when tapping the slot that is already active. In both
            // cases the library opens so an asset can be chosen, so tapping the active slot again
            // lets the user replace its asset.
            bool isNewStamp = (tool.Asset == null) || (_activeTool == tool);
            _activeTool = tool;
            if (isNewStamp) {
                LibraryOverlay.ShowForHotBar(OnLibraryAssetSelected, StampsPalette_HandleLibraryHide, LibraryOverlay.CurrentCategory, TapOverlayEffect.DarkenedGrayscale, Direction.Up, gameObject);
            }
            // The indicator is placed 14.5 units right and below the tool's anchored position.
            // SetAsLastSibling then draws it above the slots.
            _selectionIndicator.enabled = true;
            _selectionIndicator.rectTransform.anchoredPosition = _activeTool.AnchoredPosition + new Vector2(14.5f, -14.5f);
            _selectionIndicator.rectTransform.SetAsLastSibling();
        }

        /// <summary>
        /// When the library hides, this palette is put back under the controller's
        /// TimelineContainer.
        /// </summary>
        private void StampsPalette_HandleLibraryHide() {
            transform.SetParent(_controller.TimelineContainer);
        }

        public void OnSetAsset(Asset asset, int position) {
            _controller.SetStamp(asset, position);
        }

        public void SetStamp(Decoration deco) {
            // Needs ActivateTool to have run first, or _activeTool is null.
            _activeTool.SetAsset(deco);
        }

        private void OnLibraryAssetSelected(ILibraryView view) {
            // _activeTool.SetAsset is bound to the tool that is active when the pick is made, so
            // the downloaded asset goes to that slot even if another becomes active during the
            // download. Other view types throw.
            switch (view) {
                case ArtContentView art:
                    art.DownloadAsset(_activeTool.SetAsset);
                    break;
                case CharacterContentView character:
                    character.DownloadAsset(_activeTool.SetAsset);
                    break;
                default:
                    throw new NotImplementedException("Quick art view selection not implemented for type: " + view.GetType().Name);
            }
        }
    }
}
