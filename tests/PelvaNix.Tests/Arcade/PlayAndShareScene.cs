// The PlayAndShare scene (the arcade) built in code as the scene would hold it: the browse
// controller with its header, sidebar, grid, pagination, menus and the play-info panel. Built when
// the scene loads; the app's managers come from GameInit.
using System.Collections.Generic;
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.UI;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static PelvaNix.Tests.Arcade.ArcadeKit;

namespace PelvaNix.Tests.Arcade
{
    /// <summary>
    /// Builds the arcade's object graph and keeps the parts tests tap or read. Build sets most
    /// fields, and PlayInfoPanel sets the info-panel fields while it builds them, before Build
    /// returns.
    /// </summary>
    internal sealed class PlayAndShareScene
    {
        /// <summary>
        /// Given the header, sidebar, grid, pagination, menus and info panel through its fields.
        /// </summary>
        public Controller Controller;
        /// <summary>The library overlay, where the publish button picks the game to publish.</summary>
        public LibraryScene Library;
        /// <summary>The sidebar's filter buttons, in GameCategoryFilters.Type order.</summary>
        public RadioButton[] Filters;
        public TMP_InputField Search;
        /// <summary>
        /// Previous and Next are the pagination arrows; Publish is the sidebar's publish button.
        /// </summary>
        public UIInteractable Previous, Next, Publish;
        /// <summary>
        /// Shown and View read its Views.
        /// </summary>
        public ContentContainer Grid;
        public TextMeshProUGUI Title;
        public GameObject NoResults;

        public PlayInfoController PlayInfo;
        public PlayInfoCartAnimation CartAnimation;
        /// <summary>
        /// InfoTitle belongs to the info panel's own content header, not the grid's; InfoPlays is
        /// the panel's play count.
        /// </summary>
        public TextMeshProUGUI InfoTitle, InfoPlays;
        /// <summary>
        /// Inactive when built; the share test waits for it to turn active after a game is tapped.
        /// </summary>
        public GameObject InfoContainer;
        public UIInteractable PlayButton, CancelButton, ReportButton, UnpublishButton, FavoriteButton, ShareButton;
        public TMP_InputField ReportText;
        public UIInteractable ReportSend, UnpublishConfirm;

        /// <summary>The games the grid shows, in order, once filled.</summary>
        public string[] Shown => Grid.Views.Select(view => view.SharedGameMeta?.title).ToArray();

        /// <summary>
        /// Throws if no view has the title; views without a game are skipped through the null
        /// check.
        /// </summary>
        public ContentView View(string title) => Grid.Views.First(view => view.SharedGameMeta?.title == title);

