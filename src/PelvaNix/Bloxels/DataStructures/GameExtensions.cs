using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    public static class GameExtensions
    {
        /// <summary>
        /// A PNG of cellSpan cells of the game around the centre cell, 13 pixels a cell.
        /// frameBuffer is scratch for one 13 by 13 frame; a texture passed in is reused.
        /// </summary>
        public static byte[] CreatePlayAndShareScreenshot(this Game game, byte[] frameBuffer, IntPoint2D cellSpan, IntPoint2D center, Texture2D texture = null)
        {
            int width = cellSpan.x * Game.ROOM_SPAN;
            int height = cellSpan.y * Game.ROOM_SPAN;
            var firstCell = new IntPoint2D(center.x - cellSpan.x / 2, center.y - cellSpan.y / 2);

            var indices = new byte[width * height];
            game.RenderRegion(firstCell, cellSpan.x, cellSpan.y, frameBuffer, indices);

            var colors = new Color32[indices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                colors[i] = ColorUtilities.AllPaletteColors[indices[i]];
            }

            if (texture == null || texture.width != width || texture.height != height)
            {
                texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            }
            texture.SetPixels32(colors);
            texture.Apply();

            return texture.EncodeToPNG();
        }

        /// <summary>
        /// The default game with a captured board (13 by 13 block colours) as its middle room:
        /// every coloured cell becomes a block of that colour with its default art and config.
        /// </summary>
        public static Game CreateDefaultGameFromCapture(byte[] blockColors)
        {
            var game = Utilities.CreateDefaultGame();
            var corner = Game.CenterCoordinate.SnapToGridBottomLeft(Game.ROOM_SPAN);

            for (int y = 0; y < Game.ROOM_SPAN; y++)
            {
                for (int x = 0; x < Game.ROOM_SPAN; x++)
                {
                    byte color = blockColors[ArrayUtilities.GetOneDimensionalIndex(x, y, Game.ROOM_SPAN)];
                    var location = new IntPoint2D(corner.x + x, corner.y + y);

                    game.SetBlockAtLocation(location, color == (byte)BlockColor.Blank
                        ? null
                        : new Block(color, DefaultAssets.Instance.Decorations[color], ConfigData.Create(color, 0), null));
                }
            }

            return game;
        }
    }
}
