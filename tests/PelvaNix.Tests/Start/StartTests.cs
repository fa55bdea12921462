// The start and the shell through the host's GameInit scene: booting as a guest (the stored session
// is in Web/WebServiceTests), scene navigation (BloxelsSceneManager.GoTo), the volume settings and
// the analytics events.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities.Tweening;

namespace PelvaNix.Tests.Start
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets the fixture's fresh data
    /// folder, a cleared session and its own scene log.
    /// </summary>
    public sealed class StartTests : GameInitFixture
    {
        readonly List<string> _loadedScenes = new List<string>();

        public StartTests()
        {
            // Hooked before any test opens the app, so the log keeps each loaded scene's name in
            // order, the boot's GameInit included.
            SceneManager.sceneLoaded += (scene, mode) => _loadedScenes.Add(scene.name);
        }

        /// <summary>
        /// Leaves a guest role and guest user as a login would, then opens the app; the test fails
        /// unless Home becomes active within RunUntil's limit.
        /// </summary>
        static void BootAsGuest()
        {
            UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);
            UserSessionPrefs.SerializeUserSession(User.CreateGuest("guest", UserSessionPrefs.GUEST_USERNAME, UserSessionPrefs.GUEST_EMAIL, null));
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
        }

        [Fact]
        public void GuestBootsOnTheOfflineServiceToHome()
        {
            BootAsGuest();

            var services = ServicesManager.Instance;
            // A guest is expected to get the offline service as its data service.
            Assert.Same(services.OfflineService, services.DataService);
            Assert.Equal(new[] { "GameInit", "Home" }, _loadedScenes);
            // Home is active and the boot loaded no Loading scene, yet the manager still names
            // GameInit as current: its record is not Unity's active scene.
            Assert.Equal(SceneName.GameInit, BloxelsSceneManager.CurrentScene);
        }

        [Fact]
        public void GoToLoadsThroughTheLoadingSceneAndIgnoresTheCurrentScene()
        {
            BootAsGuest();
            _loadedScenes.Clear();

            BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
            Assert.True(RunUntilScene(SceneName.EditorLayout));
            // Going to the scene already current must load nothing; the five frames give any such
            // load time to reach the log.
            BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
            Engine.Step(5);

            Assert.Equal(new[] { "Loading", "EditorLayout" }, _loadedScenes);
            // GameInit is the previous scene because the boot left GameInit as the manager's
            // current scene.
            Assert.Equal(SceneName.GameInit, BloxelsSceneManager.PreviousScene);
            Assert.Equal(SceneName.EditorLayout, BloxelsSceneManager.CurrentScene);
        }

        [Fact]
        public void PlayAndShareStaysPutWhenTheHealthPingFails()
        {
            BootAsGuest();
            BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
            Assert.True(RunUntilScene(SceneName.EditorLayout));
            _loadedScenes.Clear();

            // No server was started, so the health ping is expected to fail: nothing loads, both
            // recorded scenes stay, and an alert is shown.
            BloxelsSceneManager.Instance.GoTo(SceneName.PlayAndShare);
            Engine.Step(5);

            Assert.Empty(_loadedScenes);
            Assert.Equal(SceneName.GameInit, BloxelsSceneManager.PreviousScene);
            Assert.Equal(SceneName.EditorLayout, BloxelsSceneManager.CurrentScene);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<UINotificationAlert>());
        }

        [Fact]
        public void PlayAndShareLoadsOnceTheServerAnswersTheHealthPing()
        {
            // Started before Open, since Open redirects the music bucket and error reports only
            // when the LOCAL address already has a redirect.
            StartServer();
            // No session is stored here, so the app boots with the role the fixture cleared to
            // None.
            Open();
            Assert.True(RunUntilScene(SceneName.Home));

            BloxelsSceneManager.Instance.GoTo(SceneName.PlayAndShare);

            Assert.True(RunUntilScene(SceneName.PlayAndShare));
            Assert.Equal(SceneName.GameInit, BloxelsSceneManager.PreviousScene);
            Assert.Equal(SceneName.PlayAndShare, BloxelsSceneManager.CurrentScene);
        }

        [Fact]
        public void VolumesSetOnTheNavMenuSlidersAreReadBackAtTheNextStart()
        {
            BootAsGuest();
            var navMenu = NavMenu();
            navMenu.Open();

            // The music value is expected to reach the music player at once.
            Slider(navMenu, "_musicSlider").value = 0.25f;
            Slider(navMenu, "_sfxSlider").value = 0.5f;
            Assert.Equal(0.25f, SoundManager.Instance.musicPlayer.volume);

            // Engine.Reset drops the scene objects as a quit would, while the stored prefs are
            // expected to outlive it, so the second boot stands for the next start.
            Engine.Reset();
            BootAsGuest();

            Assert.Equal(0.25f, SoundManager.Instance.musicVolume);
            Assert.Equal(0.5f, SoundManager.Instance.sfxVolume);
            Assert.Equal(0.5f, SoundManager.Instance.sfxPlayer.volume);
            // A nav menu built after the restart shows the stored music volume.
            Assert.Equal(0.25f, Slider(NavMenu(), "_musicSlider").value);
        }

        [Fact]
        public void WithNoStoredVolumesSoundManagerUsesTheDefaults()
        {
            BootAsGuest();

            // With prefs deleted by the fixture, both the SFX volume and the backup SFX player
            // fall back to the default.
            Assert.Equal(SoundManager.defaultSFXVolume, SoundManager.Instance.sfxVolume);
            Assert.Equal(SoundManager.defaultSFXVolume, SoundManager.Instance.sfxPlayerBackup2.volume);
        }

        [Fact]
        public void GameInitKeepsPressStartAsTheCurrentScene()
        {
            BootAsGuest();
            // The current scene is static and survives Engine.Reset; the second boot is expected
            // to keep it rather than set GameInit.
            BloxelsSceneManager.Instance.ManuallySetCurrentScene(SceneName.PressStart);

            Engine.Reset();
            BootAsGuest();
            // Read before the reset to GameInit below, which would hide the result.
            var current = BloxelsSceneManager.CurrentScene;
            // The current scene is static: later tests start from GameInit's own choice again.
            BloxelsSceneManager.Instance.ManuallySetCurrentScene(SceneName.GameInit);

            Assert.Equal(SceneName.PressStart, current);
        }

        [Fact]
        public void AnalyticsHaveThePlatformOnceThePlaysAtTheFirstStartThatHasSomeAndEachScreenVisit()
        {
            BootAsGuest();
            // At a first start with no plays counted, only the Platform event is sent, carrying
            // the platform and the user's role.
            Assert.Equal(new[] { "Platform" }, Analytics.events.Select(e => e.name));
            Assert.Equal("LinuxPlayer", Analytics.events[0].data["Platform"]);
            Assert.Equal("Guest", Analytics.events[0].data["User Role"]);

            // Raises the stored play count to 1 for the next start to report.
            PrefsManager.IncrementGamePlayCountEvenWithoutFinish();
            Engine.Reset();
            BootAsGuest();
            BloxelsSceneManager.Instance.GoTo(SceneName.EditorLayout);
            Assert.True(RunUntilScene(SceneName.EditorLayout));

            // Exactly these two: nothing from the first run remains and no second Platform event
            // is sent; the visit names the new scene and the guest sub-state.
            Assert.Equal(new[] { "Plays", "screen_visit" }, Analytics.events.Select(e => e.name));
            Assert.Equal(1, Analytics.events[0].data["Plays"]);
            var visit = Analytics.events[1];
            Assert.Equal("EditorLayout", visit.data["screen_name"]);
            Assert.Equal("Guest", visit.data["SubState"]);
        }

        /// <summary>
        /// Reads a private field by name; a misspelled name makes GetField return null and GetValue
        /// throw.
        /// </summary>
        static Slider Slider(UINavMenu navMenu, string field)
        {
            return (Slider)typeof(UINavMenu).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(navMenu);
        }

        /// <summary>
        /// The nav menu as its prefab wires it; the sliders are the parts that matter here.
        /// </summary>
        static UINavMenu NavMenu()
        {
            var root = new GameObject("NavMenu", typeof(RectTransform));
            // Inactive while fields are filled, so UINavMenu does not wake until every reference
            // is set.
            root.SetActive(false);
            var navMenu = root.AddComponent<UINavMenu>();
            // A RectTransform child of the root; false keeps its local layout rather than its
            // world position.
            GameObject Child(string name)
            {
                var child = new GameObject(name, typeof(RectTransform));
                child.transform.SetParent(root.transform, false);
                return child;
            }
            Engine.SetField(navMenu, "_uiTapOverlay", Child("TapOverlay").AddComponent<UITapOverlay>());
            foreach (var button in new[] { "_homeButton", "_arcadeButton", "_buildButton", "_exitButton" })
            {
                Engine.SetField(navMenu, button, Child(button).AddComponent<UIInteractable>());
            }
            foreach (var container in new[] { "_logInMessage", "_consumerBloxelsLogoContainer", "_eduBloxelsLogoContainer", "_buildButtonContainer", "_homeButtonContainer", "_arcadeButtonContainer" })
            {
                Engine.SetField(navMenu, container, Child(container));
            }
            Engine.SetField(navMenu, "_panelShowable", Child("Panel").AddComponent<AnchoredPositionShowable>());
            Engine.SetField(navMenu, "_musicSlider", Child("MusicSlider").AddComponent<Slider>());
            Engine.SetField(navMenu, "_sfxSlider", Child("SFXSlider").AddComponent<Slider>());
            // Activating wakes the menu with all its fields filled, as a loaded prefab would.
            root.SetActive(true);
            return navMenu;
        }
    }
}
