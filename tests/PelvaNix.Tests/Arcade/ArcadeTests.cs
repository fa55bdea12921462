using System.Linq;
using PelvaNix.Bloxels.PlayAndShare;
using Xunit;
using static PelvaNix.Tests.Arcade.ArcadeKit;
using Filter = PelvaNix.Bloxels.PlayAndShare.GameCategoryFilters.Type;

namespace PelvaNix.Tests.Arcade
{
    public sealed class ArcadeTests : ArcadeFixture
    {
        static string[] Games(int from, int to) => Enumerable.Range(to, from - to + 1).Reverse().Select(i => $"Game {i:00}").ToArray();

        [Fact]
        public void BrowsingByEachFilterBySearchAndPageByPage()
        {
            string me = SignIn("maker", classCode: "ROOM4");
            Server.AddToList("featuredgames", ShareGame("Star", playCount: 1));
            Server.AddToList("eventgames", ShareGame("Pumpkin"));
            ShareGame("Atoms", tags: "science");
            ShareGame("Mine", ownerId: me);
            Server.Add("game", "{\"_id\":\"class-game\",\"classroomCode\":\"ROOM4\"}");
            ShareGame("Classmate", gameId: "class-game");
            ShareGame("Popular", playCount: 99);
            for (int i = 1; i <= 45; i++) ShareGame($"Game {i:00}");

            OpenArcade();
            Assert.True(Shows("Star"));
            Assert.Equal("Featured Games", Arcade.Title.text);

            void Choose(Filter filter) => Tap(Arcade.Filters[(int)filter]);
            Choose(Filter.MostPopular);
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
            Arcade.Search.text = "pump";
            Assert.True(Shows("Pumpkin"));
            Arcade.Search.text = "1020";
            Assert.True(Shows("Star"));

            Choose(Filter.Latest);
            Assert.True(Shows(Games(45, 26)));
            Tap(Arcade.Next);
            Assert.True(Shows(Games(25, 6)));
            Tap(Arcade.Next);
            Assert.True(Shows(Games(5, 1).Concat(new[] { "Popular", "Classmate", "Mine", "Atoms", "Pumpkin", "Star" }).ToArray()));
            Tap(Arcade.Previous);
            Assert.True(Shows(Games(25, 6)));
            Tap(Arcade.Previous);
            Assert.True(Shows(Games(45, 26)));
        }
    }
}
