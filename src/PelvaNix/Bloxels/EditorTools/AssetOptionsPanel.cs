/*
 * Popup of options for one library item: it shows a copy of the item's display and offers open,
 * share and delete through an activation button controller. SetSplashPane must be called before
 * the share or delete buttons are clicked, because their handlers call the splash panel.
 * Initialize reveals the panel and wires the buttons for the given view. Choosing open downloads
 * the asset and opens the editor for it, and dismissal destroys the panel.
 */
using PelvaNix;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.UI;
using PelvaNix.Utilities.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class AssetOptionsPanel : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _selfRect;

        [Header("Dismiss")]
        [SerializeField]
        private UIInteractable[] _dismissableAreas;

        [Space]
        [Header("Color Changing")]
        [SerializeField]
        private Graphic[] _colorChangingGraphics;
        [SerializeField]
        private Color _baseColor;
        [SerializeField]
        private Color _openColor;
        [SerializeField]
        private Color _shareColor;
        [SerializeField]
        private Color _deleteColor;

        [Space]
        [Header("Controllers")]
        [SerializeField]
        private ActivationButtonController _buttonController;

        [Space]
        [Header("Menus")]
        [SerializeField]
        private RectTransform _menuGroup;
        [SerializeField]
        private RectTransform _shareMenuGroup;
        [SerializeField]
        private RectTransform _deleteMenuGroup;

        [SerializeField]
        private UIInteractable _deleteButton;
        [SerializeField]
        private UIInteractable _shareButton;

        [SerializeField]
        private TextMeshProUGUI _shareTitleText;
        [SerializeField]
        private TextMeshProUGUI _deleteTitleText;

        [SerializeField]
        private UIInteractable _artButton;

        private LibraryState _libraryState;

        /// <summary>
        /// Set only through SetSplashPane; the delete and share click handlers call it.
        /// </summary>
        private EditorSplashPanel _splashPanel;

        [SerializeField]
        private RectTransform _displayContainer;

        private ILibraryView _selectedView;

        void Awake()
        {
            _libraryState = LibraryState.Instance;

            // The panel and menu start hidden at zero scale; Initialize restores _selfRect to full
            // scale.
            _selfRect.localScale = Vector3.zero;
            _menuGroup.localScale = Vector3.zero;

            AdjustColors(_baseColor);
        }

        void OnEnable()
        {
            _buttonController.OnChoiceSelected += HandleButtonSelected;

            for(int i = 0; i < _dismissableAreas.Length; i++)
            {
                _dismissableAreas[i].OnClick += Dismiss;
            }
        }

        void OnDisable()
        {
            _buttonController.OnChoiceSelected -= HandleButtonSelected;

            for (int i = 0; i < _dismissableAreas.Length; i++)
            {
                _dismissableAreas[i].OnClick -= Dismiss;
            }
        }

        public void SetSplashPane(EditorSplashPanel splashPanel)
        {
            _splashPanel = splashPanel;
        }

        /// <summary>
        /// Both the share and delete menus show the view's title.
        /// </summary>
        public void Initialize(ILibraryView view)
        {
            _selectedView = view;
            _selfRect.localScale = Vector3.one;

            _shareTitleText.SetText(view.Title);
            _deleteTitleText.SetText(view.Title);

            CloneDisplay(view.DisplayContainer);

            // The closure captures view, so the delete uses this item's ServerId and Type.
            _deleteButton.OnClick += () =>
            {
                _splashPanel.DeleteAsset(view.ServerId, view.Type);
                Dismiss();
            };

            // Without an active edu session the share button is hidden and not wired, which leaves
            // delete as the only action.
            if (!UserSessionPrefs.HasActiveEduSession())
            {
                _shareButton.gameObject.SetActive(false);
                return;
            }

            _shareButton.gameObject.SetActive(true);
            _shareButton.OnClick += () =>
            {
                _splashPanel.ShareAsset(view.ServerId, view.Type);
                Dismiss();
            };
        }

        /// <summary>
        /// Stretched anchors make the clone span the container. The layout is rebuilt first so that
        /// rect.size is current, then the clone's width and height are set to that size. For
        /// example, a 200x150 container gives a 200x150 clone, and a zero anchoredPosition keeps it
        /// in place.
        /// </summary>
        void CloneDisplay(GameObject displayToClone)
        {
            RectTransform instance = Instantiate(displayToClone, _displayContainer).GetComponent<RectTransform>();
            instance.anchorMax = new Vector2(1, 1);
            instance.anchorMin = new Vector2(0, 0);

            LayoutRebuilder.ForceRebuildLayoutImmediate(_displayContainer);

            Vector2 newSize = _displayContainer.rect.size;
            instance.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize.x);
            instance.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize.y);

            instance.anchoredPosition = Vector2.zero;

        }

        /// <summary>
        /// Releases the input block taken in OpenCurrent and destroys the panel's GameObject;
        /// OnDisable then removes the event subscriptions.
        /// </summary>
        public void Dismiss()
        {
            InputBlockingManager.Instance.UnregisterBlock(this);
            Destroy(this.gameObject);
        }

        void AdjustColors(Color color)
        {
            for(int i = 0; i < _colorChangingGraphics.Length; i++)
            {
                _colorChangingGraphics[i].color = color;
            }
        }

        /// <summary>
        /// All menus are hidden first so that only the chosen one shows. An Id outside 0 to 2
        /// leaves them all hidden and the colors unchanged.
        /// </summary>
        void HandleButtonSelected(ActivationButton btn)
        {
            _shareMenuGroup.localScale = Vector3.zero;
            _deleteMenuGroup.localScale = Vector3.zero;
            _menuGroup.localScale = Vector3.zero;

            if (btn.Id == 0)
            {
                AdjustColors(_openColor);
                OpenCurrent();
            }
            else if(btn.Id == 1)
            {
                _menuGroup.localScale = Vector3.one;
                _shareMenuGroup.localScale = Vector3.one;
                AdjustColors(_shareColor);
            }
            else if(btn.Id == 2)
            {
                _menuGroup.localScale = Vector3.one;
                _deleteMenuGroup.localScale = Vector3.one;
                AdjustColors(_deleteColor);
            }

        }

        /// <summary>
        /// Input stays blocked while the asset downloads; the local handler opens the editor with
        /// the downloaded metadata and then dismisses the panel, which releases the block.
        /// </summary>
        void OpenCurrent()
        {
            InputBlockingManager.Instance.RegisterBlock(this);
            void HandleDownloadFinished(IAssetMetaData meta)
            {
                EditorState.Instance.OpenEditorForAsset(meta);
                Dismiss();
            }   
          

            // Each content view type has its own DownloadAsset, so the view is matched on its
            // concrete type; any other type only logs an error.
            switch (_selectedView)
            {
                case GameContentView asset:
                    asset.DownloadAsset(HandleDownloadFinished);
                    return;
                     
                case CharacterContentView asset:
                    asset.DownloadAsset(HandleDownloadFinished);
                    return;

                
                case ArtContentView asset:
                    asset.DownloadAsset(HandleDownloadFinished);
                    return;

                case BackgroundContentView asset:
                    asset.DownloadAsset(HandleDownloadFinished);
                    return;
                    

                default:
                    Debug.LogError("Not Implemented");
                    return;
            }
        }

    }
}
