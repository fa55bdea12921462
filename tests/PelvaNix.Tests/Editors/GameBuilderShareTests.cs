// The game builder's map share: the map drawn to a PNG under the share folder, which the device's
// share sheet (the NativeShare stand-in, answering "not shared" at once) gets; the grey overlay goes.
using System.IO;
using System.Linq;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using UnityEngine;
using Xunit;

namespace PelvaNix.Tests.Editors
{
    public sealed class GameBuilderShareTests : GameBuilderScene
    {
        [Fact]
        public void TheMapIsSharedAsAPngOfTheGamesRoomsUnderTheShareFolder()
        {
            OpenBuilder();
            Click(ColorTool(BlockColor.Green));
            Tap(78, 88);
            // EditorMasterController.Initialize names the share folder; the builder's set-up leaves
            // that start out.
            EditorMasterController.ShareDirectory = Application.persistentDataPath + "/Share";

            // The publishing settings' share button stays hidden as the code sets it
            // (_hideShareButton): this is the share action it would call.
            Builder.OnShareGameMap();
            Engine.Step(1);

            var share = Assert.Single(NativeShare.shares);
            string path = EditorMasterController.ShareDirectory + "/" + Builder.GameState.gameMetaData.title + "-Map.png";
            Assert.Equal(new[] { path }, share.files);
            Assert.Equal("Check out my Bloxels Game Map!", share.title);
            Assert.Null(Object.FindObjectOfType<GrayOverlay>());
            var map = new Texture2D(2, 2);
            Assert.True(map.LoadImage(File.ReadAllBytes(path)));
            Assert.Equal((2197, 2197), (map.width, map.height));
            Color32 green = ColorUtilities.AllPaletteColors[(int)BlockColor.Green];
            Assert.Equal(green, map.GetPixels32()[(88 * 13 + 6) * 2197 + 78 * 13 + 6]);
        }
    }
}
