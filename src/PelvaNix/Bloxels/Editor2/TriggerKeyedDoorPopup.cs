/*
 * Edits a keyed-door trigger block: which of four keys opens the door, whether that key is used
 * up, and which library art is shown as the door's cover. Show takes the block's trigger data as
 * KeyedDoorTriggerData and hooks up the two radio groups and the cover button. Hide calls
 * base.Hide, runs the inherited save callback and then unhooks them, so each Show needs one
 * matching Hide or the handlers stack up. InitializeFromCurrentBlockData copies the stored params
 * onto the controls and looks up the cover asset by its stored internal id. A new cover passes
 * through the library overlay, a download and SetCoverAsset, which registers the asset with the
 * game and rebuilds the preview animation.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class TriggerKeyedDoorPopup : ConfigPopupBase
    {
        /// <summary>
        /// Set when the library overlay is opened and cleared by HideLibrary, so closing the
        /// overlay and releasing the input block happen once per opening.
        /// </summary>
        public bool LibraryVisible { get; private set; }

        [SerializeField] private RadioButtonController _keyChoiceRadioButtonController;
        [SerializeField] private RadioButtonController _consumeKeyRadioButtonController;
        [SerializeField] private Button _openCoverSelection;
        [SerializeField] private UISimpleSpriteAnimator _spriteAnimator;
        /// <summary>
        /// Shared scratch buffer: each frame's raw texture data is copied in here before a sprite
        /// is spawned from it.
        /// </summary>
        [SerializeField] private ByteArray _frameBuffer;

        /// <summary>
        /// Radio button indices map to positions in this array. Button 2 stores and reads back
        /// "KeyC".
        /// </summary>
        private readonly string[] KeyOptions = { "KeyA", "KeyB", "KeyC", "KeyD" };
        private KeyedDoorTriggerData _triggerData;
        private Asset _coverAsset;

        public override void Show(GameEditorController.State gameEditorState, ConfigPopupTransitionData blockData,
                                  ITransitionListener transitionListener, Action saveCallback)
        {
            // The handlers and InitializeFromCurrentBlockData all read through this field, so the
            // block is expected to carry KeyedDoorTriggerData.
            _triggerData = blockData.block.triggerData as KeyedDoorTriggerData;
            _keyChoiceRadioButtonController.OnChoiceSelected += HandleKeyChoiceSelection;
            _consumeKeyRadioButtonController.OnChoiceSelected += HandleConsumesChoiceSelection;
            _openCoverSelection.onClick.AddListener(HandleClickCoverSelection);
            base.Show(gameEditorState, blockData, transitionListener, saveCallback);
        }

        public override void Hide()
        {
            base.Hide();
            // Saving happens after the base hide and before the handlers are detached.
            _saveCallback?.Invoke();
            _keyChoiceRadioButtonController.OnChoiceSelected -= HandleKeyChoiceSelection;
            _consumeKeyRadioButtonController.OnChoiceSelected -= HandleConsumesChoiceSelection;
            _openCoverSelection.onClick.RemoveListener(HandleClickCoverSelection);
        }

        protected override void InitializeFromCurrentBlockData()
        {
            string keyChoice = _triggerData.Params.keyItemID;
            // An id that is null or not in KeyOptions gives -1, and the check below turns that
            // into the first button. For example, "KeyZ" gives -1 and then 0.
            int keyIndex = Array.IndexOf(KeyOptions, keyChoice);

            if (keyIndex < 0)
            {
                keyIndex = 0;
            }

            _keyChoiceRadioButtonController.SetActiveButton(keyIndex);
            // Button 0 means the key is consumed and button 1 means it is kept, matching
            // HandleConsumesChoiceSelection.
            _consumeKeyRadioButtonController.SetActiveButton(_triggerData.Params.consumesKey ? 0 : 1);
            int targetId = _triggerData.Params.internalId;
            // If the id is not in the decoration lookup, TryGetValue leaves _coverAsset null, and
            // InitializeCoverArt then resets the animator.
            _gameEditorState.game.AssetData.DecorationLookup.Assets.TryGetValue(targetId, out _coverAsset);
            InitializeCoverArt();
        }

        public void HandleKeyChoiceSelection(int index)
        {
            // The index goes straight into KeyOptions, so the controller's choices must lie in
            // 0..3.
            _triggerData.SetKeyChoice(KeyOptions[index]);
        }

        public void HandleConsumesChoiceSelection(int index)
        {
            _triggerData.SetDoesConsumeKey(index == 0);
        }

        public void HandleClickCoverSelection()
        {
            // Opens the overlay on its current category with a darkened grayscale backdrop. A pick
            // there comes back through HandleLibraryAssetSelected.
            LibraryOverlay.ShowForHotBar(HandleLibraryAssetSelected,
                                         null,
                                         LibraryOverlay.CurrentCategory,
                                         TapOverlayEffect.DarkenedGrayscale);
            LibraryVisible = true;
        }

        public void HandleLibraryAssetSelected(ILibraryView view)
        {
            // Input stays blocked while the download runs. HideLibrary, which SetCoverAsset calls,
            // releases the block, but only while LibraryVisible is true.
            InputBlockingManager.Instance.RegisterBlock(this);

            // Only art and character views can be downloaded from here. Any other view type
            // throws.
            switch (view)
            {
                case ArtContentView artView:
                    artView.DownloadAsset(SetCoverAsset);
                    break;
                case CharacterContentView charView:
                    charView.DownloadAsset(SetCoverAsset);
                    break;
                default:
                    throw new NotImplementedException("Quick art view selection not implemented for type: " +
                                                      view.GetType().Name);
            }
        }

        public void HideLibrary()
        {
            if (LibraryVisible)
            {
                LibraryVisible = false;
                InputBlockingManager.Instance.UnregisterBlock(this);
                LibraryOverlay.Hide();
            }
        }

        public void SetCoverAsset(IAssetMetaData meta)
        {
            // The overlay is closed and the input block released before the cover changes.
            HideLibrary();

            // The stored asset is a new instance built from the downloaded one, not the library's
            // own object.
            switch (meta.Asset)
            {
                case Character character:
                    _coverAsset = new Character(character);

                    break;
                case Decoration decoration:
                    _coverAsset = new Decoration(decoration);

                    break;
                default:
                    Debug.Log("Really shouldn't be able to hit this, look into this if you see it");
                    _coverAsset = null;

                    break;
            }

            InitializeCoverArt();
            _gameEditorState.game.AssetData.AddAssetReference(_coverAsset);
            // InitializeFromCurrentBlockData uses the id stored here to find the cover again when
            // the popup next opens.
            _triggerData.Params.internalId = _coverAsset.InternalId;
        }

        private void InitializeCoverArt()
        {
            // With no cover, ResetIfInvalid(null) clears the preview.
            if (_coverAsset == null)
            {
                _spriteAnimator.ResetIfInvalid(null);

                return;
            }

            switch (_coverAsset)
            {
                case Decoration deco: SetupAnimatorData(deco); return;
                case Character chara:
                {
                    // A character previews the decoration returned for its first non-empty state.
                    // When that comes back null, the Idle animation is used instead.
                    chara.GetFirstNonemptyState(out Decoration deco, out _);
                    SetupAnimatorData(deco ?? chara[Character.AnimationStates.Idle]);

                    return;
                }
            }
        }

        private void SetupAnimatorData(Decoration deco)
        {
            Sprite[] sprites = new Sprite[deco.Frames.Length];

            // The shared buffer is overwritten on each pass, so each frame is copied and then
            // spawned before the loop moves on.
            for (int i = 0; i < deco.Frames.Length; i++)
            {
                Frame frame = deco.Frames[i];
                frame.GetRawTextureData(_frameBuffer);
                sprites[i] = SpriteProvider.Instance.SpawnFrame(_frameBuffer);
            }

            _spriteAnimator.SetSprites(sprites);
            // The preview plays at the decoration's own frame rate.
            _spriteAnimator.SetFrameRate(deco.FPS);
        }
    }
}
