/*
 * Keeps the decoration editor's timeline and metadata editor in step with the shared EditorState.
 * A nested Initializer runs against the current state whenever the component is enabled and, while
 * enabled, listens for decoration loads. Mode switches are heard for the whole lifetime, from
 * Awake to OnDestroy. Each loaded decoration resets the timeline from its data and reinitializes
 * the metadata editor.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using System;

namespace PelvaNix.Bloxels.EditorTools {
    public sealed class DecorationEditor : MonoBehaviour {
        [SerializeField]
        private AnimationTimeline _animationTimeline;

        [SerializeField]
        private PixelEditorPaintBoard _paintBoard;

        [SerializeField]
        private UIEditMetaController _metaEditor;

        private EditorState _editorState;
        private Initializer _editorInitializer;

        private void Awake() {
            _editorState = EditorState.Instance;

            _editorInitializer = new Initializer(this);
            _editorState.OnEditorSelected += HandleModeSwitch;
        }

        private void OnDestroy() {
            _editorState.OnEditorSelected -= HandleModeSwitch;
        }

        /// <summary>
        /// Reads the current state before subscribing, because load events raised while the
        /// component was disabled were not received.
        /// </summary>
        private void OnEnable() {
            _editorInitializer.InitFromEditorState(_editorState);
            _editorInitializer.Subscribe();
        }

        private void OnDisable() {
            _editorInitializer.Unsubscribe();
        }

        private void SetDecoration(Decoration decoration) {
            _animationTimeline.InitFromDecoration(decoration);
            _metaEditor.Initialize();
        }

        /// <summary>
        /// Any mode other than Art clears the timeline, including a switch from one non-Art mode to
        /// another.
        /// </summary>
        private void HandleModeSwitch() {
            // we clear the art editor timeline
            if (_editorState.CurrentMode != EditorState.Mode.Art) {
                _animationTimeline.Clear();
            }
        }

        private sealed class Initializer : EditorStateInitializer<DecorationEditor> {
            public Initializer(DecorationEditor container) : base(container) { }

            public override void Subscribe() {
                editorState.OnDecorationLoaded += container.SetDecoration;
            }

            public override void Unsubscribe() {
                editorState.OnDecorationLoaded -= container.SetDecoration;
            }

            /// <summary>
            /// Unlike the event path, which only calls SetDecoration, this path also switches the
            /// tool mode to BlockColor.
            /// </summary>
            public override void InitForDecoration(Decoration decoration) {
                container.SetDecoration(decoration);
                container._editorState.SetToolMode(EditorState.ToolMode.BlockColor);
            }
        }
    }
}
