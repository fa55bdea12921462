// Sound events in the editors: the older art editor's timeline buttons play through SoundManager's
// SFX player.
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using Xunit;
using BloxelsUtilities = PelvaNix.Bloxels.DataStructures.Utilities;

namespace PelvaNix.Tests.Editors
{
    public sealed class EditorSoundTests : EditorScene
    {
        [Fact]
        public void TheTimelinesButtonsPlayTheirSoundAndTheDeleteButtonItsSoundEvent()
        {
            // The clips and the events' sounds are what the SoundManager prefab's Inspector holds.
            var sound = SoundManager.Instance;
            sound.popB = AudioClip.Create("Pop", 4410, 1, 44100, false);
            sound.trash = AudioClip.Create("Trash", 4410, 1, 44100, false);
            var decoration = BloxelsUtilities.CreateBlankDecoration();
            var board = OpenOlderArtEditor(new DecorationMetaData(UserSessionPrefs.ActiveUser._id, decoration));
            var frames = board.transform.parent.Find("Timeline/Frames");
            TimelineFrame Current() => frames.GetComponentsInChildren<TimelineFrame>().Single(frame => frame.uiImageOutline.transform.localScale == Vector3.one);
            string[] Played() => sound.sfxPlayer.oneShots.Select(clip => clip.name).ToArray();

            Click(Current().uiButtonAddAfter);
            Assert.Equal(2, decoration.Frames.Length);
            Assert.Equal(new[] { "Pop" }, Played());

            // An event whose sound is none plays nothing.
            Click(Current().uiButtonDelete);
            Assert.Equal(new[] { "Pop" }, Played());
            Assert.Single(decoration.Frames);

            Click(Current().uiButtonAddAfter);
            sound.eventTrash = SoundClip.trash;
            Click(Current().uiButtonDelete);
            Assert.Equal(new[] { "Pop", "Pop", "Trash" }, Played());
            Assert.Single(decoration.Frames);
        }
    }
}
