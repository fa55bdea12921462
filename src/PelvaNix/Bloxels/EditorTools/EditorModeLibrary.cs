/*
 * Shows the user's saved assets for the current editor mode, with a Create button, a view-all
 * button, a pop-up of options for each asset and a picker for the game type. SwitchMode is the
 * entry point: it stores the mode, shows and reactivates the panel, hides the share-success panel,
 * loads the library grid and applies the mode's create label, colour and border sprite. Button
 * presses and library callbacks are forwarded to the IModeLibraryListener stored by Initialize.
 * Initialize must therefore run before SwitchMode, because Load builds a callback from that
 * listener. The listener later reports share and delete results back through ShareAssetSuccess and
 * DeleteAssetSuccess.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities;
using RotaryHeart.Lib.SerializableDictionary;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    public class EditorModeLibrary : EditorPanel
    {
        [Header("Library")]
        [Space]
        [SerializeField] protected LibraryController _libraryController = null;
        [SerializeField] private ShareSuccessPanel _shareSuccess = null;

        [Header("Create")]
        [Space]
        [SerializeField] private UIInteractable _createButton = null;
        [SerializeField] private TextMeshProUGUI _createNewText = null;
        [SerializeField] private Image _createBorder = null;

        [Header("Library")]
        [Space]
        [SerializeField] private UIInteractable _viewAllAssetsButton = null;
        /// <summary>
        /// Inspector table keyed by mode; every mode passed to SwitchMode needs an entry here,
        /// since InitDynamicElements indexes it directly.
        /// </summary>
        [SerializeField] private DynamicModeElementsLookup _dynamicElements = null;

        [Header("Asset Options")]
        [Space]
        [SerializeField] private GameObject _assetOptionsPrefab = null;

        [Header("Mode Specific")]
        [Space]
        [SerializeField] private GameObject _gameTypeMenu = null;
        [SerializeField] private Button _platformer = null;
        [SerializeField] private Button _topDown = null;

        public NotificationCenter Notifications => NotificationCenter.Instance;
        /// <summary>
        /// Receives every forwarded action; null until Initialize is called.
        /// </summary>
        IModeLibraryListener _controller;


        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the two buttons wired only while
        /// the component is enabled; SwitchMode sets enabled to true, which raises OnEnable.
        /// </summary>
        private void OnEnable()
        {
            _createButton.OnClick += CreatePressed;
            _viewAllAssetsButton.OnClick += HandleViewAllAssetsPressed;
        }

        private void OnDisable()
        {
            _createButton.OnClick -= CreatePressed;
            _viewAllAssetsButton.OnClick -= HandleViewAllAssetsPressed;
        }

        public void Initialize(IModeLibraryListener listener)
        {
            _controller = listener;
        }

        public override void Hide()
        {
            base.Hide();
        }




        /// <summary>
        /// Order matters: mode must be stored before Load and InitDynamicElements, because both
        /// look it up to pick the asset type and the visuals.
        /// </summary>
        public void SwitchMode(EditorState.Mode mode)
        {
            enabled = true;
            this.mode = mode;
            Show();
            // When the base panel deactivates its object on hide, the object has to be switched
            // back on here, or the shown panel would stay invisible.
            if (setInactiveOnHide)
                gameObject.SetActive(true);
            _shareSuccess.gameObject.SetActive(false);
            Load();
            InitDynamicElements(mode);
        }

        /// <summary>
        /// For example, a 4:3 device gets 3 columns, while 16:10 and 16:9 get 4; any other ratio
        /// leaves the current column count unchanged.
        /// </summary>
        void SetupAspectRatio()
        {
            switch (SingletonComponent<DeviceManager>.Instance.GetAspectRatio())
            {
                case DeviceManager.AspectRatio.FourThree:
                    _libraryController.SetColumnCount(3);
                    break;
                case DeviceManager.AspectRatio.SixteenTen:
                case DeviceManager.AspectRatio.SixteenNine:
                    _libraryController.SetColumnCount(4);
                    break;
            }
        }

        void InitDynamicElements(EditorState.Mode mode)
        {
            DynamicModeElements element = _dynamicElements[mode];

            _createNewText.SetText(element.createText);
            _createNewText.color = element.createTextColor;
            _createBorder.sprite = element.sprite;
        }

        /// <summary>
        /// Sends the mode active at the moment of the press, so Create always targets the mode last
        /// set by SwitchMode.
        /// </summary>
        void CreatePressed() => _controller.OnCreate(mode);


        /// <summary>
        /// Both button handlers report their type, then clear the runtime listeners on both buttons
        /// and hide the menu. Each call therefore yields one choice, and repeated calls do not
        /// stack handlers. A null callback only closes the menu.
        /// </summary>
        public void ShowGameEngineSelect(Action<GameSettings.Type> callback)
        {
            _gameTypeMenu.SetActive(true);

            _platformer.onClick.AddListener(delegate {
                callback?.Invoke(GameSettings.Type.Platformer);
                _platformer.onClick.RemoveAllListeners();
                _topDown.onClick.RemoveAllListeners();
                _gameTypeMenu.SetActive(false);
            });

            _topDown.onClick.AddListener(delegate {
                callback?.Invoke(GameSettings.Type.TopDown);
                _platformer.onClick.RemoveAllListeners();
                _topDown.onClick.RemoveAllListeners();
                _gameTypeMenu.SetActive(false);
            });
        }

        #region Library

        void Load()
        {
            SetupAspectRatio();
            // Always opens on the MyStuff category; the listener's view callback receives presses
            // on items in the grid.
            _libraryController.Initialize(LibraryHelper.TypeLookup[mode], _controller.OnModeLibraryViewPressed, LibraryController.Category.MyStuff, null);
        }

        private void HandleViewAllAssetsPressed() => _controller.OnViewAllAssets(LibraryHelper.TypeLookup[mode]);


        #endregion

        #region Asset Options

        /// <summary>
        /// Each pop-up is parented to this panel with its root scale reset to one, then given the
        /// pressed view and the same listener.
        /// </summary>
        public void OpenAssetOptions(ILibraryView view)
        {
            GameObject assetOptions = Instantiate(_assetOptionsPrefab, transform);
            assetOptions.transform.localScale = Vector3.one;
            assetOptions.GetComponent<ModeLibraryAssetOptions>().Initialize(view, _controller);
        }

        /// <summary>
        /// Shows the success panel and resets it before running the caller's follow-up, which must
        /// not be null.
        /// </summary>
        public void ShareAssetSuccess(Action onSuccess)
        {
            _shareSuccess.gameObject.SetActive(true);
            _shareSuccess.Initialize();
            onSuccess.Invoke();
        }

        /// <summary>
        /// Refreshing the grid first removes the deleted asset from view before the follow-up runs,
        /// for example closing the options pop-up.
        /// </summary>
        public void DeleteAssetSuccess(Action onSuccess)
        {
            _libraryController.RefreshContent();
            onSuccess.Invoke();
        }

        #endregion



        #region Classes

        /// <summary>
        /// A serializable dictionary type, so the mode table can be edited in the inspector.
        /// </summary>
        [Serializable]
        public class DynamicModeElementsLookup : SerializableDictionaryBase<EditorState.Mode, DynamicModeElements> { }

        [Serializable]
        public struct DynamicModeElements
        {
            public Sprite sprite;
            public string createText;
            public Color createTextColor;
        }
        #endregion
    }
}
