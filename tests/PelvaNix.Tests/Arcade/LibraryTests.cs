/*
 * Tests of the library overlay over assets put on the server for the signed-in user or a guest:
 * listing by category and search, opening an asset and saving an edit, and a guest's asset kept
 * offline. OpenLibrary must run first, since it loads Home and builds the scene that Lists and
 * Cell read through _library. The open callback given to ShowWithDetailsPanel or Create fills
 * _opened, and the tests wait on it. A test clears _opened before it waits for a second open, so
 * the wait cannot pass on the first one.
 */
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.Library;
using UnityEngine;
using Xunit;
using static PelvaNix.Tests.Arcade.ArcadeKit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Arcade
{
    public sealed class LibraryTests : ArcadeFixture
    {
        /// <summary>
        /// Null until OpenLibrary builds the overlay; every helper that reads titles or cells
        /// depends on it.
        /// </summary>
        LibraryScene _library;
        /// <summary>
        /// Set by the open callback; a test reads it once RunUntil sees it non-null.
        /// </summary>
        IAssetMetaData _opened;

        /// <summary>Home, then the library overlay opened as the editors' splash panel opens it.</summary>
        void OpenLibrary()
        {
            Open();
            Assert.True(RunUntilScene(SceneName.Home));
            // Built with no parent and no update loop, so the overlay stands on its own with a
            // loop of its own.
            _library = LibraryScene.Build();
            ShowLibrary();
        }

        /// <summary>
        /// Passing LibraryOverlay.CurrentCategory keeps the category already selected when the
        /// overlay is shown again.
        /// </summary>
        void ShowLibrary() => LibraryOverlay.ShowWithDetailsPanel(AssetType.All, meta => _opened = meta, null, LibraryOverlay.CurrentCategory);

        /// <summary>
        /// Waits until all four sections show exactly these titles in this order. SequenceEqual is
        /// order-sensitive, so the art section in the first test expects Dog before Cat, the
        /// reverse of the order they were put in.
        /// </summary>
        bool Lists(string[] games, string[] characters, string[] art, string[] backgrounds) => RunUntil(() =>
            _library.Titles(AssetType.Game).SequenceEqual(games) && _library.Titles(AssetType.Character).SequenceEqual(characters)
            && _library.Titles(AssetType.Decoration).SequenceEqual(art) && _library.Titles(AssetType.Background).SequenceEqual(backgrounds));

        /// <summary>
        /// The expectation for a section that shows nothing.
        /// </summary>
        static readonly string[] None = new string[0];

        [Fact]
        public void LibraryListsPacksAndTheUsersAssetsByCategoryAndSearch()
        {
            string me = SignIn();
            Put("Cat", me, BloxelsUtilities.CreateBlankDecoration());
            Put("Dog", me, BloxelsUtilities.CreateBlankDecoration());
            Put("Hero", me, BloxelsUtilities.CreateBlankCharacter());
            Put("Sky", me, BloxelsUtilities.CreateSolidBackground(0, 0));
            Put("Quest", me, BlankGame());
            // Owned by another user, so it can show up only through the pack below, never under My
            // Stuff.
            string tree = Put("Tree", "someone", BloxelsUtilities.CreateBlankDecoration());
            // A blank 169×169 frame serialized as the pack's cover; the pack "Space" lists only
            // the Tree decoration.
            string cover = JsonUtility.ToJson(new Frame(new byte[169 * 169], Frame.DefaultPaletteLookup, 169, 169, 0.5f, 0.5f));
            Server.Add("assetpack", "{\"title\":\"Space\",\"status\":\"active\",\"engineType\":0,\"cover\":" + cover + ",\"decorations\":[\"" + tree + "\"]}");

            OpenLibrary();

            // My Stuff holds the five assets owned by this user, one or two per section; Tree is
            // absent.
            Assert.True(Lists(new[] { "Quest" }, new[] { "Hero" }, new[] { "Dog", "Cat" }, new[] { "Sky" }));
            // The lowercase "do" still finds "Dog", so the match ignores case.
            _library.Search.text = "do";
            Assert.True(Lists(None, None, new[] { "Dog" }, None));
            _library.Search.text = "zebra";
            Assert.True(Lists(None, None, None, None));
            // Index 2 is Asset Packs. The search text is still "zebra", yet the pack's Tree shows.
            Tap(_library.Categories[2]);
            Assert.True(Lists(None, None, new[] { "Tree" }, None));
            Assert.Equal("Space", _library.Packs.options.Single().text);
        }

        [Fact]
        public void OpeningAnAssetDownloadsItAndItsEditIsSavedAfterTheQuietTime()
        {
            string me = SignIn();
            string cat = Put("Cat", me, BloxelsUtilities.CreateBlankDecoration());
            string gone = Put("Gone", me, BloxelsUtilities.CreateBlankDecoration());
            OpenLibrary();
            // Gone was put after Cat and is listed first.
            Assert.True(Lists(None, None, new[] { "Gone", "Cat" }, None));

            Tap(_library.Cell("Cat"));
            Assert.Equal("Cat", _library.DetailsTitle.text);
            // Open leads to the callback that fills _opened with the downloaded asset.
            Tap(_library.Open);
            Assert.True(RunUntil(() => _opened != null));
            Assert.Equal(cat, _opened.ServerId);
            // What the art editor does with an edit: the asset changes and is saved.
            _opened.Title = "Black Cat";
            ((DecorationMetaData)_opened).asset.Frames[0].blockColors[0] = (byte)BlockColor.Red;
            AssetManager.Instance.Save(_opened);
            // After 45 steps the stored title is still the old one; it changes only later, so the
            // save waits out a quiet time first.
            Engine.Step(45);
            Assert.Equal("Cat", (string)Stored("decoration", cat, "title"));
            Assert.True(RunUntil(() => (string)Stored("decoration", cat, "title") == "Black Cat"));
            Assert.Equal((int)BlockColor.Red, (int)Stored("decoration", cat, "frames")[0]["blockColors"][0]);

            ShowLibrary();
            Assert.True(Lists(None, None, new[] { "Gone", "Black Cat" }, None));
            // Deleted elsewhere (another device) while the library shows it.
            lock (Server.Store) Server.Store.All("decoration").RemoveAll(doc => (string)doc["_id"] == gone);
            Tap(_library.Cell("Gone"));
            Tap(_library.Open);
            // Opening the deleted asset raises an alert that names its type and id.
            Assert.Contains(AlertTexts(), text => text.StartsWith("There was a problem getting Decoration " + gone));
        }

        [Fact]
        public void AGuestsNewAssetIsKeptOnDiskAndOpensFromTheLibrary()
        {
            UserSessionPrefs.SerializeUserRole(UserSessionPrefs.UserRole.Guest);
            UserSessionPrefs.SerializeUserSession(User.CreateGuest("guest", UserSessionPrefs.GUEST_USERNAME, UserSessionPrefs.GUEST_EMAIL, null));
            var art = BloxelsUtilities.CreateBlankDecoration();
            art.Frames[0].blockColors[5] = (byte)BlockColor.Blue;
            OpenLibrary();
            Assert.Same(ServicesManager.Instance.OfflineService, ServicesManager.Instance.DataService);

            AssetManager.Instance.Create(art, meta => _opened = meta);
            Assert.True(RunUntil(() => _opened != null));
            // Cleared so that the later wait sees the open from the library, not the create.
            _opened = null;
            // The new asset is listed only after the content reloads.
            LibraryOverlay.ReloadContent();
            Assert.True(Lists(None, None, new[] { "Untitled" }, None));
            Tap(_library.Cell("Untitled"));
            Tap(_library.Open);

            Assert.True(RunUntil(() => _opened != null));
            // The blue block set before the create comes back, so the asset was read back with its
            // contents.
            Assert.Equal((byte)BlockColor.Blue, ((DecorationMetaData)_opened).asset.Frames[0].blockColors[5]);
        }
    }
}
