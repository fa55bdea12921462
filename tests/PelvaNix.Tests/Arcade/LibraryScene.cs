// The library overlay as a scene holds it, built in code: the sliding container with the library
// (category header, filter with search and asset-pack dropdown, the grid of one section per asset
// type with its placeholder and view pools, the details panel). Home, the arcade and the share
// flow open it through LibraryOverlay.
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.Library;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static PelvaNix.Tests.Arcade.ArcadeKit;
using LibraryContentContainerSection = PelvaNix.Bloxels.Library.ContentContainer;

namespace PelvaNix.Tests.Arcade
{
    internal sealed class LibraryScene
    {
        public LibraryController Library;
        /// <summary>My Stuff, Class and Asset Packs, in the header's order.</summary>
        public RadioButton[] Categories;
        public TMP_InputField Search;
        public TMP_Dropdown Packs;
        public Button Open, Remix;
        public TMP_Text DetailsTitle;
        LibraryContentContainerSection[] _sections;
        GameObject _main;

        public bool Shown => _main.activeSelf;

        /// <summary>The titles of the cells of one asset type that show their asset.</summary>
        public string[] Titles(AssetType type) => _sections.First(section => section.type == type).placeHolders
            .Select(cell => cell.AttachedView?.Title).Where(title => !string.IsNullOrEmpty(title)).ToArray();

        /// <summary>The cell of the asset with this title.</summary>
        public Component Cell(string title) => _sections.SelectMany(section => section.placeHolders)
            .Select(cell => cell.AttachedView).First(view => view?.Title == title).Rect;

        /// <summary>
        /// Built into a scene's canvas (parent), joining that scene's update loop (updates), or on
        /// its own with a loop of its own.
        /// </summary>
        public static LibraryScene Build(Transform parent = null, HashSetIUpdate updates = null)
        {
            var scene = new LibraryScene();
            var root = new GameObject("LibraryOverlay", typeof(RectTransform), typeof(Canvas));
            root.SetActive(false);
            root.transform.SetParent(parent, false);
            var t = root.transform;
            updates ??= Managers(t);

            var main = scene._main = Ui("Main", t);
            main.SetActive(false);
            var container = Ui("Container", main.transform);
            var libraryObject = Ui("Library", container.transform);
            var l = libraryObject.transform;

            var header = Ui("Categories", l).AddComponent<RadioButtonController>();
            foreach (var category in new[] { "MyStuff", "Class", "AssetPacks" })
            {
                SceneKit.Add<CapsuleRadioButton>(Ui(category, header.transform, typeof(Image)), ("_hasOutline", false));
            }
            scene.Categories = header.GetComponentsInChildren<RadioButton>(true);
            scene.Search = Ui<TMP_InputField>("Search", l);
            scene.Packs = Ui<UIAssetPackDropdown>("Packs", l);
            var filter = Ui<UILibraryFilter>("Filter", l, ("_filterLayoutGroup", Ui<HorizontalLayoutGroup>("FilterLayout", l)),
                ("_assetPackFilterContainer", Ui("PackFilter", l).transform), ("_searchButton", Ui<Button>("SearchButton", l)),
                ("_assetPackButton", Ui<Button>("PackButton", l)), ("_assetPackDropdown", scene.Packs), ("_searchInputField", scene.Search),
                ("_searchLayoutElement", Ui<LayoutElement>("SearchLayout", l)), ("_searchCollapsedWidth", 40f), ("_searchWidthTransitionDuration", 0.1f));

            scene.Open = Ui<Button>("Open", l);
            scene.Remix = Ui<Button>("Remix", l);
            scene.DetailsTitle = Ui<TextMeshProUGUI>("DetailsTitle", l);
            var details = Ui<AssetDetailsPanel>("Details", l, ("_displayContainer", Ui("Display", l).transform), ("_headerBacking", Ui<Image>("DetailsHeader", l)),
                ("_buttonDismiss", Ui<Button>("DetailsDismiss", l)), ("_displayTitle", scene.DetailsTitle), ("_displayOwner", Ui<TextMeshProUGUI>("DetailsOwner", l)),
                ("_openButton", scene.Open), ("_remixButton", scene.Remix));
            details.gameObject.SetActive(false);

            var content = ContentGrid(l, updates, out scene._sections);
            var timer = libraryObject.AddComponent<FixedUpdateTimer>();
            Engine.SetField(timer, "_duration", new FloatReference(0.5f));
            timer.enabled = false;
            scene.Library = SceneKit.Add<LibraryController>(libraryObject, ("_header", Ui<UILibraryCategoryHeader>("Header", l, ("_buttonController", header))),
                ("_filter", filter), ("_contentContainer", content), ("_assetDetailsPanel", details), ("_searchTimer", timer), ("_loadingCover", Ui("LoadingCover", l)));

            SceneKit.Add<LibraryOverlay>(root, ("_mainContainer", main.transform), ("_container", container.transform), ("_library", scene.Library),
                ("_dismissOverlay", Ui<Button>("Dismiss", t)), ("_defaultScreenTarget", Ui("Target", t).transform), ("_hotBarScreenTarget", Ui("HotBarTarget", t).transform),
                ("_greyscaleOverlay", Ui<Image>("Greyscale", t)), ("_mosaicOverlay", Ui<Image>("Mosaic", t)), ("_hotBarContainer", Ui("HotBar", t).transform),
                ("_showTransitionDuration", 0.2f), ("_hideTransitionDuration", 0.2f));
            root.SetActive(true);
            return scene;
        }

