/*
 * Drives the share flow from sign-in to publish against the fixture's server store, tapping
 * through each step as a user would. One test publishes a game, first failing because its record
 * is missing and then succeeding, and finds the button reading "Update" when the game is picked
 * again. The other checks that an untitled game, a repeated tag, selected tags and an early share
 * tap are held back. Every read or change of Server.Store is done under a lock on it.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.PlayAndShare;
using UnityEngine;
using Xunit;
using static PelvaNix.Tests.Arcade.ArcadeKit;

namespace PelvaNix.Tests.Arcade
{
    public sealed class ShareFlowTests : ArcadeFixture
    {
        [Fact]
        public void PublishingANewGameThenUpdatingIt()
        {
            string me = SignIn();
            string quest = Put("Quest", me, BlankGame());
            OpenArcade();
            PickGameToPublish("Quest");

            Assert.Equal("Quest", Flow.Title.text);
            // One tap per step value from GameTitle up to but not including Tags, so the tap count
            // follows the enum's order.
            for (var step = ShareFlowStep.GameTitle; step < ShareFlowStep.Tags; step++) Tap(Flow.CompleteButton);
            Assert.True(Flow.Menus.tagsMenu.gameObject.activeSelf);
            Tap(Flow.AddTag);
            Assert.Equal("Tag cannot be blank", Flow.TagError.text);
            Flow.NewTag.text = "space";
            Tap(Flow.AddTag);
            // Two more completes, the tags step then the test game step, lead to the
            // ready-to-launch menu.
            Tap(Flow.CompleteButton);
            Tap(Flow.CompleteButton);
            Assert.True(Flow.Menus.readyToLaunchMenu.gameObject.activeSelf);
            // Not yet shared, so the button is not in its update state.
            Assert.NotEqual("Update", Flow.ShareLabel.text);
            JsonObject game;
            // Takes the game's record out so the share fails; the same object is put back below,
            // and a second tap then succeeds.
            lock (Server.Store) Server.Store.All("game").Remove(game = Server.Store.Find("game", quest));
            Tap(Flow.Share);
            Assert.Contains(AlertTexts(), text => text.Contains("No such game"));
            lock (Server.Store) Server.Store.All("game").Add(game);
            Tap(Flow.Share);

            Assert.True(RunUntil(() => Flow.GameCode.text != ""));
            string shared;
            // Single also proves the failed attempt stored no shared game.
            lock (Server.Store) shared = (string)Server.Store.All("sharedgame").Single()["_id"];
            Assert.Equal(quest, (string)Stored("sharedgame", shared, "sharedGame"));
            Assert.Equal("maker", (string)Stored("sharedgame", shared, "author"));
            Assert.Equal(new[] { "space" }, Stored("sharedgame", shared, "tags").AsArray().Select(tag => (string)tag));
            var png = Convert.FromBase64String((string)Stored("sharedgame", shared, "sharedGameScreenshot")["screenshot"]);
            // The first four bytes of any PNG: 0x89 followed by "PNG".
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            var coordinate = Stored("sharedgame", shared, "coordinate").AsArray();
            // The game code is the two coordinate values joined together: a coordinate of [12, 7]
            // gives "127".
            Assert.Equal($"{coordinate[0]}{coordinate[1]}", Flow.GameCode.text);

            Tap(Flow.CompleteButton);
            Assert.True(RunUntilScene(SceneName.PlayAndShare));
            PickGameToPublish("Quest");
            Assert.True(RunUntil(() => Flow.ShareLabel.text == "Update"));
        }

        [Fact]
        public void TheFlowHoldsBackAnUntitledGameARepeatedTagAndAnEarlyShare()
        {
            string me = SignIn();
            Put("Untitled", me, BlankGame());
            OpenArcade();
            PickGameToPublish("Untitled");

            // An untitled game hides the complete button; setting the title shows it at once, with
            // no frame run.
            Assert.True(RunUntil(() => !Flow.CompleteButton.gameObject.activeSelf));
            Flow.Title.text = "Rocket";
            Assert.True(Flow.CompleteButton.gameObject.activeSelf);
            Tap(Flow.Share);
            for (var step = ShareFlowStep.GameTitle; step < ShareFlowStep.Tags; step++) Tap(Flow.CompleteButton);
            Flow.NewTag.text = "moon";
            Tap(Flow.AddTag);
            Flow.NewTag.text = "moon";
            Tap(Flow.AddTag);
            Assert.Equal("Tag already exists", Flow.TagError.text);
            Assert.Equal(new[] { "moon" }, Flow.Menus.tagsMenu.GetTags());
            Flow.NewTag.text = "star";
            Tap(Flow.AddTag);
            // GetComponentsInChildren skips inactive objects and keeps hierarchy order, so tags[0]
            // is "moon" and tags[1] is "star".
            var tags = Flow.Menus.GetComponentsInChildren<SearchTag>();
            // The taps toggle: after moon, star, moon only star is selected and the button is
            // hidden, and deselecting star shows it again.
            Tap(tags[0]);
            Tap(tags[1]);
            Tap(tags[0]);
            Assert.False(Flow.CompleteButton.gameObject.activeSelf);
            Tap(tags[1]);
            Assert.True(Flow.CompleteButton.gameObject.activeSelf);
            Engine.Step(60);
            // Sixty frames on, the early share tap still has created no shared game.
            lock (Server.Store) Assert.Empty(Server.Store.All("sharedgame"));
        }
    }
}
