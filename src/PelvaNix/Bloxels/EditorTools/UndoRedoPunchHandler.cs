/*
 * Plays a short scale punch on this object each time EditorState raises undo or redo. The punch is
 * built once in Awake and replayed on each event, and it is killed when the object is destroyed.
 */
using PelvaNix.Utilities.Tweening;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public class UndoRedoPunchHandler : MonoBehaviour
    {
        [SerializeField]
        private float _intensity = 0.07f;

        private Transform _transform;
        private PunchScaleSingle _punch;

        private EditorState _editorState;

        private void Awake()
        {
            _editorState = EditorState.Instance;
            _transform = transform;

            // The same intensity on every axis makes the object swell evenly.
            _punch = new PunchScaleSingle(_transform,
                new Vector3(_intensity, _intensity, _intensity), 1f, 5, 0f);
        }

        private void OnEnable()
        {
            _editorState.OnUndo += HandlePunch;
            _editorState.OnRedo += HandlePunch;
        }

        private void OnDisable()
        {
            _editorState.OnUndo -= HandlePunch;
            _editorState.OnRedo -= HandlePunch;
        }

        private void OnDestroy()
        {
            _punch?.Kill();
        }

        private void HandlePunch()
        {
            // Replay restarts the punch, so rapid undos start it over.
            _punch.Replay(0.3f);
        }
    }
}
