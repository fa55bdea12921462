// Sound through SoundManager, the app's shared player: music at the start and a button's press
// sound (the editors' sound events are in Editors/EditorSoundTests).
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
        public void TheStartsMusicPlaysAtTheStoredVolumeAndAButtonsPressSoundReachesTheSfxPlayer()
        {
            PrefsManager.PreferredMusicVolume = "0.25";
            Open();
            // The editor music is what the SoundManager prefab's Inspector holds.
            var sound = SoundManager.Instance;
            sound.editorMusic = Clip("Editor");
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
        }
    }
}
