/*
 * Hosts the decoration editor panel on a moveable UI element. Show and Hide toggle the canvas, and
 * Show also shows the color tools. Create asks the asset manager for a new blank decoration.
 * LoadEditor stretches the editor container over its parent, activates it, and shows the timeline
 * and paint board. Creating an asset does not by itself show the editor; that takes a separate
 * LoadEditor call.
 */
using UnityEngine;
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools {
    public class DecorationCanvas : UIMoveable {
        [SerializeField]
        private PixelEditorPaintBoard _paintBoard;

        [SerializeField]
        private AnimationTimeline _animationTimeline;

        [SerializeField]
        private GameObject _decorationEditorContainer;

        [SerializeField]
        private UIVisibilityEffect _colorToolsVisibility;

        private EditorState _editorState;

        protected override void Awake() {
            _editorState = EditorState.Instance;

            base.Awake();
        }

        public void Show() {
            base.Show();
            _colorToolsVisibility.Show();
        }

        /// <summary>
        /// Hide closes the timeline and paint board, but Show does not reopen them, so after
        /// showing the canvas again LoadEditor is needed to bring them back.
        /// </summary>
        public void Hide() {
            base.Hide();

            _animationTimeline.Hide();
            _paintBoard.Hide();
        }

        /// <summary>
        /// Builds a 13 by 13 decoration with block size 1 at 6 fps and hands it to
        /// AssetManager.Create. The callback may be null, in which case the created metadata is
        /// simply dropped.
        /// </summary>
        public void Create(Action<IAssetMetaData> callback = null) {
            // Initialize the new decoration
            int width = 13;
            int height = 13;
            int blockSize = 1;
            int fps = 6;

            var blankDecoration = DataStructures.Utilities.CreateBlankDecoration(width, height, blockSize, fps);

            AssetManager.Instance.Create<Decoration>(blankDecoration, (meta) => {
                if (callback != null) {
                    callback(meta);
                }
            });
        }

        public void LoadEditor() {
            EnableEditor();

            _animationTimeline.Show();
            _paintBoard.Show();
        }

        private void EnableEditor() {

            // Anchors at 0 and 1 with zero offsets make the container fill its parent exactly,
            // whatever size or position it had before.
            RectTransform rect = this._decorationEditorContainer.transform as RectTransform;
            rect.localPosition = Vector3.zero;
            rect.localScale = Vector3.one;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            _decorationEditorContainer.SetActive(true);
        }
    }
}