        public static PlayAndShareScene Build()
        {
            var scene = new PlayAndShareScene();
            // The root stays inactive until every field is set, so Unity runs Awake and OnEnable
            // on its components only once they are wired.
            var root = new GameObject("PlayAndShare", typeof(RectTransform), typeof(Canvas));
            root.SetActive(false);
            var t = root.transform;
            // This update loop is shared with the library overlay built further down.
            var updates = Managers(t);
            // The tag lets Camera.main find this camera.
            Ui<Camera>("Main Camera", t).tag = "MainCamera";
            Ui<SpritePool>("SpritePool", t);

            var search = Ui<TMP_InputField>("Search", t);
            // The search field gets a timer that starts disabled, and the avatar gets a 13×13 byte
            // buffer.
            var header = Ui<Header>("Header", t,
                ("_navButton", Ui<UIButtonNav>("NavButton", t, ("_interactable", Ui<UIInteractable>("NavTap", t)))),
                ("_searchField", SceneKit.Add<UISearchField>(search.gameObject, ("_inputField", search), ("_timer", Timer<FixedUpdateTimer>(search.gameObject)))),
                ("_userAvatar", Ui<UIUserAvatar>("Avatar", t, ("_interactable", Ui<UIInteractable>("AvatarTap", t)), ("_uiImage", Ui<Image>("AvatarImage", t)),
                    ("_defaultSprite", Sprite()), ("_bytes", SceneKit.Bytes(13 * 13)))));

            var radio = Ui("Filters", t).AddComponent<RadioButtonController>();
            var filters = new List<RadioButton>();
            // One button per name of GameCategoryFilters.Type, in declaration order, so an index
            // into Filters matches the enum's order.
            foreach (var type in System.Enum.GetNames(typeof(GameCategoryFilters.Type)))
            {
                filters.Add(SceneKit.Add<CapsuleRadioButton>(Ui(type, radio.transform, typeof(Image)), ("_hasOutline", false)));
            }
            var publish = Ui<UIInteractable>("Publish", t);
            // The publish UIInteractable also carries the UIButtonPublish that the sidebar holds.
            var sidebar = Ui<Sidebar>("Sidebar", t, ("_publishButton", SceneKit.Add<UIButtonPublish>(publish.gameObject, ("_interactable", publish))), ("_buttonController", radio));

            var grid = Ui<GridLayoutGroup>("Grid", t);
            var noResults = Ui("NoResults", t);
            // The pool holds at most 20 objects.
            var container = Ui<ContentContainer>("Content", t, ("_contentViewPrefab", ContentViewPrefab()), ("_scrollRect", Ui<ScrollRect>("Scroll", t)),
                ("_viewContainer", grid), ("_noResultsObject", noResults), ("_despawnContainer", Ui("Despawned", t).transform),
                ("_pool", Ui<UIObjectPool>("Pool", t, ("_maxObjects", 20))));

            var previous = Ui<UIInteractable>("Previous", t);
            var next = Ui<UIInteractable>("Next", t);
            // Each arrow carries an Image as its only graphic.
            var pagination = Ui<Pagination>("Pagination", t, ("_previous", previous), ("_next", next),
                ("_previousGraphics", new Graphic[] { previous.gameObject.AddComponent<Image>() }), ("_nextGraphics", new Graphic[] { next.gameObject.AddComponent<Image>() }));
            var contentHeader = ContentHeader(t, out var title);

            var menuParent = Ui("Menus", t).transform;
            // PlayInfoPanel runs while this field list is built, so the info fields are filled
            // before the scene is returned.
            var controller = Ui<Controller>("Controller", t,
                ("_header", header), ("_sidebar", sidebar), ("_contentContainer", container), ("_pagination", pagination), ("_contentHeader", contentHeader),
                ("_userMenuPrefab", UserMenuPrefab()), ("_userMenuParent", menuParent), ("_navMenuPrefab", NavMenuPrefab()),
                ("_playInfo", scene.PlayInfoPanel(t)),
                ("_buyButtonContainer", Ui("Buy", t)), ("_buyButton", Ui<UIInteractable>("BuyButton", t)), ("_iapManager", Ui<IAPManager>("IAP", t)));

            // Built under this root with the same update loop, so the library and the arcade step
            // together.
            scene.Library = LibraryScene.Build(t, updates);
            scene.Controller = controller;
            scene.Filters = filters.ToArray();
            scene.Search = search;
            scene.Previous = previous;
            scene.Next = next;
            scene.Publish = publish;
            scene.Grid = container;
            scene.Title = title;
            scene.NoResults = noResults;
            // Activated last, once every part is in place.
            root.SetActive(true);
            return scene;
        }

        /// <summary>A timer as the editor adds it: disabled until restarted.</summary>
        static T Timer<T>(GameObject go, float seconds = 0.5f) where T : Behaviour
        {
            // The duration defaults to 0.5 seconds; the timer stays disabled until something
            // restarts it.
            var timer = SceneKit.Add<T>(go, ("_duration", new PelvaNix.Utilities.Variables.FloatReference(seconds)));
            timer.enabled = false;
            return timer;
        }

        /// <summary>
        /// Used twice: for the grid's header (Title) and for the info panel's header (InfoTitle).
        /// </summary>
        static ContentHeader ContentHeader(Transform parent, out TextMeshProUGUI title)
        {
            title = Ui<TextMeshProUGUI>("Title", parent);
            return Ui<ContentHeader>("ContentHeader", parent, ("_primaryTitle", title), ("_animator", Ui<Animator>("Animator", parent)), ("_loadingBar", Ui("LoadingBar", parent)));
        }

        /// <summary>
        /// The Image is also the raycast graphic, with a UIInteractable on the same object; each
        /// content view and the info panel get one.
        /// </summary>
        static Favorite Heart(Transform parent)
        {
            var heart = Ui<Image>("Heart", parent);
            return SceneKit.Add<Favorite>(heart.gameObject, ("_image", heart), ("_interactable", heart.gameObject.AddComponent<UIInteractable>()), ("_raycasterGraphic", heart));
        }

