/*
 * Create button for one editor mode. Pressing it shrinks it to 0.9 scale and releasing it restores
 * full scale, each over 0.2 seconds. A click raises OnCreate with the mode, which comes from the
 * inspector or from Initialize.
 */
using UnityEngine;
using System.Security;
using System.IO.Compression;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using DG.Tweening;
using UnityEngine.UI;
using PelvaNix.Bloxels.Library;
using TMPro;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent(typeof(UIInteractable))]
    public class UICreateAsset : MonoBehaviour
    {
        [HideInInspector]
        public RectTransform rect;

        [SerializeField]
        private EditorState.Mode _mode;

        private UIInteractable _interactable;
        private Tweener _scaleTween;

        public delegate void HandleCreate(EditorState.Mode mode);
        /// <summary>
        /// Raised on click with _mode; a click does nothing when no handler is attached.
        /// </summary>
        public event HandleCreate OnCreate;

        public void Initialize(EditorState.Mode mode)
        {
            _mode = mode;
        }

        void Awake()
        {
            rect = transform as RectTransform;
            _interactable = GetComponent<UIInteractable>();
        }

        void OnEnable()
        {
            _interactable.OnDown += HandlePress;
            _interactable.OnUp += HandleRelease;
            _interactable.OnClick += HandleButtonClick;
        }

        void OnDisable()
        {
            _interactable.OnDown -= HandlePress;
            _interactable.OnUp -= HandleRelease;
            _interactable.OnClick -= HandleButtonClick;
        }

        void HandlePress()
        {
            KillTweens();

            _scaleTween = rect.DOScale(0.9f, 0.2f);
        }

        void HandleRelease()
        {
            KillTweens();

            _scaleTween = rect.DOScale(1, 0.2f);
        }

        /// <summary>
        /// Only a tween that is still playing is killed; a finished tween is left alone, and the
        /// new tween replaces the reference.
        /// </summary>
        void KillTweens()
        {
            if (_scaleTween != null && _scaleTween.IsPlaying())
            {
                _scaleTween.Kill();
            }
        }

        void HandleButtonClick()
        {
            if(OnCreate == null) { return; }
            OnCreate(_mode);
        }
    }
}
