using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.EduWebservice;
using TMPro;
using UnityEngine.SceneManagement;
using Xunit;
using UnityEngine;

namespace PelvaNix.Tests.Web
{
    public class WebServiceTests
    {
        [Fact]
        public void StoredSessionWithCurrentSubscriptionLoadsAssetPacksAndPollsMessages()
        {
            using (var scene = new WebScene())
            {
                RegisterSpriteProvider();
                var userMenu = new GameObject("UserMenu");
                userMenu.SetActive(false);
                SceneWiring.Wire(userMenu.AddComponent<EduUserMenu>());
                userMenu.SetActive(true);
                string cover = JsonUtility.ToJson(new Frame(new byte[169 * 169], Frame.DefaultPaletteLookup, 169, 169, 0.5f, 0.5f));
                string userId = scene.Server.AddUser("ann", "ann@example.org", "secret");
                scene.Server.SetSubscription(userId, false, 30);
                string packId = scene.Server.Add("assetpack", "{\"title\":\"Space\",\"status\":\"active\",\"engineType\":0,\"cover\":" + cover + "}");
                string messageId = scene.Server.AddMessage(userId, "teacher-1", "teacher", "Nice game!");
                scene.StoreSession(UserSessionPrefs.UserRole.Consumer, userId, scene.Server.OpenSession(userId));

                scene.InitializeServices();

                Assert.True(Engine.RunUntil(() => AssetPackDisplayController.Instance.Names != null, 1200));
                Assert.Equal("Space", AssetPackDisplayController.Instance.Names[packId]);
                Assert.True(Engine.RunUntil(() => NotificationCenter.UnreadMessageQueue.Count > 0, 1200));
                Assert.Equal(messageId, NotificationCenter.UnreadMessageQueue.Peek()._id);
            }
        }

        [Fact]
        public void StoredSessionWithExpiredSubscriptionEndsLoggedOutAtHome()
        {
            using (var scene = new WebScene())
            {
                Resources.Register("ScriptableObjects/EditorState", ScriptableObject.CreateInstance<EditorState>());
                var managers = new GameObject("AppDependencies");
                managers.SetActive(false);
                SceneWiring.Wire(managers.AddComponent<SoundManager>());
                managers.AddComponent<BloxelsSceneManager>();
                managers.SetActive(true);
                string userId = scene.Server.AddUser("ann", "ann@example.org", "secret");
                scene.StoreSession(UserSessionPrefs.UserRole.Consumer, userId, scene.Server.OpenSession(userId));

                scene.Services.Initialize(null);
                UINotificationAlert notice = null;
                Assert.True(Engine.RunUntil(() => (notice = Object.FindObjectsOfType<UINotificationAlert>().FirstOrDefault(alert =>
                    alert.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.text == "Oh no!"))) != null, 1200));
                Assert.NotNull(UserSessionPrefs.ActiveUser);
                notice.GetComponentInChildren<UIInteractable>().ManualOverrideClick();
                Engine.Step(2);

                Assert.Null(UserSessionPrefs.ActiveUser);
                Assert.Equal(UserSessionPrefs.UserRole.None, UserSessionPrefs.Role);
                Assert.Equal("Home", SceneManager.GetActiveScene().name);
            }
        }

        /// <summary>The sprite provider asset that the game keeps in Resources, with a pool for 169x169 covers.</summary>
        private static void RegisterSpriteProvider()
        {
            new GameObject("SpriteCacheUpdater").AddComponent<SpriteCacheUpdater>();
            var pool = ScriptableObject.CreateInstance<SpriteCache>();
            Engine.SetField(pool, "_spriteSize", new IntPoint2D(169, 169));
            Engine.SetField(pool, "_textureFormat", TextureFormat.Alpha8);
            Engine.SetField(pool, "_span", 1);
            Engine.SetField(pool, "_pixelsPerUnit", 169);
            var buffer = ScriptableObject.CreateInstance<ByteArray>();
            buffer.Value = new byte[169 * 169];
            var provider = ScriptableObject.CreateInstance<SpriteProvider>();
            Engine.SetField(provider, "_backgroundRawDataBuffer", buffer);
            Engine.SetField(provider, "_backgroundSpritePool", pool);
            Resources.Register("ScriptableObjects/SpriteProvider", provider);
        }

        [Fact]
        public void StoredSessionSignedWithAWrongSecretIsRefusedAndLoggedOut()
        {
            using (var scene = new WebScene())
            {
                string userId = scene.Server.AddUser("ann", "ann@example.org", "secret");
                scene.Server.OpenSession(userId);
                scene.StoreSession(UserSessionPrefs.UserRole.Consumer, userId, "0123456789abcdef");
                ServerError refused = null;
                scene.Services.OnServiceManagerRecoveryError += error => refused = error;

                scene.InitializeServices();

                Assert.Equal(ServerError.NOT_AUTHENTICATED, refused.error.type);
                Assert.Equal(401, refused.error.httpStatusCode);
                Assert.Equal(UserSessionPrefs.UserRole.None, UserSessionPrefs.Role);
                Assert.Null(UserSessionPrefs.ActiveUser);
            }
        }

        [Fact]
        public void ServerErrorBodiesReachCallersAsServerErrorsOfTheirType()
        {
            using (var scene = new WebScene())
            {
                scene.InitializeServices();

                ServerError queued = null;
                scene.Services.DataService.GetClassroomByCode("NOCLASS", classroom => { }, error => queued = error);
                var direct = scene.Services.OnlineService.GetFullGameById("no-such-game");
                Assert.True(Engine.RunUntil(() => queued != null && direct.IsCompleted, 1200));

                Assert.Equal(ServerError.NOT_FOUND, queued.error.type);
                Assert.Equal(404, queued.error.httpStatusCode);
                Assert.Equal(ServerError.NOT_FOUND, direct.Result.error.error.type);
                Assert.Null(direct.Result.data);
            }
        }

        [Fact]
        public void UnreachableServerAtGameInitPutsTheServicesOffline()
        {
            using (var scene = new WebScene())
            {
                scene.Server.Dispose();

                scene.InitializeServices();

                Assert.Same(scene.Services.OfflineService, scene.Services.DataService);
            }
        }
    }
}
