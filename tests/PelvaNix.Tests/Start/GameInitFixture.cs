// The set-up and tear-down of the tests that open the app through the host's GameInit scene: the
// app's files in a fresh folder, no stored session, and, where a test starts it, the server
// stand-in on a free loopback port.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Host;
using ServerStandIn;

namespace PelvaNix.Tests.Start
{
    public abstract class GameInitFixture : IDisposable
    {
        static readonly WebServiceInfo Local = new WebServiceInfo(Protocol.HTTP, PelvaNix.Bloxels.EduWebservice.Environment.LOCAL);

        readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "pelvanix-tests-start-" + Guid.NewGuid().ToString("N"));
        readonly string _persistentDataPath = Application.persistentDataPath;
        readonly string _temporaryCachePath = Application.temporaryCachePath;

        protected WebServer Server { get; private set; }

        protected GameInitFixture()
        {
            Engine.Reset();
            GameInitScene.UseDataFolder(_dataFolder);
            PlayerPrefs.DeleteAll();
            UserSessionPrefs.Role = UserSessionPrefs.UserRole.None;
            UserSessionPrefs.ActiveUser = null;
            UserSessionPrefs.SecretKey = null;
            UserSessionPrefs.ClassCode = null;
            UserSessionPrefs.Classroom = null;
        }

        public void Dispose()
        {
            Engine.Reset();
            // The music bucket's tracks are statics, which outlive Engine.Reset as they outlive a
            // scene: the next app run (or a test without the app) starts with none, as a fresh start has.
            S3DataService.MusicTracks = null;
            S3DataService.FullTracks.Clear();
            S3DataService.CoverArt.Clear();
            UnityWebRequest.urlRedirects.Clear();
            DeviceManager.isChromebook = false;
            Server?.Dispose();
            Application.persistentDataPath = _persistentDataPath;
            Application.temporaryCachePath = _temporaryCachePath;
            Directory.Delete(_dataFolder, true);
        }

        /// <summary>
        /// The server stand-in on a free loopback port, answering for the code's LOCAL address, the
        /// music bucket and the error reports.
        /// </summary>
        protected WebServer StartServer()
        {
            Server = WebServer.Start(0);
            UnityWebRequest.urlRedirects["http://localhost:8080"] = Server.Url;
            return Server;
        }

        /// <summary>Leaves a session on the device as a login does.</summary>
        protected static void StoreSession(UserSessionPrefs.UserRole role, User user, string secretKey)
        {
            UserSessionPrefs.SerializeUserRole(role);
            UserSessionPrefs.SerializeUserSession(user);
            UserSessionPrefs.SerializeSecretKey(secretKey);
        }

        protected static void Open()
        {
            GameInitScene.Open(Local);
            if (UnityWebRequest.urlRedirects.ContainsKey("http://localhost:8080"))
            {
                UnityWebRequest.urlRedirects[S3DataService.BUCKET_ROOT] = UnityWebRequest.urlRedirects["http://localhost:8080"];
                UnityWebRequest.urlRedirects[GameInitScene.ErrorReportService] = UnityWebRequest.urlRedirects["http://localhost:8080"];
            }
        }

        protected static bool RunUntil(Func<bool> done) => Engine.RunUntil(done, 3000);

        protected static bool RunUntilScene(SceneName scene) => RunUntil(() => SceneManager.GetActiveScene().name == scene.ToString());
    }
}
