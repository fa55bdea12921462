/*
 * Controls the library's filter bar. It holds a search field and an asset-pack dropdown with tools
 * that appear only in the AssetPacks category. The field's width is tweened between a fixed
 * collapsed width and the free width of the bar. The chosen category decides which mode is shown.
 * Search text and dropdown choices go to the LibraryController passed to Initialize, which must
 * run before any handler, since every handler reads _library. The two width tweens are built in
 * Awake, and their start and complete callbacks hide or show the asset-pack tools and clear or
 * focus the search.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Tweening;
using TMPro;

namespace PelvaNix.Bloxels.Library
{
    public class UILibraryFilter : MonoBehaviour
    {
        [SerializeField] private HorizontalLayoutGroup _filterLayoutGroup = default;
        [SerializeField] private RectTransform _assetPackFilterContainer = default;
        [SerializeField] private Button _searchButton = default;
        [SerializeField] private Button _assetPackButton = default;
        [SerializeField] private UIAssetPackDropdown _assetPackDropdown = default;
        [SerializeField] private TMP_InputField _searchInputField = default;
        [SerializeField] private LayoutElement _searchLayoutElement = default;
        [SerializeField] private float _searchCollapsedWidth = default;
        [SerializeField] private float _searchWidthTransitionDuration = default;

        [SerializeField] private GameObject[] _assetPackTools = default;
        [SerializeField] private Sprite[] _engineTypeIcons = default;

        /// <summary>
        /// Reused buffer for dropdown options, cleared and refilled on each
        /// PopulateAssetPackDropdown.
        /// </summary>
        private List<TMP_Dropdown.OptionData> _optionDataList = new List<TMP_Dropdown.OptionData>(4);
        private PreferredWidthTween _searchExpandTween;
        private PreferredWidthTween _searchCollapseTween;
        private LibraryController _library;
        private List<UIEngineTypeIcon> _engineIcons = new List<UIEngineTypeIcon>();

        /// <summary>
        /// Static handle to the most recently initialized filter, set in Initialize.
        /// </summary>
        public static UILibraryFilter Current;

        public void Initialize(LibraryController controller)
        {
            Current = this;
            _library = controller;
        }

        private void Awake()
        {
            // Both tweens drive the search LayoutElement's preferred width. The start and end
            // values given here are replaced by ChangeValues before each replay.
            _searchExpandTween = new PreferredWidthTween(_searchLayoutElement, _searchCollapsedWidth, 1f, true);
            _searchCollapseTween = new PreferredWidthTween(_searchLayoutElement, 1f, _searchCollapsedWidth, true);
        }

        private void OnEnable()
        {
            _searchButton.onClick.AddListener(ExpandSearch);
            _assetPackButton.onClick.AddListener(HandleAssetPacksClicked);
            _searchInputField.onValueChanged.AddListener(HandleSearchTextChanged);
            _assetPackDropdown.onValueChanged.AddListener(HandleAssetPackSelected);

            _searchExpandTween.OnStart += HandleSearchExpandTweenStart;
            _searchExpandTween.OnComplete += HandleSearchExpandTweenComplete;
            _searchCollapseTween.OnStart += HandleSearchCollapseTweenStart;
            _searchCollapseTween.OnComplete += HandleSearchCollapseTweenComplete;
        }

        private void OnDisable()
        {
            _searchButton.onClick.RemoveListener(ExpandSearch);
            _assetPackButton.onClick.RemoveListener(HandleAssetPacksClicked);
            _searchInputField.onValueChanged.RemoveListener(HandleSearchTextChanged);
            _assetPackDropdown.onValueChanged.RemoveListener(HandleAssetPackSelected);

            _searchExpandTween.OnStart -= HandleSearchExpandTweenStart;
            _searchExpandTween.OnComplete -= HandleSearchExpandTweenComplete;
            _searchCollapseTween.OnStart -= HandleSearchCollapseTweenStart;
            _searchCollapseTween.OnComplete -= HandleSearchCollapseTweenComplete;
        }

        public void InitializeUIForCategory(LibraryController.Category category)
        {
            // The asset-pack container is visible only in the AssetPacks category. Setting the
            // search text to empty fires onValueChanged, so the library's search term is cleared
            // as well.
            _assetPackFilterContainer.gameObject.SetActive(category == LibraryController.Category.AssetPacks);
            _searchInputField.text = string.Empty;

            // Asset packs start with the search collapsed to leave room for the dropdown; every
            // other category gets a full-width search.
            if (category == LibraryController.Category.AssetPacks)
            {
                PopulateAssetPackDropdown();
                CollapseSearch();
            }
            else
            {
                ExpandSearch();
            }
        }

        public void PopulateAssetPackDropdown()
        {
            _assetPackDropdown.ClearOptions();
            _optionDataList.Clear();
            // With no pack ids the dropdown is left empty.
            if (_library.AvailableAssetPackIds == null)
            {
                return;
            }

            string[] ids = _library.AvailableAssetPackIds;
            var sprites = AssetPackDisplayController.Instance.Sprites;
            var names = AssetPackDisplayController.Instance.Names;
            var engineTypes = AssetPackDisplayController.Instance.EngineTypes;

            for (int i = 0; i < ids.Length; i++)
            {
                // Options are added in the same order as AvailableAssetPackIds, and
                // HandleAssetPackSelected relies on that order to turn a dropdown index back into
                // an id. Name, sprite and engine type are each looked up by pack id.
                var option = new UIAssetPackDropdownOption(names[ids[i]], sprites[ids[i]], engineTypes[ids[i]]);
                _optionDataList.Add(option);
            }

            _assetPackDropdown.AddOptions(_optionDataList);

            // Reselects the previously chosen pack by finding its position in the id list.
            if (!string.IsNullOrEmpty(_library.LastSelectedPackId) && _library.AvailableAssetPackIds != null && _library.AvailableAssetPackIds.Length > 0)
            {
                int selectedIndex = System.Array.IndexOf(_library.AvailableAssetPackIds, _library.LastSelectedPackId);
                _assetPackDropdown.value = selectedIndex;
            }
        }

        private void HandleAssetPacksClicked()
        {
            // While the search is wider than its collapsed width, a click only collapses it. The
            // dropdown opens on a click made once the search is already collapsed.
            if (!Mathf.Approximately(_searchCollapsedWidth, _searchLayoutElement.preferredWidth))
            {
                CollapseSearch();
                return;
            }

            _assetPackDropdown.Show();
        }

        private void HandleSearchExpandTweenStart()
        {
            // The asset-pack tools are hidden as soon as an expansion starts, and shown again only
            // when a collapse finishes.
            SetAssetPackElementsActive(false);
        }

        private void HandleSearchExpandTweenComplete()
        {
            // Focus is given only in AssetPacks. In that category, only the search button expands
            // the field.
            if (_library.CurrentCategory == LibraryController.Category.AssetPacks)
            {
                FocusSearchInputField();
            }
        }

        private void HandleSearchCollapseTweenStart()
        {
            // Clearing the text fires onValueChanged, which resets the library's search term as
            // the field shrinks.
            ClearSearchFilter();
        }

        private void HandleSearchCollapseTweenComplete()
        {
            SetAssetPackElementsActive(true);
        }

        private void FocusSearchInputField()
        {
            _searchInputField.ActivateInputField();
            _searchInputField.Select();
            _searchInputField.MoveTextEnd(false);
        }

        private void ClearSearchFilter()
        {
            _searchInputField.text = string.Empty;
        }

        private float GetExpandedSearchWidth()
        {
            // Free width is the bar's width minus its horizontal padding. When the asset-pack
            // container is showing, one spacing and the collapsed width are also subtracted.
            // Example: a bar 800 wide with padding of 20 on each side, spacing 10 and collapsed
            // width 60 gives 800 - 40 - 70 = 690.
            var rect = _filterLayoutGroup.transform as RectTransform;
            float parentWidth = rect.rect.size.x;
            parentWidth -= _filterLayoutGroup.padding.horizontal;

            if (_assetPackFilterContainer.gameObject.activeSelf)
            {
                parentWidth -= _filterLayoutGroup.spacing + _searchCollapsedWidth;
            }

            return parentWidth;
        }

        private void ExpandSearch()
        {
            float expandedWidth = GetExpandedSearchWidth();
            // Already at the target width, so there is nothing to tween and neither tween callback
            // fires.
            if (Mathf.Approximately(expandedWidth, _searchLayoutElement.preferredWidth))
            {
                return;
            }

            // The tween starts from the current width, so an interrupted collapse expands again
            // from wherever it stopped.
            _searchExpandTween.ChangeValues(_searchLayoutElement.preferredWidth, expandedWidth);
            _searchExpandTween.Replay(_searchWidthTransitionDuration);
        }

        private void CollapseSearch()
        {
            // Skipped when already collapsed. In that case the search is not cleared and the tools
            // are not re-shown by this path.
            if (Mathf.Approximately(_searchCollapsedWidth, _searchLayoutElement.preferredWidth))
            {
                return;
            }

            _searchCollapseTween.ChangeValues(_searchLayoutElement.preferredWidth, _searchCollapsedWidth);
            _searchCollapseTween.Replay(_searchWidthTransitionDuration);
        }

        private void SetAssetPackElementsActive(bool active)
        {
            for (int i = 0; i < _assetPackTools.Length; i++)
            {
                _assetPackTools[i].SetActive(active);
            }
        }

        private void HandleSearchTextChanged(string text)
        {
            _library.SetSearchTerm(text);
        }

        private void HandleAssetPackSelected(int index)
        {
            // Maps the dropdown index back to a pack id by its position in AvailableAssetPackIds.
            _library.SetAssetPack(_library.AvailableAssetPackIds[index]);
        }
    }
}
