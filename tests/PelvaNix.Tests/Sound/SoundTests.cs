// Sound through SoundManager, the app's shared player: music at the start, a button's sound and the
// art timeline's delete button, which plays a sound event.
using PelvaNix.Bloxels;
using PelvaNix.Tests.Start;
using PelvaNix.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.SceneKit;
using static PelvaNix.Tests.UI.UiTestKit;

namespace PelvaNix.Tests.Sound
{
    public sealed class SoundTests : GameInitFixture
    {
        static AudioClip Clip(string name) => AudioClip.Create(name, 44100 * 60, 1, 44100, false);

        [Fact]
        public void MusicPlaysAtTheStoredVolumeAndButtonSoundsAndSoundEventsReachTheSfxPlayer()
        {
            PrefsManager.PreferredMusicVolume = "0.25";
            Open();
            // The clips and the events' sounds are what the SoundManager prefab's Inspector holds.
            var sound = SoundManager.Instance;
            sound.editorMusic = Clip("Editor");
            sound.trash = Clip("Trash");
            Assert.True(RunUntilScene(SceneName.Home));

            Assert.Same(sound.editorMusic, sound.musicPlayer.clip);
            Assert.True(sound.musicPlayer.isPlaying);
            Assert.Equal(0.25f, sound.musicPlayer.volume);

            var button = UiObject("Button", null, false);
            button.AddComponent<Button>();
            var press = Add<ButtonPressSFX>(button, ("_pressSfx", Clip("Press")));
            button.SetActive(true);
            press.OnPointerClick(Pointer());
            Assert.Equal(new[] { "Press" }, sound.sfxPlayer.oneShots.ConvertAll(clip => clip.name));

            // The old art timeline's frame as AnimationTimeline.Build makes it: its controller is
            // set in code; the timeline here has no frames, so deleting keeps it as it is.
            var timelineObject = UiObject("AnimationTimeline", null, false);
            var timeline = Add<AnimationTimeline>(timelineObject, ("_scrollRect", timelineObject.AddComponent<ScrollRect>()),
                ("_framesContainer", UiObject("Frames", timelineObject.transform).GetComponent<RectTransform>()));
            timelineObject.SetActive(true);
            var frameObject = UiObject("TimelineFrame", null, false);
            var frame = Add<TimelineFrame>(frameObject, ("_uiRawImage", frameObject.AddComponent<RawImage>()));
            frame.uiButtonDelete = UiObject("Delete", frameObject.transform).AddComponent<UIButton>();
            frame.uiButtonAddBefore = UiObject("AddBefore", frameObject.transform).AddComponent<UIButton>();
            frame.uiButtonAddAfter = UiObject("AddAfter", frameObject.transform).AddComponent<UIButton>();
            frame.uiImageOutline = UiObject("Outline", frameObject.transform).AddComponent<Image>();
            frame.controller = timeline;
            frameObject.SetActive(true);

            // An event whose sound is none plays nothing.
            frame.uiButtonDelete.OnPointerClick(Pointer());
            Assert.Single(sound.sfxPlayer.oneShots);
            sound.eventTrash = SoundClip.trash;
            frame.uiButtonDelete.OnPointerClick(Pointer());
            Assert.Equal(new[] { "Press", "Trash" }, sound.sfxPlayer.oneShots.ConvertAll(clip => clip.name));
        }
    }
}