        /// <summary>
        /// The scrolling grid: a 600-high viewport, one section per asset type in the pools' order
        /// (games, characters, art, backgrounds), and the pools. Nothing lays cells out here, so
        /// every cell stands at the top of the viewport and shows.
        /// </summary>
        static LibraryContentContainer ContentGrid(Transform parent, HashSetIUpdate updates, out LibraryContentContainerSection[] sections)
        {
            var go = Ui("Content", parent);
            var scroll = go.AddComponent<ScrollRect>();
            scroll.viewport = Ui("Viewport", go.transform).GetComponent<RectTransform>();
            scroll.viewport.sizeDelta = new Vector2(800, 600);
            scroll.content = Ui("Scrolled", scroll.viewport).GetComponent<RectTransform>();
            scroll.content.sizeDelta = new Vector2(800, 600);
            var types = new[] { AssetType.Game, AssetType.Character, AssetType.Decoration, AssetType.Background };
            sections = types.Select(type => new LibraryContentContainerSection
            {
                type = type, containerElement = Ui<LayoutElement>(type + "Section", scroll.content), gridLayout = Ui<GridLayoutGroup>(type + "Grid", scroll.content)
            }).ToArray();
            foreach (var section in sections) section.gridLayout.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 600);

            var pools = Ui("Pools", go.transform);
            var cell = Engine.CreatePrefab("Placeholder");
            cell.AddComponent<RectTransform>().sizeDelta = new Vector2(100, 116);
            SceneKit.Add<LibraryContentViewPlaceholder>(cell, ("rectTransform", cell.transform));
            Pool<LibraryContentViewPlaceholderPool>(pools, cell);
            Pool<GameContentViewPool>(pools, View<GameContentView>());
            Pool<CharacterContentViewPool>(pools, View<CharacterContentView>());
            Pool<ArtContentViewPool>(pools, View<ArtContentView>());
            Pool<BackgroundContentViewPool>(pools, View<BackgroundContentView>());

            return SceneKit.Add<LibraryContentContainer>(go, ("_assetContainers", sections), ("_scrollRect", scroll), ("_poolContainer", pools),
                ("_columnCount", 4), ("_requestInterval", 0.2f), ("_updateGroup", updates));
        }

        static void Pool<T>(GameObject pools, GameObject prefab) where T : Component
        {
            var pool = SceneKit.Add<T>(pools, ("_prefab", prefab), ("_initialSize", 4), ("_expansionSize", 4));
            // The pool's serialized transform, which its OnValidate fills in the editor.
            Engine.SetField(pool, "transform", pools.transform);
        }

        /// <summary>
        /// A pooled view: a button with its backing, loading indicator, title and display (a
        /// game's is a cartridge).
        /// </summary>
        static GameObject View<T>() where T : Component
        {
            var prefab = Engine.CreatePrefab(typeof(T).Name);
            prefab.AddComponent<RectTransform>();
            var t = prefab.transform;
            bool game = typeof(T) == typeof(GameContentView);
            var art = ScriptableObject.CreateInstance<SpriteArray>();
            art.Value = new[] { Sprite(), Sprite(), Sprite() };
            object display = game
                ? Ui<UIGameCart>("Cart", t, ("_cartridgeArtOptions", art), ("_cartridgeDisplay", Ui<Image>("CartArt", t)), ("_labelDisplay", Ui<Image>("Label", t)), ("_heroPoseDisplay", Ui<Image>("Hero", t)))
                : Ui<Image>("Display", t);
            SceneKit.Add<T>(prefab, (game ? "_display" : "_displayImage", display), ("_displayTitle", Ui<TextMeshProUGUI>("Title", t)), ("rectTransform", t),
                ("_button", prefab.AddComponent<Button>()), ("backingImage", prefab.AddComponent<Image>()), ("_loadingIndicator", Ui("Loading", t)));
            return prefab;
        }
    }
}