        /// <summary>
        /// The grid's pool spawns views from this prefab, each with cover, texts, heart, animator
        /// and loading parts.
        /// </summary>
        static GameObject ContentViewPrefab()
        {
            var prefab = Engine.CreatePrefab("ContentView");
            prefab.AddComponent<RectTransform>();
            var t = prefab.transform;
            SceneKit.Add<ContentView>(prefab, ("_interactable", prefab.AddComponent<UIInteractable>()), ("_coverRenderer", Ui<Image>("Cover", t)),
                ("_uiTextTitle", Ui<TextMeshProUGUI>("Title", t)), ("_uiTextOwner", Ui<TextMeshProUGUI>("Owner", t)), ("_uiTextPlays", Ui<TextMeshProUGUI>("Plays", t)),
                ("_favorite", Heart(t)), ("_loadingSprite", Sprite()), ("_animator", prefab.AddComponent<Animator>()), ("_loadingBars", new[] { Ui("LoadingBar", t) }),
                ("_loadingOverlay", Ui<LoadingOverlay>("Loading", t, ("_animator", Ui<Animator>("LoadingAnimator", t)))), ("_rect", t));
            return prefab;
        }

        /// <summary>The user menu with the parts it wires when it wakes and is given its listener.</summary>
        static GameObject UserMenuPrefab()
        {
            var prefab = Engine.CreatePrefab("UserMenu");
            prefab.AddComponent<RectTransform>();
            var menu = prefab.AddComponent<EduUserMenu>();
            // These three parts are plain GameObjects set by field name on the menu.
            foreach (var part in new[] { "_overlay", "_noAvatarResults", "_notLoggedInPanel" }) Engine.SetField(menu, part, Ui(part, prefab.transform));
            // Each of these fields gets its own UIInteractable child, named after the field.
            foreach (var button in new[] { "avatarButton", "messagesButton", "badgesButton", "logoutButton", "confirmLogoutButton", "accountInfoButton", "submitAccountInfoButton", "_dismissOverlay", "_loginButton" })
            {
                Engine.SetField(menu, button, Ui<UIInteractable>(button, prefab.transform));
            }
            Engine.SetField(menu, "dismissButton", Ui<UIButton>("Dismiss", prefab.transform));
            Engine.SetField(menu, "_environment", Ui<TextMeshProUGUI>("Environment", prefab.transform));
            // The menu's panel is a UIMoveable child.
            Engine.SetField(menu, "_uiMovable", Ui<UIMoveable>("Panel", prefab.transform));
            return prefab;
        }

        /// <summary>A play-info button sits in a container that the panel shows or hides.</summary>
        static PlayInfoButton InfoButton(string name, Transform parent, out UIInteractable tap)
        {
            // The tap sits inside a GameObject named after it with "Container" appended.
            tap = Ui<UIInteractable>(name, Ui(name + "Container", parent).transform);
            return SceneKit.Add<PlayInfoButton>(tap.gameObject, ("_interactable", tap));
        }

