/*
 * Drives the arcade screen end to end against the test server. Each test seeds shared games, lists
 * and records on Server, opens the arcade, then taps filters, views, buttons and the search field,
 * waiting through Shows and RunUntil for the grid or panels to settle. Results are checked both on
 * screen and in Server.Store, which the helpers at the end of the class read under its lock. The
 * tests cover browsing and paging, the info panel and the hand-off to play, favourites, reports,
 * unpublishing, empty searches, and what a visitor without a session gets.
 */
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.PlayAndShare;
using Xunit;
using Object = UnityEngine.Object;
using static PelvaNix.Tests.Arcade.ArcadeKit;
using Filter = PelvaNix.Bloxels.PlayAndShare.GameCategoryFilters.Type;

namespace PelvaNix.Tests.Arcade
{
    public sealed class ArcadeTests : ArcadeFixture
    {
        /// <summary>
        /// Titles run from "Game {from}" down to "Game {to}", newest first, as the Latest filter
        /// lists them. Games(45, 26) takes Range(26, 20), reverses it and yields "Game 45" through
        /// "Game 26", which is twenty titles.
        /// </summary>
        static string[] Games(int from, int to) => Enumerable.Range(to, from - to + 1).Reverse().Select(i => $"Game {i:00}").ToArray();

        [Fact]
        public void BrowsingByEachFilterBySearchAndPageByPage()
        {
            // The class code ROOM4 ties the user to the class-game record below, and the My Class
            // title checked later reflects it.
            string me = SignIn("maker", classCode: "ROOM4");
            Server.AddToList("featuredgames", ShareGame("Star", playCount: 1));
            Server.AddToList("eventgames", ShareGame("Pumpkin"));
            ShareGame("Atoms", tags: "science");
            ShareGame("Mine", ownerId: me);
            // A game record carrying the same class code; Classmate is shared from it, which is
            // why the My Class filter should show Classmate.
            Server.Add("game", "{\"_id\":\"class-game\",\"classroomCode\":\"ROOM4\"}");
            ShareGame("Classmate", gameId: "class-game");
            ShareGame("Popular", playCount: 99);
            // These are shared last, so the Latest filter lists them first. With the six games
            // above they make 51 shared games, which the pages below split 20, 20 and 11.
            for (int i = 1; i <= 45; i++) ShareGame($"Game {i:00}");

            OpenArcade();
            Assert.True(Shows("Star"));
            Assert.Equal("Featured Games", Arcade.Title.text);

            // Filters is indexed by the filter enum's value, so its buttons must stay in the
            // enum's order.
            void Choose(Filter filter) => Tap(Arcade.Filters[(int)filter]);
            Choose(Filter.MostPopular);
            // Only the first two places are checked: Popular (99 plays) must come before Star (1
            // play), and no other game gets a play count here.
            Assert.True(RunUntil(() => Arcade.Shown.Take(2).SequenceEqual(new[] { "Popular", "Star" })));
            Choose(Filter.MyGames);
            Assert.True(Shows("Mine"));
            Choose(Filter.MyClass);
            Assert.True(Shows("Classmate"));
            Assert.Equal("Games From Room 4", Arcade.Title.text);
            Choose(Filter.GamesByEvent);
            Assert.True(Shows("Pumpkin"));
            Choose(Filter.GamesByCategory);
            Assert.True(Shows("Atoms"));
            // The lower-case "pump" still finds "Pumpkin", so the title match ignores case.
            Arcade.Search.text = "pump";
            Assert.True(Shows("Pumpkin"));
            // An all-digit search is a lookup rather than a title match, and this one finds Star.
            Arcade.Search.text = "1020";
            Assert.True(Shows("Star"));

            Choose(Filter.Latest);
            Assert.True(Shows(Games(45, 26)));
            Tap(Arcade.Next);
            Assert.True(Shows(Games(25, 6)));
            Tap(Arcade.Next);
            // The last page holds the remaining 11: Game 05 to Game 01, then the six named games
            // in reverse order of sharing.
            Assert.True(Shows(Games(5, 1).Concat(new[] { "Popular", "Classmate", "Mine", "Atoms", "Pumpkin", "Star" }).ToArray()));
            // Previous walks back through the same pages in the same order.
            Tap(Arcade.Previous);
            Assert.True(Shows(Games(25, 6)));
            Tap(Arcade.Previous);
            Assert.True(Shows(Games(45, 26)));

            // This game is shared after the arcade opened, and its search text holds '+'
            // characters that must match as typed.
            ShareGame("C++ Quest");
            Arcade.Search.text = "C++";
            Assert.True(Shows("C++ Quest"));
        }

