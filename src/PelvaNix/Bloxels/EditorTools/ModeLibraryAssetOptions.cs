/*
 * Pop-up for one library asset, offering edit, duplicate, share and delete. It is created by
 * EditorModeLibrary.OpenAssetOptions and starts collapsed at zero scale in Awake until Initialize
 * makes it visible. Initialize copies the asset's title, clones its display and wires the confirm
 * buttons. Share and delete first open a confirmation group and retint the graphics; only the
 * confirm buttons call the listener. Every listener call receives Dismiss, so the listener closes
 * the pop-up by destroying it, and any dismissable area destroys it directly too.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace PelvaNix.Bloxels.EditorTools
{
    public class ModeLibraryAssetOptions : MonoBehaviour
    {
        [SerializeField] private RectTransform _selfRect = null;

        [Header("Dismiss")]
        [SerializeField] private UIInteractable[] _dismissableAreas = null;

        [Header("Color Changing")]
        [Space]
        [SerializeField] private Graphic[] _colorChangingGraphics = null;
        [SerializeField] private Color _baseColor;
        [SerializeField] private Color _openColor;
        [SerializeField] private Color _shareColor;
        [SerializeField] private Color _deleteColor;

        [Header("Menus")]
        [Space]
        [SerializeField] private RectTransform _shareMenuGroup = null;
        [SerializeField] private RectTransform _deleteMenuGroup = null;
        [SerializeField] private UIInteractable _editButton = null;
        [SerializeField] private UIInteractable _duplicateButton = null;
        [SerializeField] private UIInteractable _deleteButton = null;
        [SerializeField] private UIInteractable _shareButton = null;
        [SerializeField] private UIInteractable _confirmDeleteButton = null;
        [SerializeField] private UIInteractable _confirmShareButton = null;
        [SerializeField] private TextMeshProUGUI _shareTitleText = null;
        [SerializeField] private TextMeshProUGUI _deleteTitleText = null;

        [SerializeField] private UIInteractable _artButton = null;



        /// <summary>
        /// Set by Initialize and handed to the listener by the edit and duplicate handlers.
        /// </summary>
        ILibraryView _selectedView;
        IModeLibraryListener _controller;

        [SerializeField] private RectTransform _displayContainer = null;


        #region Unity

        void Awake()
        {
            // Keeps the pop-up invisible between instantiation and Initialize.
            _selfRect.localScale = Vector3.zero;
            AdjustColors(_baseColor);
        }

        private void OnEnable()
        {
            _editButton.OnClick += HandleEditPressed;
            _duplicateButton.OnClick += HandleDuplicatePressed;
            _deleteButton.OnClick += HandleDeletePressed;
            _shareButton.OnClick += HandleSharePressed;

            // Each dismissable area gets Dismiss; OnDisable walks the same array to remove it.
            for (int i = 0; i < _dismissableAreas.Length; i++)
            {
                _dismissableAreas[i].OnClick += Dismiss;
            }
        }

        private void OnDisable()
        {
            _editButton.OnClick -= HandleEditPressed;
            _duplicateButton.OnClick -= HandleDuplicatePressed;
            _deleteButton.OnClick -= HandleDeletePressed;
            _shareButton.OnClick -= HandleSharePressed;

            for (int i = 0; i < _dismissableAreas.Length; i++)
            {
                _dismissableAreas[i].OnClick -= Dismiss;
            }
        }


        #endregion

        #region Setup

        /// <summary>
        /// Restores the scale that Awake zeroed, so the pop-up appears only once it has its data.
        /// </summary>
        public void Initialize(ILibraryView view, IModeLibraryListener listener)
        {
            _selectedView = view;
            _controller = listener;
            _selfRect.localScale = Vector3.one;

            _shareTitleText.SetText(view.Title);
            _deleteTitleText.SetText(view.Title);

            CloneDisplay(view.DisplayContainer);

            // The confirm handler passes the asset's server id and type along with Dismiss, so the
            // listener can close the pop-up once the delete has finished.
            _confirmDeleteButton.OnClick += delegate {
                _controller.OnModeLibraryDeleteConfirm(view.ServerId, view.Type, Dismiss);
            };

            // Share confirmation appears only when UserSessionPrefs.HasActiveEduSession returns
            // true; otherwise the confirm button is hidden and no share handler is attached.
            if (!UserSessionPrefs.HasActiveEduSession())
                _confirmShareButton.gameObject.SetActive(false);
            else
            {
                _confirmShareButton.gameObject.SetActive(true);
                _confirmShareButton.OnClick += delegate
                {
                    _controller.OnModeLibraryShareConfirm(view.ServerId, view.Type, Dismiss);
                };
            }
        }

        /// <summary>
        /// The clone is stretched to the container's anchors. The layout is rebuilt so the
        /// container's rect is current, then the clone is sized to match and centred. For example,
        /// a container of 200 by 150 gives a 200 by 150 clone at anchored position zero.
        /// </summary>
        void CloneDisplay(GameObject displayToClone)
        {
            RectTransform displayedClone = Instantiate(displayToClone, _displayContainer).GetComponent<RectTransform>();
            displayedClone.anchorMax = new Vector2(1, 1);
            displayedClone.anchorMin = new Vector2(0, 0);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_displayContainer);
            Vector2 originalSize = _displayContainer.rect.size;

            displayedClone.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, originalSize.x);
            displayedClone.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, originalSize.y);
            displayedClone.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// Destroying the whole object also ends its subscriptions through OnDisable.
        /// </summary>
        public void Dismiss() => Destroy(gameObject);

        #endregion

        #region Helper

        void AdjustColors(Color color)
        {
            for (int i = 0; i < _colorChangingGraphics.Length; i++)
            {
                _colorChangingGraphics[i].color = color;
            }
        }

        /// <summary>
        /// Collapsing both groups first ensures only one confirmation group is open at a time.
        /// </summary>
        void ResetMenuGroups()
        {
            _shareMenuGroup.localScale = Vector3.zero;
            _deleteMenuGroup.localScale = Vector3.zero;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Edit closes any open confirmation and hands the view and Dismiss to the listener, which
        /// decides when to close the pop-up.
        /// </summary>
        void HandleEditPressed()
        {
            ResetMenuGroups();
            AdjustColors(_openColor);
            _controller.OnModeLibraryEditPressed(_selectedView, Dismiss);
        }

        void HandleDuplicatePressed()
        {
            ResetMenuGroups();
            AdjustColors(_openColor);
            _controller.OnModeLibraryDuplicatePressed(_selectedView, Dismiss);
        }

        /// <summary>
        /// Pressing share only opens its confirmation group; the share itself starts from the
        /// confirm button wired in Initialize.
        /// </summary>
        void HandleSharePressed()
        {
            ResetMenuGroups();
            _shareMenuGroup.localScale = Vector3.one;
            AdjustColors(_shareColor);
        }

        void HandleDeletePressed()
        {
            ResetMenuGroups();
            _deleteMenuGroup.localScale = Vector3.one;
            AdjustColors(_deleteColor);
        }

        #endregion
    }
}
