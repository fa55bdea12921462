/*
 * Base behavior for a hotbar of QuickArtView slots: it tracks the active slot, moves a selection
 * indicator onto it, and either makes the slot's asset the editor's asset tool or opens the
 * library overlay. The overlay opens for an empty slot or for a second tap on the active filled
 * slot. A picked library item is downloaded, copied with a new id, and passed to subclass hooks
 * that store it and show it at the active slot's position. While the overlay is open the panel is
 * raised to the overlay's sibling index and scaled up; when it closes the panel scales back and is
 * reordered to two below the overlay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.Library;


namespace PelvaNix.Bloxels.EditorTools
{
	public abstract class QuickArtPanel : MonoBehaviour
	{
		protected EditorState editorState;
		protected LibraryState libraryState;

		[Header("UI")]
		[SerializeField] private Image _selectionIndicatorImage = null;
		private RectTransform _selectionIndicatorTransform;
		[SerializeField] private Vector2 _visiblePos = Vector2.zero;
		[SerializeField] private Vector2 _hiddenPos = Vector2.zero;
		[SerializeField] private Sprite _emptySpriteBorder = null;
		[SerializeField] private Sprite _fullSpriteBorder = null;
		[SerializeField] private RectTransform _rect = null;
		[SerializeField] protected QuickArtView[] views = null;
		protected QuickArtView _activeView = null;
		/// <summary>
		/// Scale used while the library overlay is open.
		/// </summary>
		Vector3 _largeScale = new Vector3(1.24f, 1.24f, 1.24f);
		ScaleTween _scaleTween;

		public bool HasActiveView => _activeView != null;
		/// <summary>
		/// True only when a slot is active and holds no asset.
		/// </summary>
		public bool ActiveViewIsEmpty => _activeView != null && _activeView.Data == null;

		public abstract void HandleQuickArtAdded(Asset cloneWithNewId, int position);
		public abstract void HandleQuickArtRemoved(int position);
		protected abstract void SetViewData(Asset asset, int position);


		protected virtual void Awake()
		{
			editorState = EditorState.Instance;
			libraryState = LibraryState.Instance;
			_selectionIndicatorTransform = _selectionIndicatorImage.rectTransform;

			// The endpoints are reset by ChangeValues before every replay, so each animation
			// starts from the current scale.
			_scaleTween = new ScaleTween(_rect, new Vector3(1f,1f,1f), _largeScale, false);
		}

		protected virtual void OnEnable()
		{
			_scaleTween.OnComplete += HandleScaleComplete;
		}

		protected virtual void OnDisable()
		{
			_scaleTween.OnComplete -= HandleScaleComplete;
		}

		private void HandleScaleComplete()
		{
			// OnComplete fires after both directions; only a return to unit scale moves the panel
			// back below the overlay.
			if(_rect.localScale.ApproximatelyEqual(new Vector3(1f, 1f, 1f)))
			{
				// For example, if the overlay has sibling index 5, the panel's parent is moved to
				// index 3.
				_rect.parent.SetSiblingIndex(LibraryOverlay.Instance.transform.GetSiblingIndex() - 2);
			}
		}

		private void ScaleToLarge()
		{
			_scaleTween.ChangeValues(_rect.localScale, _largeScale, false);
			_scaleTween.Replay(UIAnimationManager.speedMedium);
		}

		private void ScaleToOriginal()
		{
			_scaleTween.ChangeValues(_rect.localScale, new Vector3(1, 1, 1), false);
			_scaleTween.Replay(UIAnimationManager.speedMedium);
		}



		protected virtual void ClearData()
		{
			if (_activeView != null)
			{
				_selectionIndicatorImage.gameObject.SetActive(false);
				_activeView.Deselect();
			}

			_activeView = null;
			for (int i = 0, q = views.Length; i < q; i++)
			{
				views[i].ClearData();
			}
		}

		/// <summary>
		/// Leaving asset mode drops the active slot, and the indicator is visible only in asset
		/// mode.
		/// </summary>
		protected virtual void HandleTool(EditorState.ToolMode mode)
		{
			bool modeAsset = mode == EditorState.ToolMode.Asset;

			if (!modeAsset)
			{
				DeselectActiveView();
				_activeView = null;
			}

			_selectionIndicatorImage.gameObject.SetActive(modeAsset);

		}

		public virtual void Select(QuickArtView selection)
		{
			var last = _activeView;

			if (last != null)
			{
				last.Deselect();
			}

			_activeView = selection;

			// worldPositionStays is true, but localPosition is zeroed right after, so the
			// indicator sits centered on the new slot behind its other children.
			_selectionIndicatorTransform.SetParent(selection.transform, true);
			_selectionIndicatorTransform.SetAsFirstSibling();
			_selectionIndicatorTransform.localPosition = Vector3.zero;

			if (!_selectionIndicatorImage.gameObject.activeSelf)
			{
				_selectionIndicatorImage.gameObject.SetActive(true);
			}

			// An empty slot opens the library to pick art and leaves the current tool unchanged.
			if (selection.Data == null)
			{
				_selectionIndicatorImage.sprite = _emptySpriteBorder;
				bool success = LibraryOverlay.ShowForHotBar(

							viewSelectedAction: QuickArtPanel_HandleViewSelected,
							hideCallback: ScaleToOriginal,
							category: LibraryOverlay.CurrentCategory,
							overlayEffect: TapOverlayEffect.DarkenedGrayscale, transitionDirection: Direction.Up);

				if(success)
				{
					_rect.parent.SetSiblingIndex(LibraryOverlay.Instance.transform.GetSiblingIndex());
					ScaleToLarge();
				}
				return;
			}

			_selectionIndicatorImage.sprite = _fullSpriteBorder;

			editorState.SetAssetTool(selection.Data);
			editorState.SetToolMode(EditorState.ToolMode.Asset);

			// A second tap on the already active filled slot reopens the library so its art can be
			// replaced.
			if (last == selection)
			{
				bool success = LibraryOverlay.ShowForHotBar(

							viewSelectedAction: QuickArtPanel_HandleViewSelected,
							hideCallback: ScaleToOriginal,
							category: LibraryOverlay.CurrentCategory,
							overlayEffect: TapOverlayEffect.DarkenedGrayscale, transitionDirection: Direction.Up);

				if(success)
				{
					_rect.parent.SetSiblingIndex(LibraryOverlay.Instance.transform.GetSiblingIndex());
					ScaleToLarge();
				}
			}
		}

		/// <summary>
		/// Art picks fill the active slot with a decoration and character picks fill it with a
		/// character; any other view type throws.
		/// </summary>
		void QuickArtPanel_HandleViewSelected(ILibraryView view)
		{
			if (view is ArtContentView)
			{
				(view as ArtContentView).DownloadAsset(SetQuickArtViewToDecoration);
			}
			else if (view is CharacterContentView)
			{
				(view as CharacterContentView).DownloadAsset(SetQuickArtViewToCharacter);
			}
			else
			{
				throw new NotImplementedException("Quick art view selection not implemented for type: " + view.GetType().Name);
			}
		}

		void SetQuickArtViewToDecoration(DecorationMetaData meta)
		{
			SetAssetForActiveView(meta.asset);
		}

		void SetQuickArtViewToCharacter(CharacterMetaData meta)
		{
			SetAssetForActiveView(meta.asset);
		}

		/// <summary>
		/// Selects the first slot whose asset has the current tool's InternalId, and does nothing
		/// if no slot matches.
		/// </summary>
		public void SelectViewForCurrentDecorationTool()
		{
			if (editorState.CurrentAssetTool == null) return;

			var id = editorState.CurrentAssetTool.InternalId;

			QuickArtView view = null;
			foreach (var quickView in views)
			{
				if (quickView.Data != null && quickView.Data.InternalId == id)
				{
					view = quickView;
					break;
				}
			}

			if (view != null)
			{
				view.Select();
			}
		}

		/// <summary>
		/// _activeView is left set here, so callers that need it cleared, such as HandleTool, must
		/// clear it themselves.
		/// </summary>
		public void DeselectActiveView()
		{
			if (_activeView != null)
			{
				_activeView.Deselect();
			}

			if (_selectionIndicatorImage.gameObject.activeSelf)
			{
				_selectionIndicatorImage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Subclasses call this first and then fill the slots themselves.
		/// </summary>
		protected virtual void PopulateQuickArt(QuickPalette quickArt)
		{
			ClearData();
			int viewCount = views.Length;

			if (quickArt.Assets.Length > viewCount)
			{
				throw new ArgumentException("quickArt has more elements than views in the QuickArtPanel.");
			}
		}

		/// <summary>
		/// The active slot's sibling index is used as the palette position, so this relies on the
		/// slots' sibling order matching the palette and on a slot being active.
		/// </summary>
		public void SetAssetForActiveView(Asset asset)
		{
			AddQuickAsset(asset, _activeView.transform.GetSiblingIndex());
		}

		private void AddQuickAsset(Asset asset, int position)
		{
			if (!(asset is ICopyAsset))
			{
				// Assets that cannot be copied are rejected before either hook runs.
				throw new ArgumentException("Asset must implement ICopyAsset");
			}

			//We need to make copies so that each button has its own reference.
			//Otherwise we can have data bleed to different decorations.
			var cloneWithNewId = (asset as ICopyAsset).CopyWithNewID();

			// The clone is stored before it is displayed, and both the store and the slot receive
			// the same new-id copy.
			HandleQuickArtAdded(cloneWithNewId, position);
			SetViewData(cloneWithNewId, position);
		}

		public void RemoveItemAtIndex(int position)
		{
			HandleQuickArtRemoved(position);
		}



		/// <summary>
		/// Only slots whose asset supports palette remapping are changed and redrawn; empty slots
		/// are skipped.
		/// </summary>
		public virtual void SwapPalettesForViews(byte blockColor, byte paletteChoice)
		{
			for(int i = 0, q = views.Length; i < q; i++)
			{
				var view = views[i];
				if(view.Data != null && view.Data is IRemapPalette)
				{
					(view.Data as IRemapPalette).SwapPaletteChoice(blockColor, paletteChoice);
					view.UpdateDisplay();
				}
			}
		}

		public virtual void Show()
		{
			gameObject.SetActive(true);
			_rect.anchoredPosition = _visiblePos;
		}

		public virtual void Hide()
		{
			_rect.anchoredPosition = _hiddenPos;
			gameObject.SetActive(false);
		}
	}
}