        [Fact]
        public void PlayInfoShowsASharedGameAndPlayHandsItToGameplay()
        {
            SignIn();
            // Put stores a game document, and its id becomes the shared game's gameId so that Play
            // has a real game to load. The returned castle is the shared game's id, used by the
            // featured list, the store read and the play meta below.
            string castle = ShareGame("Castle", playCount: 4, gameId: Put("Castle", "someone", BlankGame()));
            Server.AddToList("featuredgames", castle);
            // Gone points at a game id the server does not hold, so opening its info fails.
            Server.AddToList("featuredgames", ShareGame("Gone", gameId: "no-such-game"));
            OpenArcade();
            Assert.True(Shows("Castle", "Gone"));

            Tap(Arcade.View("Gone"));
            // The failed load shows as an alert, and the info panel stays closed.
            Assert.Contains(AlertTexts(), text => text.Contains("Not found"));
            Assert.False(Arcade.InfoContainer.activeSelf);

            Tap(Arcade.View("Castle"));
            Assert.True(RunUntil(() => Arcade.InfoContainer.activeSelf));
            Assert.Equal("Castle", Arcade.InfoTitle.text);
            // The play count of 4 given at sharing shows as "4 Plays".
            Assert.Equal("4 Plays", Arcade.InfoPlays.text);
            Tap(Arcade.PlayButton);
            // The cartridge's insert animation raises these events from its clip; no code does.
            Arcade.CartAnimation.Animation_OnStart();
            Arcade.CartAnimation.Animation_OnInsertCart();
            Arcade.CartAnimation.Animation_OnEnd();

            // Playing counts once on the server: 4 before, 5 after.
            Assert.True(RunUntilScene(SceneName.Gameplay));
            Assert.Equal(5, (int)Stored("sharedgame", castle, "playCount"));
            // The game and its shared-game meta reach gameplay through AppStateManager.
            Assert.Equal("Castle", AppStateManager.Instance.GetGameToPlay().title);
            Assert.Equal(castle, AppStateManager.Instance.GetMetaForPlay()._id);
        }

        [Fact]
        public void FavouritingReportingAndUnpublishing()
        {
            string me = SignIn();
            string castle = ShareGame("Castle", gameId: Put("Castle", "someone", BlankGame()));
            string mine = ShareGame("Mine", ownerId: me, gameId: Put("Mine", me, BlankGame()));
            Server.AddToList("featuredgames", castle);
            Server.AddToList("featuredgames", mine);
            OpenArcade();
            Assert.True(Shows("Castle", "Mine"));

            var heart = Arcade.View("Castle").Favorite;
            // Favouriting adds one entry to the user's list in the store, under the key
            // "favorites:" plus the user id.
            Tap(heart);
            Assert.True(RunUntil(() => Favourites(me).Length == 1));
            Tap(Arcade.Filters[(int)Filter.MyFavorites]);
            Assert.True(Shows("Castle"));
            Assert.True(RunUntil(() => heart.GetComponent<UnityEngine.UI.Image>().raycastTarget));
            // This tap uses the view from the My Favorites grid, not the earlier heart, and it
            // empties the list.
            Tap(Arcade.View("Castle").Favorite);
            Assert.True(RunUntil(() => Favourites(me).Length == 0));
            Tap(Arcade.Filters[(int)Filter.FeaturedGames]);
            Assert.True(Shows("Castle", "Mine"));

            Tap(Arcade.View("Castle"));
            Assert.True(RunUntil(() => Arcade.InfoContainer.activeSelf));
            // For someone else's game the unpublish row is hidden and reporting is offered.
            Assert.False(Arcade.UnpublishButton.transform.parent.gameObject.activeSelf);
            Tap(Arcade.ReportButton);
            // Send with no text: the single report checked below shows that this tap stored
            // nothing.
            Tap(Arcade.ReportSend);
            Arcade.ReportText.text = "Bad words";
            Tap(Arcade.ReportSend);
            Assert.True(RunUntil(() => Reports().Length > 0));
            // Exactly one report is stored, holding the typed comment.
            Assert.Equal(new[] { "Bad words" }, Reports());

            Tap(Arcade.CancelButton);
            Tap(Arcade.View("Mine"));
            Assert.True(RunUntil(() => Arcade.InfoContainer.activeSelf));
            // For the user's own game the report row is hidden instead, and unpublish is offered.
            Assert.False(Arcade.ReportButton.transform.parent.gameObject.activeSelf);
            Tap(Arcade.UnpublishButton);
            Tap(Arcade.UnpublishConfirm);
            // After unpublishing, the grid drops Mine and the server no longer holds its
            // shared-game record.
            Assert.True(Shows("Castle"));
            Assert.Null(Stored("sharedgame", mine, "_id"));
        }

