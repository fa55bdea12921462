// The music library as the share flow's settings step opens it, over the tracks the app loads from
// the music bucket (the server stand-in's four placeholder tracks).
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.PlayAndShare;
using TMPro;
using Xunit;
using static PelvaNix.Tests.Arcade.ArcadeKit;

namespace PelvaNix.Tests.Arcade
{
    public sealed class MusicLibraryTests : ArcadeFixture
    {
        [Fact]
        public void TheLibraryListsTheBucketsTracksPreviewsOneAndGivesTheChosenOneToTheShareFlow()
        {
            string quest = Put("Quest", SignIn(), BlankGame());
            OpenArcade();
            // The four tracks must have loaded before the share flow opens its music panel.
            Assert.True(RunUntil(() => S3DataService.FullTracks.Count == 4 && S3DataService.FullTracks.All(clip => clip != null)));
            PickGameToPublish("Quest");
            // One tap of Complete per step, from GameTitle up to the step before Settings, leaves
            // the flow on Settings.
            for (var step = ShareFlowStep.GameTitle; step < ShareFlowStep.Settings; step++) Tap(Flow.CompleteButton);

            Tap(Flow.EditMusic);
            Assert.True(Flow.MusicPanel.activeSelf);
            var tracks = Flow.MusicTracks.GetComponentsInChildren<MusicLibraryItem>();
            Assert.Equal(new[] { "Placeholder Track 1", "Placeholder Track 2", "Placeholder Track 3", "Placeholder Track 4" },
                tracks.Select(track => track.GetComponentInChildren<TextMeshProUGUI>().text));

            var third = tracks[2];
            Tap(third.transform.Find("Preview").GetComponent<UIInteractable>());
            // Preview plays the third full track through the music player.
            Assert.Same(S3DataService.FullTracks[2], SoundManager.Instance.musicPlayer.clip);
            Tap(third.transform.Find("Select").GetComponent<UIInteractable>());

            Assert.Same(third.TrackInfo.sprite, Flow.MusicCover.sprite);
            Assert.NotNull(Flow.MusicCover.sprite);
            // GlobalMusic holds the zero-based index, so the third track is 2.
            Assert.Equal(2, AppStateManager.Instance.GetGameToPublish().settings.GlobalMusic);
            Assert.True(RunUntil(() => !Flow.MusicPanel.activeSelf));
            // The choice reaches the stored game only after a while, so the test polls for it.
            Assert.True(RunUntil(() => (int?)Stored("game", quest, "music") == 2));
        }
    }
}
