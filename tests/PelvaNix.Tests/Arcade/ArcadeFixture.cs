// The set-up of the library, arcade and share flow tests: the app opened through the host's
// GameInit scene against the server stand-in, a signed-in maker, assets and shared games on the
// server, and the PlayAndShare and ShareFlow scenes built when they load.
using System.Linq;
using System.Text.Json.Nodes;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Tests.Start;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;
using Object = UnityEngine.Object;

namespace PelvaNix.Tests.Arcade
{
    public abstract class ArcadeFixture : GameInitFixture
    {
        internal PlayAndShareScene Arcade;
        internal ShareFlowScene Flow;

        protected ArcadeFixture()
        {
            StartServer();
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == SceneName.PlayAndShare.ToString()) Arcade = PlayAndShareScene.Build();
                if (scene.name == SceneName.ShareFlow.ToString()) Flow = ShareFlowScene.Build();
            };
        }

        /// <summary>
        /// A consumer with a live subscription, or a student of a classroom with one, signed in on
        /// the device as a login leaves it.
        /// </summary>
        protected string SignIn(string username = "maker", string classCode = null)
        {
            string id = Server.AddUser(username, username + "@example.com", "secret-pass", classCode == null ? "consumer" : "student");
            var role = UserSessionPrefs.UserRole.Consumer;
            string subscriber = id;
            if (classCode != null)
            {
                subscriber = Server.AddClassroom(classCode, "Room 4", id);
                UserSessionPrefs.SerializeClassroom(new Classroom { _id = subscriber, code = classCode, classname = "Room 4" });
                role = UserSessionPrefs.UserRole.Student;
            }
            Server.SetSubscription(subscriber, isExpired: false, daysRemaining: 30);
            var avatar = new Frame(new byte[13 * 13], Frame.DefaultPaletteLookup, 13, 13, 0.5f, 0.5f);
            StoreSession(role, new User { _id = id, username = username, email = username + "@example.com", avatar = avatar }, Server.OpenSession(id));
            return id;
        }

        /// <summary>Opens the app to Home, then the arcade as the nav menu's arcade button does.</summary>
        protected void OpenArcade()
        {
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            BloxelsSceneManager.Instance.GoTo(SceneName.PlayAndShare);
            Assert.True(RunUntilScene(SceneName.PlayAndShare));
        }

        /// <summary>The arcade's publish button, then the game picked in the library, as a user publishes.</summary>
        protected void PickGameToPublish(string title)
        {
            Flow = null;
            ArcadeKit.Tap(Arcade.Publish);
            Assert.True(RunUntil(() => Arcade.Library.Titles(AssetType.Game).Contains(title)));
            ArcadeKit.Tap(Arcade.Library.Cell(title));
            Assert.True(RunUntilScene(SceneName.ShareFlow));
        }

        static string _screenshot;
        int _shared;

        /// <summary>A blank 169x169 screenshot, as the share flow encodes one.</summary>
        protected static string Screenshot() => _screenshot ??= System.Convert.ToBase64String(new Texture2D(169, 169).EncodeToPNG());

        /// <summary>A shared game on the server, as publishing leaves it; returns its _id.</summary>
        protected string ShareGame(string title, string ownerId = "someone", int playCount = 0, string gameId = null, params string[] tags)
        {
            int n = _shared++;
            return Server.Add("sharedgame", new JsonObject
            {
                ["sharedGame"] = gameId ?? "game-" + title, ["author"] = ownerId, ["gameOwnerId"] = ownerId, ["title"] = title, ["status"] = "active",
                ["sharedGameScreenshot"] = new JsonObject { ["screenshot"] = Screenshot() }, ["playCount"] = playCount,
                ["tags"] = new JsonArray(tags.Select(tag => (JsonNode)tag).ToArray()), ["coordinate"] = new JsonArray(10 + n, 20), ["engineType"] = 0
            }.ToJsonString());
        }

        /// <summary>An asset saved on the server as its editor saves one; returns its _id.</summary>
        protected string Put(string title, string ownerId, Asset asset)
        {
            switch (asset)
            {
                case Decoration art:
                    return Server.Add("decoration", JsonUtility.ToJson(ServerAsset<Decoration>.Merge<ServerDecoration>(art, new DecorationMetaData(title, ownerId, "", 1, "active", art))));
                case Character hero:
                    return Server.Add("character", JsonUtility.ToJson(ServerAsset<Character>.Merge<ServerCharacter>(hero, new CharacterMetaData(title, ownerId, "", 1, "active", hero))));
                case Background background:
                    return Server.Add("background", JsonUtility.ToJson(ServerAsset<Background>.Merge<ServerBackground>(background, new BackgroundMetaData(title, ownerId, "", 1, "active", background))));
                default:
                    var game = (Game)asset;
                    return Server.Add("game", JsonUtility.ToJson(ServerAsset<Game>.Merge<ServerGame>(game, new GameMetaData(title, ownerId, "", 1, "active", new GameSettings(), game))));
            }
        }

        /// <summary>A game with a blank hero and background.</summary>
        protected static Game BlankGame() => new Game(BloxelsUtilities.CreateBlankCharacter(), BloxelsUtilities.CreateSolidBackground(0, 0));

        /// <summary>A field of a document the server keeps.</summary>
        protected JsonNode Stored(string collection, string id, string field)
        {
            lock (Server.Store) { return Server.Store.Find(collection, id)?[field]?.DeepClone(); }
        }

        /// <summary>The texts of the alert popup that is showing, once one is.</summary>
        protected static string[] AlertTexts()
        {
            UINotificationAlert alert = null;
            Assert.True(RunUntil(() => (alert = Object.FindObjectOfType<UINotificationAlert>()) != null && alert.gameObject.activeInHierarchy));
            return alert.GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text).ToArray();
        }

        /// <summary>Waits until the grid shows exactly these games.</summary>
        internal bool Shows(params string[] titles) => RunUntil(() => Arcade.Shown.SequenceEqual(titles));
    }
}
