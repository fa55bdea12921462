// The web services as the start joins them (the host's GameInit scene, WebServiceInfo LOCAL) against
// the server stand-in: a stored session verified before Home, expired and refused sessions, server
// errors reaching callers, and an unreachable server.
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Tests.Start;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PelvaNix.Tests.Web
{
    /// <summary>
    /// Every test starts the server, opens GameInit with Open, then steps frames with RunUntil or
    /// RunUntilScene before asserting on service and session state.
    /// </summary>
    public sealed class WebServiceTests : GameInitFixture
    {
        [Fact]
        public void StoredSessionIsVerifiedBeforeHomeThenLoadsAssetPacksAndPollsMessages()
        {
            var server = StartServer();
            string userId = server.AddUser("maker", "maker@example.com", "secret-pass");
            server.SetSubscription(userId, isExpired: false, daysRemaining: 30);
            // The cover is a zero-filled 169 by 169 frame serialized with JsonUtility and embedded
            // as the pack's cover object.
            string cover = JsonUtility.ToJson(new Frame(new byte[169 * 169], Frame.DefaultPaletteLookup, 169, 169, 0.5f, 0.5f));
            string packId = server.Add("assetpack", "{\"title\":\"Space\",\"status\":\"active\",\"engineType\":0,\"cover\":" + cover + "}");
            string messageId = server.AddMessage(userId, "teacher-1", "teacher", "Nice game!");
            // The stored token is the one OpenSession returned, so the server accepts the session.
            StoreSession(UserSessionPrefs.UserRole.Consumer, new User { _id = userId, username = "maker", email = "maker@example.com" }, server.OpenSession(userId));
            // The user menu is built as Home loads, since each new message refreshes it.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == SceneName.Home.ToString())
                {
                    UserMenu();
                }
            };

            Open();

            Assert.True(RunUntilScene(SceneName.Home));
            var services = ServicesManager.Instance;
            // DataService being the same object as OnlineService shows the services went online.
            Assert.Same(services.OnlineService, services.DataService);
            Assert.Equal(30, UserSessionPrefs.ActiveUser.Subscription.daysRemaining);
            // Names stays null until the asset packs arrive; the pack is then looked up by its id.
            Assert.True(RunUntil(() => AssetPackDisplayController.Instance.Names != null));
            Assert.Equal("Space", AssetPackDisplayController.Instance.Names[packId]);
            Assert.True(RunUntil(() => NotificationCenter.UnreadMessageQueue.Count > 0));
            Assert.Equal(messageId, NotificationCenter.UnreadMessageQueue.Peek()._id);
            Assert.NotNull(Object.FindObjectOfType<UIMessageNotification>());
        }

        [Fact]
        public void StoredSessionWithExpiredSubscriptionEndsLoggedOutAtHome()
        {
            var server = StartServer();
            string userId = server.AddUser("maker", "maker@example.com", "secret-pass");
            // No subscription is set for this user, unlike the first test; the test expects the
            // stored session to end logged out.
            StoreSession(UserSessionPrefs.UserRole.Consumer, new User { _id = userId }, server.OpenSession(userId));

            Open();
            UINotificationAlert notice = null;
            // The alert appears while still in GameInit with the user set; the start waits until
            // its button is clicked.
            Assert.True(RunUntil(() => (notice = Object.FindObjectsOfType<UINotificationAlert>().FirstOrDefault(alert =>
                alert.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.text == "Oh no!"))) != null));
            Assert.NotNull(UserSessionPrefs.ActiveUser);
            Assert.Equal(SceneName.GameInit.ToString(), SceneManager.GetActiveScene().name);
            notice.GetComponentInChildren<UIInteractable>().ManualOverrideClick();

            Assert.True(RunUntilScene(SceneName.Home));
            Assert.Null(UserSessionPrefs.ActiveUser);
            Assert.Equal(UserSessionPrefs.UserRole.None, UserSessionPrefs.Role);
        }

        [Fact]
        public void StoredSessionSignedWithAWrongSecretIsRefusedAndLoggedOut()
        {
            var server = StartServer();
            string userId = server.AddUser("maker", "maker@example.com", "secret-pass");
            server.OpenSession(userId);
            // This token is not the one OpenSession returned, so the server refuses the session.
            StoreSession(UserSessionPrefs.UserRole.Consumer, new User { _id = userId }, "0123456789abcdef");

            Open();
            ServerError refused = null;
            // Attached after Open but before any frame is stepped, in time to receive the refusal.
            ServicesManager.Instance.OnServiceManagerRecoveryError += error => refused = error;

            Assert.True(RunUntilScene(SceneName.Home));
            Assert.Equal(ServerError.NOT_AUTHENTICATED, refused.error.type);
            Assert.Equal(401, refused.error.httpStatusCode);
            Assert.Equal(UserSessionPrefs.UserRole.None, UserSessionPrefs.Role);
            Assert.Null(UserSessionPrefs.ActiveUser);
        }

        [Fact]
        public void ServerErrorBodiesReachCallersAsServerErrorsOfTheirType()
        {
            StartServer();
            Open();
            Assert.True(RunUntilScene(SceneName.Home));

            var services = ServicesManager.Instance;
            ServerError queued = null;
            // One request uses callbacks and the other returns a task; RunUntil waits for both,
            // and the task's result carries the error with null data.
            services.DataService.GetClassroomByCode("NOCLASS", classroom => { }, error => queued = error);
            var direct = services.OnlineService.GetFullGameById("no-such-game");

            Assert.True(RunUntil(() => queued != null && direct.IsCompleted));
            Assert.Equal(ServerError.NOT_FOUND, queued.error.type);
            Assert.Equal(404, queued.error.httpStatusCode);
            Assert.Equal(ServerError.NOT_FOUND, direct.Result.error.error.type);
            Assert.Null(direct.Result.data);
        }

        [Fact]
        public void UnreachableServerAtGameInitPutsTheServicesOffline()
        {
            // Disposing the server at once leaves the start's requests unanswered, so the services
            // fall back to OfflineService.
            StartServer().Dispose();

            Open();

            Assert.True(RunUntilScene(SceneName.Home));
            var services = ServicesManager.Instance;
            Assert.Same(services.OfflineService, services.DataService);
        }

        /// <summary>
        /// Home's user menu, which each new message refreshes; its buttons and panels are the parts
        /// that it wires when it wakes.
        /// </summary>
        static void UserMenu()
        {
            // The root stays inactive while the fields are set, so EduUserMenu finds them when it
            // wakes on activation.
            var root = new GameObject("UserMenu", typeof(RectTransform));
            root.SetActive(false);
            var menu = root.AddComponent<EduUserMenu>();
            GameObject Child(string name)
            {
                var child = new GameObject(name, typeof(RectTransform));
                child.transform.SetParent(root.transform, false);
                return child;
            }
            foreach (var panel in new[] { "_overlay", "_noAvatarResults", "_notLoggedInPanel" })
            {
                Engine.SetField(menu, panel, Child(panel));
            }
            foreach (var button in new[] { "avatarButton", "messagesButton", "badgesButton", "logoutButton", "confirmLogoutButton", "accountInfoButton", "submitAccountInfoButton", "_dismissOverlay", "_loginButton" })
            {
                Engine.SetField(menu, button, Child(button).AddComponent<UIInteractable>());
            }
            // dismissButton takes a UIButton, while the other button fields take UIInteractable.
            Engine.SetField(menu, "dismissButton", Child("dismissButton").AddComponent<UIButton>());
            root.SetActive(true);
        }
    }
}
