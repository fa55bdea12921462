using System;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Tests.Data;
using ServerStandIn;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

namespace PelvaNix.Tests.Web
{
    /// <summary>
    /// The web-services objects of the GameInit scene as the code names them (ServicesManager with its
    /// queue, notification center, message service and music service, WebServiceInfo LOCAL), against
    /// the server stand-in started on a free loopback port, with PlayerPrefs in a fresh folder.
    /// </summary>
    internal sealed class WebScene : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();
        private readonly string _persistentDataPath = Application.persistentDataPath;

        public WebServer Server { get; }
        public ServicesManager Services { get; }
        public NotificationCenter Notifications { get; }

        public WebScene()
        {
            Engine.Reset();
            Application.persistentDataPath = _folder.Path;
            PlayerPrefs.folder = _folder.Path;
            UserSessionPrefs.Role = UserSessionPrefs.UserRole.None;
            UserSessionPrefs.ActiveUser = null;
            UserSessionPrefs.SecretKey = null;
            UserSessionPrefs.ClassCode = null;
            UserSessionPrefs.Classroom = null;

            Server = WebServer.Start(0);
            UnityWebRequest.urlRedirects["http://localhost:8080"] = Server.Url;
            UnityWebRequest.urlRedirects[S3DataService.BUCKET_ROOT] = Server.Url;
            SceneManager.LoadScene("GameInit");
            Engine.Step(1);
            Resources.Register("ScriptableObjects/AssetPackDisplayController", ScriptableObject.CreateInstance<AssetPackDisplayController>());

            var root = new GameObject("WebServices");
            root.SetActive(false);
            Notifications = root.AddComponent<NotificationCenter>();
            Engine.SetField(Notifications, "_globalAlertPrefab", Prefab<GlobalNotification>());
            Engine.SetField(Notifications, "_alertPrefab", Prefab<UINotificationAlert>());
            Engine.SetField(Notifications, "_genericRetryPrefab", Prefab<UINotificationAlert>());
            Engine.SetField(Notifications, "_firewallPrefab", Prefab<UINotificationAlert>());
            Engine.SetField(Notifications, "_notificationPrefab", Prefab<UIMessageNotification>());
            SceneWiring.Wire(Notifications);
            Services = root.AddComponent<ServicesManager>();
            Engine.SetField(Services, "_webServiceInfo", new WebServiceInfo(Protocol.HTTP, PelvaNix.Bloxels.EduWebservice.Environment.LOCAL));
            Engine.SetField(Services, "_notificationCenter", Notifications);
            SceneWiring.Wire(Services);
            root.SetActive(true);
        }

        /// <summary>Leaves a session on the device as a login does.</summary>
        public void StoreSession(UserSessionPrefs.UserRole role, string userId, string secretKey)
        {
            UserSessionPrefs.Role = role;
            UserSessionPrefs.ActiveUser = new User { _id = userId };
            UserSessionPrefs.SecretKey = secretKey;
        }

        /// <summary>Runs ServicesManager.Initialize as GameInit.Start does, stepping frames until it completes.</summary>
        public void InitializeServices()
        {
            bool done = false;
            Services.Initialize(() => done = true);
            Assert.True(Engine.RunUntil(() => done, 1200));
        }

        /// <summary>Steps frames until every request queued so far has been answered.</summary>
        public void Settle()
        {
            bool answered = false;
            Services.OnlineService.HealthPing(response => answered = true, error => answered = true);
            Assert.True(Engine.RunUntil(() => answered, 1200));
        }

        private static GameObject Prefab<T>() where T : Component
        {
            var prefab = Engine.CreatePrefab(typeof(T).Name);
            SceneWiring.Wire(prefab.AddComponent<T>());
            return prefab;
        }

        public void Dispose()
        {
            Engine.Reset();
            UnityWebRequest.urlRedirects.Clear();
            Server.Dispose();
            PlayerPrefs.folder = null;
            Application.persistentDataPath = _persistentDataPath;
            _folder.Dispose();
        }
    }
}
