// Sharing a game from the arcade's info screen: the device's share sheet (the NativeShare stand-in,
// which answers "not shared" at once) gets the game's arcade link, and the grey overlay goes.
using System.Linq;
using PelvaNix.Bloxels;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using static PelvaNix.Tests.Arcade.ArcadeKit;

namespace PelvaNix.Tests.Arcade
{
    public sealed class ArcadeShareTests : ArcadeFixture
    {
        [Fact]
        public void AGameSharedFromTheInfoScreenGivesTheShareSheetItsArcadeLink()
        {
            SignIn();
            Server.AddToList("featuredgames", ShareGame("Castle", gameId: Put("Castle", "someone", BlankGame())));
            OpenArcade();
            Assert.True(Shows("Castle"));
            Tap(Arcade.View("Castle"));
            Assert.True(RunUntil(() => Arcade.InfoContainer.activeSelf));

            Tap(Arcade.ShareButton);
            Engine.Step(1);

            var share = Assert.Single(NativeShare.shares);
            Assert.Equal("https://arcade.example/1020", share.url);
            Assert.StartsWith("Castle is cool on the Bloxels Arcade", share.text);
            Assert.Contains("\n\nhttps://arcade.example/1020\n\n", share.text);
            Assert.Contains("enter game id 1020 in the arcade search", share.text);
            Assert.Null(Object.FindObjectOfType<GrayOverlay>());
            var report = Analytics.events.Last(e => e.name == "Share").data;
            Assert.Equal(new object[] { "ArcadeInfoScreen", "NotShared" }, new[] { report["Share Type"], report["Share Result"] });
        }
    }
}
