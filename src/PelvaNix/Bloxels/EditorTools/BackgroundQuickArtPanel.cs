/*
 * Shows and edits a background's quick-art slots, keeping every added piece of art on the
 * background's single shared palette. The nested Initializer fills the slot views from the current
 * editor state when the panel is enabled, then refills them whenever a background loads. When art
 * is added, the panel remaps it onto the background's palette before storing it in the
 * background's quick art, refreshes the slot's view and saves the project. Removing art saves only
 * when the background reports that something was removed.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

//------------------------------------------------------------------------------
// Description: This class controls the display of the quick art for Background 
// editing
// 
// Base Class: QuickArtPanel
//------------------------------------------------------------------------------

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class BackgroundQuickArtPanel : QuickArtPanel {

        /// <summary>
        /// Built in Awake and used by OnEnable and OnDisable, so it must exist before the panel is
        /// first enabled.
        /// </summary>
        Initializer _editorInitializer;

        [SerializeField] ColorRegister _colorRegister;

        protected override void Awake() {
            base.Awake();
            // Unity runs Awake before the first OnEnable, so the initializer is ready when
            // OnEnable uses it.
            _editorInitializer = new Initializer(this);
        }

        void OnEnable() {
            // Fills the slots from the current state before subscribing, so the panel is correct
            // now and then follows later background loads.
            _editorInitializer.InitFromEditorState(editorState);
            _editorInitializer.Subscribe();
        }

        void OnDisable() {
            _editorInitializer.Unsubscribe();
        }

        protected override void PopulateQuickArt(QuickPalette quickArt) {
            base.PopulateQuickArt(quickArt);
            // Expects views to hold at least as many entries as quickArt.Assets.
            for (int i = 0, ii = quickArt.Assets.Length; i < ii; i++) {
                views[i].TrySetData(quickArt.Assets[i], true);
            }
        }

        public override void HandleQuickArtAdded(Asset cloneWithNewId, int position) {
            var remappable = cloneWithNewId as IRemapPalette;
            if (remappable == null) {
                // Art without a remappable palette is rejected before the background is changed at
                // all.
                throw new ArgumentException("Asset must have a remappable palette to be used in a background.");
            }
            // This copy is taken before RemapPalette below and is the one handed to the slot's
            // view.
            var artForPalette = cloneWithNewId.CloneAsset();
            var background = editorState.CurrentBackgroundMetaData.asset;
            var palette = background.PaletteLookup;
            if (background.IsEmpty()) {//fist time we've set the pixels.
                // An empty background adopts the added art's primary palette. Array.Clone gives
                // the background its own byte array, so later edits to the background palette
                // leave the art's primary palette unchanged.
                palette = (byte[])remappable.PrimaryPalette.Clone();//this could backfire if palettes get big.  Should be fine for the short term
                background.PaletteLookup = palette;
                _colorRegister.PopulateBays(palette);
            }
            // Runs on both paths, so the art always uses the background's palette lookup.
            remappable.RemapPalette(palette);
            background.quickArt.AddAssetAtPosition(cloneWithNewId, position);
            views[position].UpdateDisplay(artForPalette);
            editorState.SaveCurrentProject();
        }

        protected override void SetViewData(Asset asset, int position) {
            views[position].TrySetData(asset, false);
            // Refreshes the view after setting its data, so the slot is redrawn with the
            // background's palette.
            views[position].UpdateForPaletteChange(); //this is only a problem here because backgrounds might not have a palette assigned that matches what might be being remapped.
        }

        public override void HandleQuickArtRemoved(int position) {
            // Saves only when RemoveFromPosition returns true.
            if (editorState.CurrentBackgroundMetaData.asset.quickArt.RemoveFromPosition(position)) {
                editorState.SaveCurrentProject();
            }
        }

        private sealed class Initializer : EditorStateInitializer<BackgroundQuickArtPanel> {

            public Initializer(BackgroundQuickArtPanel container) : base(container) {
            }

            public override void Subscribe() {
                editorState.OnBackgroundLoaded += InitForBackground;
                editorState.OnToolModeChanged += container.HandleTool;
            }

            public override void Unsubscribe() {
                editorState.OnBackgroundLoaded -= InitForBackground;
                editorState.OnToolModeChanged -= container.HandleTool;
            }

            public override void InitForBackground(Background background) {
                if (background == null) {
                    // A null background throws here instead of failing inside PopulateQuickArt.
                    throw new NullReferenceException("Can't initialze QuickArtPanel with a null Background.");
                }
                container.PopulateQuickArt(background.quickArt);
            }
        }
    }
}