        [Fact]
        public void UnpublishingAGameTheServerNoLongerHasShowsTheError()
        {
            string me = SignIn();
            string mine = ShareGame("Mine", ownerId: me, gameId: Put("Mine", me, BlankGame()));
            Server.AddToList("featuredgames", mine);
            OpenArcade();
            Assert.True(Shows("Mine"));

            Tap(Arcade.View("Mine"));
            Assert.True(RunUntil(() => Arcade.InfoContainer.activeSelf));
            // Unpublished meanwhile from another device.
            lock (Server.Store) { Server.Store.All("sharedgame").Clear(); }
            Tap(Arcade.UnpublishButton);
            Tap(Arcade.UnpublishConfirm);
            // The server's error text reaches the user as an alert.
            Assert.Contains(AlertTexts(), text => text.Contains("No such shared game"));
        }

        [Fact]
        public void SearchesThatCanMatchNothingShowNoResults()
        {
            SignIn();
            Server.AddToList("featuredgames", ShareGame("Star"));
            OpenArcade();
            Assert.True(Shows("Star"));

            // A digit-only search that finds nothing: the No Results panel shows, the grid is
            // empty and the title switches to Game Lookup.
            Arcade.Search.text = "9999";
            Assert.True(RunUntil(() => Arcade.NoResults.activeSelf));
            Assert.Empty(Arcade.Grid.Views);
            Assert.Equal("Game Lookup", Arcade.Title.text);
            // Choosing a filter leaves the lookup and lists games again.
            Tap(Arcade.Filters[(int)Filter.FeaturedGames]);
            Assert.True(Shows("Star"));
            // A text search with no match empties the grid the same way.
            Arcade.Search.text = "zebra";
            Assert.True(RunUntil(() => Arcade.NoResults.activeSelf));
            Assert.Empty(Arcade.Grid.Views);
        }

        [Fact]
        public void WithoutASessionFavouritingAndPublishingOpenTheLoginPrompt()
        {
            // There is no SignIn here, so no session exists.
            Server.AddToList("featuredgames", ShareGame("Star"));
            OpenArcade();
            Assert.True(Shows("Star"));
            // The login prompt is the user menu's _notLoggedInPanel child.
            var loginPrompt = Object.FindObjectOfType<EduUserMenu>().transform.Find("_notLoggedInPanel").gameObject;

            Tap(Arcade.View("Star").Favorite);
            Assert.True(loginPrompt.activeSelf);
            // The prompt is hidden again so that the Publish check below proves its own tap opened
            // it.
            loginPrompt.SetActive(false);
            Tap(Arcade.Publish);
            Assert.True(loginPrompt.activeSelf);
            // Publish opens the prompt instead of the library.
            Assert.False(Arcade.Library.Shown);
        }

        string[] Favourites(string userId)
        {
            // Server.Store is read under its lock, as every direct store access in this class is,
            // and ToArray copies the list while the lock is held.
            lock (Server.Store) { return Server.Store.ListOf("favorites:" + userId).ToArray(); }
        }

        string[] Reports()
        {
            // Returns the comment text of every stored report.
            lock (Server.Store) { return Server.Store.All("report").Select(report => (string)report["comment"]).ToArray(); }
        }
    }
}
