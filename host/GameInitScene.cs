// The engine's part for the app's first scene, GameInit: the objects, prefabs and Resources assets
// that Unity would load from the built project, made here as the code names them. The start
// (Program) and the tests open the app through this class.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.PlayAndShare;
using PelvaNix.Bloxels.Rendering;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Host
{
    /// <summary>
    /// Builds the app's first scene, GameInit, and everything it reads at start. Open points the
    /// music bucket and error report addresses at LocalServer, loads the scene and steps one frame,
    /// then registers the Resources assets under the paths the code loads them from, and last
    /// builds the GameInit object. Each prefab builder makes GameObjects with components, uses
    /// Child for named sub-objects, and hands component references to named fields through
    /// Engine.SetField. UseDataFolder is meant to run before Open, as Program does, so saved files
    /// land under the chosen root. Each Open makes fresh instances of every asset and prefab.
    /// </summary>
    public static class GameInitScene
    {
        /// <summary>
        /// The server stand-in also answers the music bucket's paths, so the bucket's address is
        /// pointed at it: nothing leaves this machine.
        /// </summary>
        public const string LocalServer = "http://localhost:8080";

        /// <summary>
        /// The outside service that FrontInterface posts error reports to; the server stand-in
        /// keeps them.
        /// </summary>
        public const string ErrorReportService = "https://api2.frontapp.com";

        /// <summary>
        /// Keeps the app's files (PlayerPrefs, saved assets, caches) under one folder.
        /// </summary>
        public static void UseDataFolder(string root)
        {
            // The persistent data and the cache both go under the one root, as the sub-folders
            // "persistent" and "cache".
            Application.persistentDataPath = Path.Combine(root, "persistent");
            Application.temporaryCachePath = Path.Combine(root, "cache");
            // Only the persistent folder is created here. CreateDirectory does nothing when the
            // folder already exists, so a second run reuses the saved files.
            Directory.CreateDirectory(Application.persistentDataPath);
        }

        /// <summary>
        /// Loads GameInit as the first scene and builds its objects once it is active; GameInit
        /// starts on the next frame.
        /// </summary>
        public static GameInit Open(WebServiceInfo webServiceInfo)
        {
            // Both redirects are set before the scene loads or anything is built, so requests made
            // during the start go to LocalServer.
            UnityWebRequest.urlRedirects[S3DataService.BUCKET_ROOT] = LocalServer;
            UnityWebRequest.urlRedirects[ErrorReportService] = LocalServer;
            // The scene is loaded by its enum name. Engine.Step(1) then runs one frame so the
            // scene is active before its objects are made.
            SceneManager.LoadScene(SceneName.GameInit.ToString());
            Engine.Step(1);
            // Registering comes before Build because GameInit starts on the next frame and may
            // load these assets then.
            RegisterResources();
            return Build(webServiceInfo);
        }

        static void RegisterResources()
        {
            // Each asset is a new, empty ScriptableObject, registered under the same path string
            // the code later loads it from.
            Resources.Register("ScriptableObjects/EditorState", ScriptableObject.CreateInstance<EditorState>());
            Resources.Register("ScriptableObjects/LibraryState", ScriptableObject.CreateInstance<LibraryState>());
            Resources.Register("ScriptableObjects/AssetPackDisplayController", ScriptableObject.CreateInstance<AssetPackDisplayController>());
            var gameState = ScriptableObject.CreateInstance<GameState>();
            // The TransformVariable is given to GameState before registering, so the registered
            // asset already holds it.
            Engine.SetField(gameState, "_playerTransform", ScriptableObject.CreateInstance<TransformVariable>());
            Resources.Register("ScriptableObjects/GameState", gameState);

            // The popup root as UIPopupMenu reads it: a black overlay that fades in.
            var popupMessage = Engine.CreatePrefab("UIPopupMessage");
            // The RectTransform is added first, so the popup root is a UI object before the
            // RawImage overlay and UIPopupMenu are added.
            popupMessage.AddComponent<RectTransform>();
            popupMessage.AddComponent<RawImage>();
            popupMessage.AddComponent<UIPopupMenu>();
            Resources.Register("Prefabs/UIPopupMessage", popupMessage);

            // The palettes are art that is not in the tree: blank textures of one size stand in.
            var tintShifter = ScriptableObject.CreateInstance<BlockColorTintShifter>();
            // Each of the six texture fields gets its own 16 by 1 RGBA32 texture without mipmaps.
            // No texture is shared between fields.
            foreach (var field in new[] { "_normalPaletteTexture", "_blockModePaletteTexture", "_configModePaletteTexture", "_midgroundModePaletteTexture", "_triggerModePaletteTexture", "_materialMainTexture" })
            {
                Engine.SetField(tintShifter, field, new Texture2D(16, 1, TextureFormat.RGBA32, false));
            }
            Engine.SetField(tintShifter, "_editorTileMaterial", new Material((Shader)null));
            Resources.Register("ScriptableObjects/BlockColorTintShifter", tintShifter);

            // Frames (13x13) and backgrounds (169x169, asset pack covers too) are one byte a block,
            // as Frame.GetRawTextureData fills them: a buffer and a pool of sprites of each size.
            var spriteProvider = ScriptableObject.CreateInstance<SpriteProvider>();
            // The frame buffer holds 13 × 13 = 169 bytes, one per block.
            Engine.SetField(spriteProvider, "_frameRawDataBuffer", RawDataBuffer(13));
            // Frames get a pool with span 16, against span 1 for backgrounds.
            Engine.SetField(spriteProvider, "_frameSpritePool", SpritePool(13, 16));
            // The background buffer holds 169 × 169 = 28,561 bytes.
            Engine.SetField(spriteProvider, "_backgroundRawDataBuffer", RawDataBuffer(169));
            Engine.SetField(spriteProvider, "_backgroundSpritePool", SpritePool(169, 1));
            Resources.Register("ScriptableObjects/SpriteProvider", spriteProvider);
        }

        /// <summary>
        /// The buffer's length is size squared, one byte for each block of a square board.
        /// </summary>
        static ByteArray RawDataBuffer(int size)
        {
            var buffer = ScriptableObject.CreateInstance<ByteArray>();
            buffer.Value = new byte[size * size];
            return buffer;
        }

        /// <summary>Square Alpha8 sprites of one unit, span by span to an atlas.</summary>
        static SpriteCache SpritePool(int size, int span)
        {
            // The pool is described only through its fields, and these four are set on a fresh
            // instance.
            var pool = ScriptableObject.CreateInstance<SpriteCache>();
            Engine.SetField(pool, "_spriteSize", new IntPoint2D(size, size));
            // Alpha8 keeps one byte per pixel, which matches the one byte per block that
            // RawDataBuffer sizes.
            Engine.SetField(pool, "_textureFormat", TextureFormat.Alpha8);
            Engine.SetField(pool, "_span", span);
            // Pixels per unit equals the sprite size, so each sprite is one unit across: 13 pixels
            // at 13 per unit, or 169 at 169.
            Engine.SetField(pool, "_pixelsPerUnit", size);
            return pool;
        }

        static GameInit Build(WebServiceInfo webServiceInfo)
        {
            var gameInitObject = new GameObject("GameInit");
            gameInitObject.SetActive(false);
            var gameInit = gameInitObject.AddComponent<GameInit>();
            // Both prefabs are built afresh on each call and passed in as prefabs for GameInit to
            // use.
            Engine.SetField(gameInit, "_appDependencyPrefab", AppDependencyPrefab());
            Engine.SetField(gameInit, "_webServicesPrefab", WebServicesPrefab(webServiceInfo));
            gameInitObject.SetActive(true);
            return gameInit;
        }

        static GameObject AppDependencyPrefab()
        {
            // The managers all sit on the one AppDependencies object. AppStateManager keeps that
            // object alive across scene loads.
            var prefab = Engine.CreatePrefab("AppDependencies");
            prefab.AddComponent<AppStateManager>();
            prefab.AddComponent<BloxelsSceneManager>();
            prefab.AddComponent<DeviceManager>();
            prefab.AddComponent<AssetManager>();
            prefab.AddComponent<SpriteCacheUpdater>();
            // The ExceptionHandler receives its error popup prefab in the same step that adds it.
            Engine.SetField(prefab.AddComponent<ExceptionHandler>(), "_popupPrefab", PopupExceptionPrefab());

            // Each of the seven players is an AudioSource on its own named child, so sounds on
            // different players can play at once.
            var sound = prefab.AddComponent<SoundManager>();
            sound.sfxPlayer = Child(prefab.transform, "SFX").AddComponent<AudioSource>();
            sound.sfxPlayerBackup1 = Child(prefab.transform, "SFX Backup 1").AddComponent<AudioSource>();
            sound.sfxPlayerBackup2 = Child(prefab.transform, "SFX Backup 2").AddComponent<AudioSource>();
            // The projectile player is set by field name through Engine.SetField, while the other
            // players are assigned directly.
            Engine.SetField(sound, "sfxPlayerProjectiles", Child(prefab.transform, "SFX Projectiles").AddComponent<AudioSource>());
            sound.progressBarPlayer = Child(prefab.transform, "Progress Bar").AddComponent<AudioSource>();
            sound.musicPlayer = Child(prefab.transform, "Music").AddComponent<AudioSource>();
            sound.loopingSFXPlayer = Child(prefab.transform, "Looping SFX").AddComponent<AudioSource>();
            return prefab;
        }

        static GameObject WebServicesPrefab(WebServiceInfo webServiceInfo)
        {
            var prefab = Engine.CreatePrefab("WebServices");
            // ServicesManager gets its queue, message service and data service as components on
            // this same prefab.
            var services = prefab.AddComponent<ServicesManager>();
            Engine.SetField(services, "_webServiceInfo", webServiceInfo);
            Engine.SetField(services, "_httpRequestQueue", prefab.AddComponent<HttpRequestQueue>());
            Engine.SetField(services, "_messageService", prefab.AddComponent<MessageService>());
            var s3 = prefab.AddComponent<S3DataService>();
            // The data service gets a new, empty GameplayMusic asset as its music data.
            Engine.SetField(s3, "_musicData", ScriptableObject.CreateInstance<GameplayMusic>());
            Engine.SetField(services, "_s3DataService", s3);

            // The notification canvas: popups open in its container, where the connection warning
            // waits hidden.
            var canvas = Child(prefab.transform, "NotificationCanvas", typeof(RectTransform));
            // NotificationCenter sits on the canvas object, and popups are placed under the
            // Container child.
            var notifications = canvas.AddComponent<NotificationCenter>();
            var container = Child(canvas.transform, "Container", typeof(RectTransform));
            Engine.SetField(notifications, "_containerTransform", container.GetComponent<RectTransform>());
            // The connection warning is already a child of the container and starts inactive.
            // Showing it means activating it, not instantiating it.
            var warning = Alert(Child(container.transform, "ConnectionWarning"));
            warning.gameObject.SetActive(false);
            Engine.SetField(notifications, "_uiConnectionWarning", warning);
            // Alert, GenericRetry, Firewall, CaptureOnWeb and GuestMenu share one layout (title,
            // message and button) and differ only in the prefab name.
            Engine.SetField(notifications, "_alertPrefab", Alert(Engine.CreatePrefab("Alert")).gameObject);
            Engine.SetField(notifications, "_genericRetryPrefab", Alert(Engine.CreatePrefab("GenericRetry")).gameObject);
            Engine.SetField(notifications, "_firewallPrefab", Alert(Engine.CreatePrefab("Firewall")).gameObject);
            Engine.SetField(notifications, "_globalAlertPrefab", GlobalAlertPrefab());
            Engine.SetField(notifications, "_notificationPrefab", MessagesPrefab());
            // The loading panel and the gray overlay are plain UI roots that carry only their own
            // component.
            var loadingPanel = Engine.CreatePrefab("UniversalLoadingPanel");
            loadingPanel.AddComponent<RectTransform>();
            loadingPanel.AddComponent<UniversalLoadingPanel>();
            Engine.SetField(notifications, "_universalLoadingPanel", loadingPanel);
            var grayOverlay = Engine.CreatePrefab("GrayOverlay");
            grayOverlay.AddComponent<RectTransform>();
            grayOverlay.AddComponent<GrayOverlay>();
            Engine.SetField(notifications, "_grayOverlayPanel", grayOverlay);
            Engine.SetField(notifications, "_captureOnWebPrefab", Alert(Engine.CreatePrefab("CaptureOnWeb")).gameObject);
            Engine.SetField(notifications, "_guestMenuPrefab", Alert(Engine.CreatePrefab("GuestMenu")).gameObject);
            Engine.SetField(notifications, "_ratingPrefab", RatingPrefab());
            Engine.SetField(notifications, "_popupJoinTodayPrefab", JoinTodayPrefab());
            // The changelog prefab is keyed by VersionAsNumber as text. A version "2.3.1" gives
            // the key "231", and a version that does not parse gives "0".
            var changelogs = new NotificationCenter.ChangelogPrefabByVersion();
            changelogs[AppStateManager.VersionAsNumber.ToString()] = ChangelogPrefab();
            Engine.SetField(notifications, "_changelogPrefabs", changelogs);
            // The notification center goes to ServicesManager last, after all of its own fields
            // are filled.
            Engine.SetField(services, "_notificationCenter", notifications);
            return prefab;
        }

        /// <summary>
        /// An alert as UINotificationAlert wires it: a title, a message and a button that
        /// dismisses it.
        /// </summary>
        static UINotificationAlert Alert(GameObject alertObject)
        {
            // The given object is made a UI object, then each of its three parts is a
            // RectTransform child holding the component the alert reads.
            alertObject.AddComponent<RectTransform>();
            var alert = alertObject.AddComponent<UINotificationAlert>();
            Engine.SetField(alert, "_titleComponent", Child(alert.transform, "Title", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(alert, "_messageComponent", Child(alert.transform, "Message", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(alert, "_interactable", Child(alert.transform, "Button", typeof(RectTransform)).AddComponent<UIInteractable>());
            return alert;
        }

        /// <summary>
        /// A global alert as GlobalNotification wires it: a panel that slides in with a title, a
        /// message and a dismiss button.
        /// </summary>
        static GameObject GlobalAlertPrefab()
        {
            var prefab = Engine.CreatePrefab("GlobalAlert");
            prefab.AddComponent<RectTransform>();
            var alert = prefab.AddComponent<GlobalNotification>();
            // Title, message and dismiss are children of Module rather than of the root, so the
            // module's RectTransform moves them together.
            var module = Child(prefab.transform, "Module", typeof(RectTransform));
            Engine.SetField(alert, "_moduleRect", module.GetComponent<RectTransform>());
            Engine.SetField(alert, "_title", Child(module.transform, "Title", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(alert, "_message", Child(module.transform, "Message", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(alert, "_dismiss", Child(module.transform, "Dismiss", typeof(RectTransform)).AddComponent<UIInteractable>());
            return prefab;
        }

        /// <summary>
        /// The messages popup as UIMessageNotification wires it: a splash with the count of new
        /// messages, then a panel that shows one message at a time; text and buttons fade.
        /// </summary>
        static GameObject MessagesPrefab()
        {
            var prefab = Engine.CreatePrefab("MessageNotification");
            prefab.AddComponent<RectTransform>();
            var popup = prefab.AddComponent<UIMessageNotification>();

            // Child adds the components in the order given, with the RectTransform first, so the
            // Image and Button land on a UI object.
            var splash = Child(prefab.transform, "Splash", typeof(RectTransform), typeof(Image), typeof(Button));
            Engine.SetField(popup, "_splashPanelTransform", splash.GetComponent<RectTransform>());
            Engine.SetField(popup, "_splashPanelBacking", splash.GetComponent<Image>());
            Engine.SetField(popup, "_splashPanelBackingButton", splash.GetComponent<Button>());
            Engine.SetField(popup, "_splashPanelOutline", Child(splash.transform, "Outline", typeof(RectTransform)).AddComponent<Image>());
            var splashContent = Child(splash.transform, "Content", typeof(RectTransform), typeof(CanvasGroup));
            Engine.SetField(popup, "_splashContentFader", splashContent.AddComponent<CanvasGroupFadeTweenComponent>());
            Engine.SetField(popup, "_splashMessageBody", Child(splashContent.transform, "Body", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(popup, "_splashButtonOK", Child(splashContent.transform, "OK", typeof(RectTransform)).AddComponent<UIInteractable>());

            // The message panel opens once the splash is passed.
            var panel = Child(prefab.transform, "Message", typeof(RectTransform), typeof(Image), typeof(Button));
            // The panel starts inactive so that only the splash shows when the popup opens.
            panel.SetActive(false);
            Engine.SetField(popup, "_messagePanelTransform", panel.GetComponent<RectTransform>());
            Engine.SetField(popup, "_messagePanelBacking", panel.GetComponent<Image>());
            Engine.SetField(popup, "_messagePanelBackingButton", panel.GetComponent<Button>());
            var text = Child(panel.transform, "Text", typeof(RectTransform), typeof(CanvasGroup));
            Engine.SetField(popup, "_messageTextFader", text.AddComponent<CanvasGroupFadeTweenComponent>());
            Engine.SetField(popup, "_messageBody", Child(text.transform, "Body", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(popup, "_messageFooter", Child(text.transform, "Footer", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            // BodyDummy sits under the panel, outside the Text group, so the text fader's
            // CanvasGroup does not act on it.
            Engine.SetField(popup, "_messageBodyDummy", Child(panel.transform, "BodyDummy", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            // The OK object carries both its fader and its UIInteractable, so the fade covers the
            // button itself.
            var ok = Child(panel.transform, "OK", typeof(RectTransform), typeof(CanvasGroup));
            Engine.SetField(popup, "_messageOKFader", ok.AddComponent<CanvasGroupFadeTweenComponent>());
            Engine.SetField(popup, "_buttonMessageOK", ok.AddComponent<UIInteractable>());
            return prefab;
        }

        /// <summary>
        /// The rating popup as UINotificationRating wires it: submit and cancel both dismiss it.
        /// </summary>
        static GameObject RatingPrefab()
        {
            var prefab = Engine.CreatePrefab("Rating");
            prefab.AddComponent<RectTransform>();
            var rating = prefab.AddComponent<UINotificationRating>();
            Engine.SetField(rating, "_submit", Child(prefab.transform, "Submit", typeof(RectTransform)).AddComponent<UIInteractable>());
            Engine.SetField(rating, "_cancel", Child(prefab.transform, "Cancel", typeof(RectTransform)).AddComponent<UIInteractable>());
            return prefab;
        }

        /// <summary>
        /// The "what's new" popup of this version, as UINotificationNewInThisVersion wires it.
        /// </summary>
        static GameObject ChangelogPrefab()
        {
            var prefab = Engine.CreatePrefab("NewInThisVersion");
            prefab.AddComponent<RectTransform>();
            var changelog = prefab.AddComponent<UINotificationNewInThisVersion>();
            Engine.SetField(changelog, "_ok", Child(prefab.transform, "OK", typeof(RectTransform)).AddComponent<UIInteractable>());
            return prefab;
        }

        /// <summary>
        /// The join-today popup as PopupJoinToday wires it: the game's cartridge (the eight
        /// cartridge arts the game settings offer are blank), title, plays, author and buttons.
        /// </summary>
        static GameObject JoinTodayPrefab()
        {
            var prefab = Engine.CreatePrefab("PopupJoinToday");
            prefab.AddComponent<RectTransform>();
            var popup = prefab.AddComponent<PopupJoinToday>();
            var cartridgeObject = Child(prefab.transform, "Cartridge", typeof(RectTransform), typeof(Image));
            var cartridge = cartridgeObject.AddComponent<PelvaNix.Bloxels.EditorTools.UICartridge>();
            Engine.SetField(cartridge, "_cartridgeImage", cartridgeObject.GetComponent<Image>());
            Engine.SetField(cartridge, "_characterPoseImage", Child(cartridgeObject.transform, "Pose", typeof(RectTransform)).AddComponent<Image>());
            Engine.SetField(cartridge, "_fill", Child(cartridgeObject.transform, "Fill", typeof(RectTransform)).AddComponent<Image>());
            // Eight art options are filled, matching the eight cartridge arts the game settings
            // offer.
            var arts = new Sprite[8];
            for (int i = 0; i < arts.Length; i++)
            {
                // Each art is its own 1 by 1 texture, cut as a one-pixel rect with its pivot at
                // the centre.
                arts[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(.5f, .5f));
            }
            Engine.SetField(cartridge, "_cartridgeArtOptions", arts);
            Engine.SetField(popup, "_cartridge", cartridge);
            Engine.SetField(popup, "_gameTitle", Child(prefab.transform, "Title", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(popup, "_playCount", Child(prefab.transform, "Plays", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(popup, "_userAvatar", Child(prefab.transform, "Avatar", typeof(RectTransform)).AddComponent<Image>());
            Engine.SetField(popup, "_username", Child(prefab.transform, "Username", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            // The three buttons here are Unity UI Buttons, not UIInteractable as in the other
            // popups.
            Engine.SetField(popup, "_joinButton", Child(prefab.transform, "Join", typeof(RectTransform)).AddComponent<Button>());
            Engine.SetField(popup, "_dismissButton", Child(prefab.transform, "Dismiss", typeof(RectTransform)).AddComponent<Button>());
            Engine.SetField(popup, "_notNowButton", Child(prefab.transform, "NotNow", typeof(RectTransform)).AddComponent<Button>());
            return prefab;
        }

        /// <summary>
        /// The error popup as PopupException wires it: a first panel (with quit) and two more, the
        /// requirements and the error's text, each with a back button; one shows at a time.
        /// </summary>
        static GameObject PopupExceptionPrefab()
        {
            var prefab = Engine.CreatePrefab("PopupException");
            prefab.AddComponent<RectTransform>();
            var popup = prefab.AddComponent<PopupException>();
            var primary = Child(prefab.transform, "Primary", typeof(RectTransform));
            var reqs = Child(prefab.transform, "Requirements", typeof(RectTransform));
            var error = Child(prefab.transform, "Error", typeof(RectTransform));
            // Only the primary panel starts active. Requirements and Error stay hidden until their
            // buttons switch to them.
            reqs.SetActive(false);
            error.SetActive(false);
            popup.uiTextLog = Child(error.transform, "Log", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            popup.uiTextStack = Child(error.transform, "Stack", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            Engine.SetField(popup, "_exceptionId", Child(primary.transform, "ErrorId", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(popup, "_reqsButton", Child(primary.transform, "Requirements", typeof(RectTransform)).AddComponent<UIInteractable>());
            Engine.SetField(popup, "_showErrorButton", Child(primary.transform, "ShowError", typeof(RectTransform)).AddComponent<UIInteractable>());
            // Quit is an array of one button.
            Engine.SetField(popup, "_quitButtons", new[] { Child(primary.transform, "Quit", typeof(RectTransform)).AddComponent<UIInteractable>() });
            // The back buttons come in the order requirements, then error, and each is a child of
            // its own panel.
            Engine.SetField(popup, "_backButtons", new[] { Child(reqs.transform, "Back", typeof(RectTransform)).AddComponent<UIInteractable>(), Child(error.transform, "Back", typeof(RectTransform)).AddComponent<UIInteractable>() });
            Engine.SetField(popup, "_primaryContainer", primary);
            Engine.SetField(popup, "_reqsContainer", reqs);
            Engine.SetField(popup, "_errorContainer", error);
            // The container list holds the three panels in the order primary, requirements, error.
            Engine.SetField(popup, "_allContainers", new[] { primary, reqs, error });
            return prefab;
        }

        static GameObject Child(Transform parent, string name, params Type[] components)
        {
            var child = new GameObject(name);
            // SetParent with false keeps the child's local position, rotation and scale as made,
            // so the new object is not moved to keep its world placement.
            child.transform.SetParent(parent, false);
            // With no types given, the child is a plain GameObject with only its Transform.
            foreach (var type in components)
            {
                child.AddComponent(type);
            }
            return child;
        }
    }
}
