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
using PelvaNix.Bloxels.Rendering;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Host
{
    public static class GameInitScene
    {
        /// <summary>
        /// The server stand-in also answers the music bucket's paths, so the bucket's address is
        /// pointed at it: nothing leaves this machine.
        /// </summary>
        public const string LocalServer = "http://localhost:8080";

        /// <summary>
        /// Keeps the app's files (PlayerPrefs, saved assets, caches) under one folder.
        /// </summary>
        public static void UseDataFolder(string root)
        {
            Application.persistentDataPath = Path.Combine(root, "persistent");
            Application.temporaryCachePath = Path.Combine(root, "cache");
            Directory.CreateDirectory(Application.persistentDataPath);
        }

        /// <summary>
        /// Loads GameInit as the first scene and builds its objects once it is active; GameInit
        /// starts on the next frame.
        /// </summary>
        public static GameInit Open(WebServiceInfo webServiceInfo)
        {
            UnityWebRequest.urlRedirects[S3DataService.BUCKET_ROOT] = LocalServer;
            SceneManager.LoadScene(SceneName.GameInit.ToString());
            Engine.Step(1);
            RegisterResources();
            return Build(webServiceInfo);
        }

        static void RegisterResources()
        {
            Resources.Register("ScriptableObjects/EditorState", ScriptableObject.CreateInstance<EditorState>());
            Resources.Register("ScriptableObjects/LibraryState", ScriptableObject.CreateInstance<LibraryState>());
            Resources.Register("ScriptableObjects/AssetPackDisplayController", ScriptableObject.CreateInstance<AssetPackDisplayController>());

            // The palettes are art that is not in the tree: blank textures of one size stand in.
            var tintShifter = ScriptableObject.CreateInstance<BlockColorTintShifter>();
            foreach (var field in new[] { "_normalPaletteTexture", "_blockModePaletteTexture", "_configModePaletteTexture", "_midgroundModePaletteTexture", "_triggerModePaletteTexture", "_materialMainTexture" })
            {
                Engine.SetField(tintShifter, field, new Texture2D(16, 1, TextureFormat.RGBA32, false));
            }
            Engine.SetField(tintShifter, "_editorTileMaterial", new Material((Shader)null));
            Resources.Register("ScriptableObjects/BlockColorTintShifter", tintShifter);

            // Asset pack covers are backgrounds: one 169x169 buffer and a pool of sprites of that
            // size.
            var backgroundBuffer = ScriptableObject.CreateInstance<ByteArray>();
            backgroundBuffer.Value = new byte[169 * 169];
            var backgroundPool = ScriptableObject.CreateInstance<SpriteCache>();
            Engine.SetField(backgroundPool, "_spriteSize", new IntPoint2D(169, 169));
            Engine.SetField(backgroundPool, "_textureFormat", TextureFormat.Alpha8);
            Engine.SetField(backgroundPool, "_span", 1);
            Engine.SetField(backgroundPool, "_pixelsPerUnit", 169);
            // Frames (art, characters, the editors' timelines): one 13x13 buffer, one byte a block
            // as Frame.GetRawTextureData fills it, and a pool of sprites of that size.
            var frameBuffer = ScriptableObject.CreateInstance<ByteArray>();
            frameBuffer.Value = new byte[13 * 13];
            var framePool = ScriptableObject.CreateInstance<SpriteCache>();
            Engine.SetField(framePool, "_spriteSize", new IntPoint2D(13, 13));
            Engine.SetField(framePool, "_textureFormat", TextureFormat.Alpha8);
            Engine.SetField(framePool, "_span", 8);
            Engine.SetField(framePool, "_pixelsPerUnit", 13);
            var spriteProvider = ScriptableObject.CreateInstance<SpriteProvider>();
            Engine.SetField(spriteProvider, "_backgroundRawDataBuffer", backgroundBuffer);
            Engine.SetField(spriteProvider, "_backgroundSpritePool", backgroundPool);
            Engine.SetField(spriteProvider, "_frameRawDataBuffer", frameBuffer);
            Engine.SetField(spriteProvider, "_frameSpritePool", framePool);
            Resources.Register("ScriptableObjects/SpriteProvider", spriteProvider);
        }

        static GameInit Build(WebServiceInfo webServiceInfo)
        {
            var gameInitObject = new GameObject("GameInit");
            gameInitObject.SetActive(false);
            var gameInit = gameInitObject.AddComponent<GameInit>();
            Engine.SetField(gameInit, "_appDependencyPrefab", AppDependencyPrefab());
            Engine.SetField(gameInit, "_webServicesPrefab", WebServicesPrefab(webServiceInfo));
            gameInitObject.SetActive(true);
            return gameInit;
        }

        static GameObject AppDependencyPrefab()
        {
            var prefab = Engine.CreatePrefab("AppDependencies");
            prefab.AddComponent<AppStateManager>();
            prefab.AddComponent<BloxelsSceneManager>();
            prefab.AddComponent<DeviceManager>();
            prefab.AddComponent<SpriteCacheUpdater>();
            prefab.AddComponent<AssetManager>();

            var sound = prefab.AddComponent<SoundManager>();
            sound.sfxPlayer = Child(prefab.transform, "SFX").AddComponent<AudioSource>();
            sound.sfxPlayerBackup1 = Child(prefab.transform, "SFX Backup 1").AddComponent<AudioSource>();
            sound.sfxPlayerBackup2 = Child(prefab.transform, "SFX Backup 2").AddComponent<AudioSource>();
            Engine.SetField(sound, "sfxPlayerProjectiles", Child(prefab.transform, "SFX Projectiles").AddComponent<AudioSource>());
            sound.progressBarPlayer = Child(prefab.transform, "Progress Bar").AddComponent<AudioSource>();
            sound.musicPlayer = Child(prefab.transform, "Music").AddComponent<AudioSource>();
            sound.loopingSFXPlayer = Child(prefab.transform, "Looping SFX").AddComponent<AudioSource>();
            return prefab;
        }

        static GameObject WebServicesPrefab(WebServiceInfo webServiceInfo)
        {
            var prefab = Engine.CreatePrefab("WebServices");
            var services = prefab.AddComponent<ServicesManager>();
            Engine.SetField(services, "_webServiceInfo", webServiceInfo);
            Engine.SetField(services, "_httpRequestQueue", prefab.AddComponent<HttpRequestQueue>());
            Engine.SetField(services, "_messageService", prefab.AddComponent<MessageService>());
            var s3 = prefab.AddComponent<S3DataService>();
            Engine.SetField(s3, "_musicData", ScriptableObject.CreateInstance<GameplayMusic>());
            Engine.SetField(services, "_s3DataService", s3);

            // The notification canvas: popups open in its container, where the connection warning
            // waits hidden.
            var canvas = Child(prefab.transform, "NotificationCanvas", typeof(RectTransform));
            var notifications = canvas.AddComponent<NotificationCenter>();
            var container = Child(canvas.transform, "Container", typeof(RectTransform));
            Engine.SetField(notifications, "_containerTransform", container.GetComponent<RectTransform>());
            var warning = Alert(Child(container.transform, "ConnectionWarning"));
            warning.gameObject.SetActive(false);
            Engine.SetField(notifications, "_uiConnectionWarning", warning);
            Engine.SetField(notifications, "_alertPrefab", Alert(Engine.CreatePrefab("Alert")).gameObject);
            Engine.SetField(notifications, "_genericRetryPrefab", Alert(Engine.CreatePrefab("GenericRetry")).gameObject);
            Engine.SetField(notifications, "_firewallPrefab", Alert(Engine.CreatePrefab("Firewall")).gameObject);
            Engine.SetField(notifications, "_globalAlertPrefab", GlobalAlertPrefab());
            Engine.SetField(notifications, "_notificationPrefab", MessagesPrefab());
            var loadingPanel = Engine.CreatePrefab("UniversalLoadingPanel");
            loadingPanel.AddComponent<RectTransform>();
            loadingPanel.AddComponent<UniversalLoadingPanel>();
            Engine.SetField(notifications, "_universalLoadingPanel", loadingPanel);
            Engine.SetField(services, "_notificationCenter", notifications);
            return prefab;
        }

        /// <summary>
        /// An alert as UINotificationAlert wires it: a title, a message and a button that
        /// dismisses it.
        /// </summary>
        static UINotificationAlert Alert(GameObject alertObject)
        {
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
            panel.SetActive(false);
            Engine.SetField(popup, "_messagePanelTransform", panel.GetComponent<RectTransform>());
            Engine.SetField(popup, "_messagePanelBacking", panel.GetComponent<Image>());
            Engine.SetField(popup, "_messagePanelBackingButton", panel.GetComponent<Button>());
            var text = Child(panel.transform, "Text", typeof(RectTransform), typeof(CanvasGroup));
            Engine.SetField(popup, "_messageTextFader", text.AddComponent<CanvasGroupFadeTweenComponent>());
            Engine.SetField(popup, "_messageBody", Child(text.transform, "Body", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(popup, "_messageFooter", Child(text.transform, "Footer", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            Engine.SetField(popup, "_messageBodyDummy", Child(panel.transform, "BodyDummy", typeof(RectTransform)).AddComponent<TextMeshProUGUI>());
            var ok = Child(panel.transform, "OK", typeof(RectTransform), typeof(CanvasGroup));
            Engine.SetField(popup, "_messageOKFader", ok.AddComponent<CanvasGroupFadeTweenComponent>());
            Engine.SetField(popup, "_buttonMessageOK", ok.AddComponent<UIInteractable>());
            return prefab;
        }

        static GameObject Child(Transform parent, string name, params Type[] components)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            foreach (var type in components)
            {
                child.AddComponent(type);
            }
            return child;
        }
    }
}