        /// <summary>
        /// An instance method because it fills the public info-panel fields as it builds them.
        /// </summary>
        PlayInfoController PlayInfoPanel(Transform parent)
        {
            var t = Ui("PlayInfo", parent).transform;
            var background = Ui<RawImage>("Background", t);
            // The background fader reaches full opacity when faded in.
            var fader = SceneKit.Add<GraphicFadeTweenComponent>(background.gameObject, ("_targetGraphic", background), ("fadedInAlpha", 1f));
            // The background renderer gets a 169×169 byte buffer.
            var container = Ui<PlayInfoContentContainer>("Container", t, ("_bgInteractable", Ui<UIInteractable>("BackgroundTap", t)), ("_bgFader", fader),
                ("_bgRenderer", background), ("_bgByteBuffer", SceneKit.Bytes(169 * 169)));
            // Hidden until a game is opened.
            container.gameObject.SetActive(false);
            InfoContainer = container.gameObject;

            ReportText = Ui<TMP_InputField>("ReportText", t);
            ReportSend = Ui<UIInteractable>("ReportSend", t);
            var report = Ui<GameReportController>("Report", t, ("_container", Ui("ReportDialog", t)), ("_inputField", ReportText), ("_title", Ui<TextMeshProUGUI>("ReportTitle", t)),
                ("_secondaryTitle", Ui<TextMeshProUGUI>("ReportBody", t)), ("_sendButton", ReportSend), ("_cancelButton", Ui<UIInteractable>("ReportCancel", t)));
            UnpublishConfirm = Ui<UIInteractable>("UnpublishConfirm", t);
            var unpublish = Ui<GameUnpublishController>("Unpublish", t, ("_container", Ui("UnpublishDialog", t)), ("_title", Ui<TextMeshProUGUI>("UnpublishTitle", t)),
                ("_secondaryTitle", Ui<TextMeshProUGUI>("UnpublishBody", t)), ("_cancelButton", Ui<UIInteractable>("UnpublishCancel", t)), ("_confirmUnpublishButton", UnpublishConfirm));

            var infoHeader = ContentHeader(t, out InfoTitle);
            InfoPlays = Ui<TextMeshProUGUI>("Plays", t);
            var playHeader = Ui<PlayInfoHeader>("InfoHeader", t, ("_contentHeader", infoHeader), ("_author", Ui<TextMeshProUGUI>("Author", t)), ("_playCount", InfoPlays),
                ("_gameURL", Ui<TextMeshProUGUI>("URL", t)), ("_gameID", Ui<TextMeshProUGUI>("Code", t)), ("_authorNameCopyButton", Ui<UIInteractable>("CopyAuthor", t)),
                ("_gameIDCopyButton", Ui<UIInteractable>("CopyCode", t)), ("_gameURLCopyButton", Ui<UIInteractable>("CopyURL", t)));
            var console = Ui<PlayConsole>("Console", t, ("_powerButton", Ui<UIInteractable>("Power", t)), ("_resetButton", Ui<UIInteractable>("Reset", t)), ("_backingConsole", Ui("AnimatedConsole", t)));
            // Three sprites as cartridge art options and a 13×13 buffer for the cartridge.
            var cartridge = Ui<Cartridge>("Cartridge", t, ("_cartridgeArtOptions", new[] { Sprite(), Sprite(), Sprite() }), ("_cartridgeRenderer", Ui<SpriteRenderer>("Cart", t)),
                ("_colorRenderer", Ui<SpriteRenderer>("Fill", t)), ("_characterRenderer", Ui<SpriteRenderer>("Hero", t)), ("_buffer", SceneKit.Bytes(13 * 13)));
            CartAnimation = Ui<PlayInfoCartAnimation>("CartAnimation", t, ("_animator", Ui<Animator>("CartAnimator", t)), ("_cartridgeVisualizer", cartridge));

            // The screenshots component gets this prefab, which carries the TV filter, a preset,
            // an animator and a sprite renderer.
            var crt = Engine.CreatePrefab("CRT");
            SceneKit.Add<ScreenshotCrtRenderer>(crt, ("_filterController", crt.AddComponent<OLDTVFilter3>()), ("_tvFilterPreset", ScriptableObject.CreateInstance<OLDTVPreset>()),
                ("_animator", crt.AddComponent<Animator>()), ("_screenshotSpriteRenderer", crt.AddComponent<SpriteRenderer>()));
            var screenshot = Ui<UIInteractable>("Screenshot", t);
            // The screenshot timer is an UpdateTimer of 4 seconds, disabled when built.
            var screenshots = Ui<PlayInfoScreenshots>("Screenshots", t, ("_crtPrefab", crt), ("_screenshotBuffer", SceneKit.Bytes(169 * 169)),
                ("_screenshot", SceneKit.Add<Screenshot>(screenshot.gameObject, ("_interactable", screenshot))), ("_timer", Timer<UpdateTimer>(Ui("Timer", t), 4f)));

            // Each InfoButton call fills its matching public tap as the list is built; the
            // cartridge tap is discarded.
            var fields = new List<(string, object)>
            {
                ("_container", container), ("_gameReport", report), ("_gameUnpublishController", unpublish), ("_componentContainer", Ui("Components", t)),
                ("_header", playHeader), ("_console", console), ("_cartridgeAnimation", CartAnimation), ("_screenshots", screenshots),
                ("_playButton", InfoButton("Play", t, out PlayButton)), ("_cancelButton", InfoButton("Cancel", t, out CancelButton)),
                ("_reportButton", InfoButton("Report", t, out ReportButton)), ("_unpublishGameButton", InfoButton("Unpublish", t, out UnpublishButton)),
                ("_favoriteButton", InfoButton("Favorite", t, out FavoriteButton)), ("_shareButton", InfoButton("Share", t, out ShareButton)),
                ("_cartridgeInvisibleButton", InfoButton("CartridgeTap", t, out _)), ("_favorite", Heart(t)),
                ("_engineIcon", Ui<Image>("EngineIcon", t)), ("_engineText", Ui<TextMeshProUGUI>("EngineText", t)), ("_platformerIcon", Sprite()), ("_topDownIcon", Sprite()),
                ("_hasEndFlag", Ui<Toggle>("EndFlag", t))
            };
            // The controller gets every name and value pair of the list at once.
            PlayInfo = Ui<PlayInfoController>("PlayInfoController", t, fields.ToArray());
            return PlayInfo;
        }
    }
}
