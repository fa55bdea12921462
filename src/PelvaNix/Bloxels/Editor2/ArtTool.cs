/*
 * Drives one palette slot in the art editor: it holds its own copy of a Character or Decoration,
 * shows it through a sprite animator and reports clicks and asset changes to its
 * IArtToolsListener. Initialize must run before a click arrives, because the click handler calls
 * the listener without a null check. Setting an asset copies it and then rebuilds the display,
 * switching between the empty and populated cell containers.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2 {
	[RequireComponent(typeof(Button))]
	[RequireComponent(typeof(RectTransform))]
	public sealed class ArtTool : MonoBehaviour
	{
		private IArtToolsListener _controller;
		private Transform _decorationContainer;
	    /// <summary>
	    /// Reset or the context menu fills these fields, so the components are stored with the
	    /// scene rather than looked up at runtime; OnEnable needs _button to be set already.
	    /// </summary>
	    [SerializeField][HideInInspector] private RectTransform _rectTransform;
	    [SerializeField][HideInInspector] private Button _button;

        [SerializeField] private UISimpleSpriteAnimator _spriteAnimator;
		/// <summary>
		/// Scratch buffer that is refilled with each frame's raw texture data before a sprite is
		/// spawned from it.
		/// </summary>
		[SerializeField] private ByteArray _frameBuffer;
		[SerializeField] private Transform _emptyCellContainer;
		[SerializeField] private Transform _populatedCellContainer;

		public Vector2 AnchoredPosition { get { return _rectTransform.anchoredPosition;} }
		public Asset Asset { get; private set; }
		private int _internalIndex;
		
        private void Reset()
        {
          ResetHiddenFields();
        }

        public int GetIndex()
        {
            return _internalIndex;
        }

        [ContextMenu("Reset Hidden Fields")]
        private void ResetHiddenFields()
        {
            _rectTransform = GetComponent<RectTransform>();
            _button = GetComponent<Button>();
        }

        private void OnEnable()
		{
			_button.onClick.AddListener(ArtTool_HandleClick);
		}

		private void OnDisable()
		{
			_button.onClick.RemoveListener(ArtTool_HandleClick);
		}

		public void Initialize(IArtToolsListener controller, Transform decorationContainer, int index)
		{
			_controller = controller;
			_decorationContainer = decorationContainer;
			_internalIndex = index;
		}

		void ArtTool_HandleClick()
		{
			_controller.NotifyArtToolSelected(this);
        }

		/// <summary>
		/// Only this overload notifies the listener, passing the copied asset and this slot's
		/// index; the null-conditional lets it run before Initialize.
		/// </summary>
		public void SetAsset(IAssetMetaData meta)
		{
			SetAssetInternal(meta.Asset);
			_controller?.OnSetAsset(Asset, _internalIndex);
		}

		public void SetAsset(Asset asset)
		{
			SetAssetInternal(asset);
		}

		private void SetAssetInternal(Asset a)
		{
			// Character and Decoration are rebuilt through their own constructors, so later edits
			// to this slot's Asset work on the new object; any other type, or null, leaves the
			// slot empty.
			if(a is Character)
			{
				Asset = new Character((Character)a);
			}
			else if(a is Decoration)
			{
				Asset = new Decoration((Decoration)a);
			}
			else
			{
				Asset = null;
			}

            InitializeDisplay();
		}

		private void SetupAnimatorData(Decoration deco)
		{
            var sprites = new Sprite[deco.Frames.Length];

            for (int i = 0; i < deco.Frames.Length; ++i)
            {
                deco.Frames[i].GetRawTextureData(_frameBuffer);
                sprites[i] = SpriteProvider.Instance.SpawnFrame(_frameBuffer);
            }

            _spriteAnimator.SetSprites(sprites);
            _spriteAnimator.SetFrameRate(deco.FPS);
        }

        private void InitializeDisplay()
        {
            // The animator image moves under the populated container at this tool's own sibling
            // index, so the images keep the same order as the tools.
            _spriteAnimator.Image.transform.SetParent(_populatedCellContainer, true);
            _spriteAnimator.Image.transform.SetSiblingIndex(transform.GetSiblingIndex());

            if (Asset == null)
			{
				_emptyCellContainer.gameObject.SetActive(true);
				_populatedCellContainer.gameObject.SetActive(false);
				_spriteAnimator.ResetIfInvalid(null);

				return;
			}

            switch (Asset)
            {
                case Decoration decoration:
                    SetupAnimatorData(decoration);
                    break;

                case Character character:
                    // A character shows its first nonempty animation state, or Idle when none is
                    // found.
                    character.GetFirstNonemptyState(out var deco, out var state);
                    SetupAnimatorData(deco ?? character[Character.AnimationStates.Idle]);
                    break;
            }

            _emptyCellContainer.gameObject.SetActive(false);
			_populatedCellContainer.gameObject.SetActive(true);
        }
    }
}
