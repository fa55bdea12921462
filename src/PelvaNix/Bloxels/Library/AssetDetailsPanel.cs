/*
 * Shows the details of one library item chosen from a grid view and lets the user open it or remix
 * it. Open stores the view, sets the header colour, title and owner label, shows only the button
 * that fits the current user, activates the panel and clones the view's display into its own
 * container. The open button downloads the asset and hands its metadata to the callback given to
 * Initialize. The remix button downloads the asset, copies it to the active user, then hands the
 * copy's metadata to that same callback. Both paths show a loading panel and hold an input block
 * while the server calls run, then hide the library overlay and close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Library
{
    public sealed class AssetDetailsPanel : MonoBehaviour, IHandleServerError
    {
        [Header("Display")]
        [SerializeField] RectTransform _displayContainer;

        [Header("Theme")]
        [SerializeField] Image        _headerBacking;

        [Header("Buttons")]
        [SerializeField] Button _buttonDismiss;

        [Header("Labels")]
        [SerializeField] TMP_Text _displayTitle;
        const string SHARE_BUTTON_TEXT = "Share";
        const string SHARED_DISPLAY_TEXT = "Shared!";
        [SerializeField] TMP_Text _displayOwner;
        const string _OWNER_PREFIX = "By ";

        [SerializeField] Button _openButton;
        [SerializeField] Button _remixButton;

        /// <summary>
        /// Set by Open and cleared by CleanUpDisplay. The button handlers read its ServerId and
        /// Type only when clicked, so they depend on Open having run first.
        /// </summary>
        ILibraryView _selectedView;

        System.Action<IAssetMetaData> OnAssetDetailsOpenPressed;
        public NotificationCenter Notifications {
			get {
                return SingletonComponent<NotificationCenter>.Instance;
            }
		}

        /// <summary>
        /// Listeners are added here and removed in OnDisable. Open activates the panel and Close
        /// deactivates it, so each show/hide cycle leaves one handler per button instead of
        /// stacking them.
        /// </summary>
        void OnEnable()
        {
            _buttonDismiss.onClick.AddListener(Close);
            _openButton.onClick.AddListener(() =>
            {
                Notifications.ShowLoadingPanel();
				InputBlockingManager.Instance.RegisterBlock(this);
                AssetManager.Download(_selectedView.ServerId, _selectedView.Type, (IAssetMetaData meta) =>
                {
                    Notifications.RemoveLoadingPanel();
					InputBlockingManager.Instance.UnregisterBlock(this);
                    OnAssetDetailsOpenPressed?.Invoke(meta);

                    LibraryOverlay.Hide();
                    Close();
                });
            });

            // Unlike the open path, this path leaves the loading panel up. CopyToUserAndClose
            // removes it only after the copy call returns.
            _remixButton.onClick.AddListener(() =>
            {
                Notifications.ShowLoadingPanel();
				InputBlockingManager.Instance.RegisterBlock(this);

				AssetManager.Download(_selectedView.ServerId, _selectedView.Type, (IAssetMetaData meta) =>
                {
					InputBlockingManager.Instance.UnregisterBlock(this);

					CopyToUserAndClose(meta);
				});
			});
		}

		void OnDisable() 
        {
            _buttonDismiss.onClick.RemoveListener(Close);
            _remixButton.onClick.RemoveAllListeners();
            _openButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// The stored callback receives downloaded metadata from the open button, or the copied
        /// asset's metadata from the remix button.
        /// </summary>
        public void Initialize(System.Action<IAssetMetaData> onAssetDetailsOpenPressed)
        {
            OnAssetDetailsOpenPressed = onAssetDetailsOpenPressed;

		}

		void CopyToUserAndClose(IAssetMetaData meta)
        {
            // The block is registered again because the remix download callback released its own
            // block before calling in here.
            InputBlockingManager.Instance.RegisterBlock(this);
            SingletonComponent<AssetManager>.Instance.CopyToUser(meta, UserSessionPrefs.ActiveUser._id, (IAssetMetaData copiedAssetMeta) =>
            {
                InputBlockingManager.Instance.UnregisterBlock(this);
                Notifications.RemoveLoadingPanel();

                OnAssetDetailsOpenPressed?.Invoke(copiedAssetMeta);

                LibraryOverlay.Hide();
                Close();
            });
           
        }

        public void Open(ILibraryView selectedView)
        {
            _selectedView = selectedView;

            _headerBacking.color = selectedView.AssetTypeColor;
            _displayTitle.SetText(selectedView.Title);
            _displayOwner.SetText(_OWNER_PREFIX + selectedView.Owner);

            InitializeButtonsForCurrentContext(selectedView.Owner);

            // The panel is activated before cloning so that the layout rebuild in CloneDisplay
            // measures the container as it is shown.
            gameObject.SetActive(true);

            CloneDisplay(selectedView.DisplayContainer);
		}

        void CloneDisplay(GameObject displayToClone)
        {
            // Anchors are stretched to 0..1 and the size is then set from the rebuilt container
            // rect. This makes the copy fill the display area whatever size it had in the grid.
            RectTransform rectToClone = GameObject.Instantiate(displayToClone, _displayContainer).GetComponent<RectTransform>();
            rectToClone.anchorMax = new Vector2(1, 1);
            rectToClone.anchorMin = new Vector2(0, 0);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_displayContainer);
            Vector2 targetSize = _displayContainer.rect.size;
            rectToClone.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetSize.x);
            rectToClone.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetSize.y);
            rectToClone.anchoredPosition = Vector2.zero;
        }

        public void Close()
        {
            gameObject.SetActive(false);
            CleanUpDisplay();
        }

        void CleanUpDisplay()
		{
            _selectedView = null;
            if (_displayContainer.childCount > 0)
            {
                foreach (Transform child in _displayContainer)
                {
                    // Unity defers Destroy to the end of the frame, so destroying children while
                    // enumerating the transform does not skip any.
                    Destroy(child.gameObject);
                }
            }
        }

        void InitializeButtonsForCurrentContext(string owner) 
        {
            var currentUsername = UserSessionPrefs.ActiveUser?.username;
            // With no active user the username is null, Equals returns false, and only remix is
            // shown. Example: if owner "userA" is the active user, only open is shown; any other
            // user sees only remix.
            bool isCurrentUserOwner = owner.Equals(currentUsername);

            _openButton.gameObject.SetActive(isCurrentUserOwner);
            _remixButton.gameObject.SetActive(!isCurrentUserOwner); 


		}

        public void HandleServerError(ServerError error)
        {
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message)
        {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }
	}
}
