using System;
using OpenCvSharp;
using UnityEngine;

namespace PelvaNix.Tests.Capture
{
    /// <summary>
    /// Makes the camera's picture of a physical board as the board finder expects one: a dark board of
    /// 259 units with a 13x13 grid of 10.83-unit holes 15.53 units apart, each hole blank (dark) or
    /// holding a block of its palette colour, on a flat lighter table, turned by a few degrees.
    /// </summary>
    internal static class BoardPhoto
    {
        public const int Width = 640;
        public const int Height = 480;
        private const double PixelsPerUnit = 330 / 259.0;
        private const double GridHalf = 98.595;
        private const double Pitch = 15.53;
        private const double Hole = 10.83;

        /// <summary>
        /// colors[col, row] with row 0 at the bottom; the texture's rows run bottom-up as Unity's.
        /// </summary>
        public static Texture2D Make(BlockColor[,] colors, double degrees)
        {
            using var rgb = new Mat(Height, Width, MatType.CV_8UC3, new Scalar(175, 170, 160));
            if (colors != null)
            {
                Quad(rgb, -129.5, -129.5, 259, degrees, new Scalar(70, 70, 70));
                for (int row = 0; row < 13; row++)
                {
                    for (int col = 0; col < 13; col++)
                    {
                        double u = -GridHalf + col * Pitch, v = -GridHalf + row * Pitch;
                        Quad(rgb, u, v, Hole, degrees, new Scalar(12, 12, 12));
                        if (colors[col, row] != BlockColor.Blank)
                        {
                            Color32 c = ColorUtilities.blockRGB32[colors[col, row]];
                            Quad(rgb, u + 1.2, v + 1.2, Hole - 2.4, degrees, new Scalar(c.r, c.g, c.b));
                        }
                    }
                }
            }

            rgb.GetArray(out Vec3b[] pixels);
            var texture = new Texture2D(Width, Height, TextureFormat.RGBA32, false);
            texture.SetPixels32(Array.ConvertAll(pixels, p => new Color32(p.Item0, p.Item1, p.Item2, 255)));
            return texture;
        }

        /// <summary>
        /// Where a corner of the grid lies in the picture: du and dv are -1 or 1 (left/right,
        /// bottom/top).
        /// </summary>
        public static Vector2 GridCorner(int du, int dv, double degrees)
        {
            Point2d p = Place(du * GridHalf, dv * GridHalf, degrees);
            return new Vector2((float)p.X, (float)p.Y);
        }

        public static BlockColor[,] RandomBoard(int seed)
        {
            var random = new System.Random(seed);
            var board = new BlockColor[13, 13];
            for (int row = 0; row < 13; row++)
            {
                for (int col = 0; col < 13; col++)
                {
                    board[col, row] = (BlockColor)random.Next(0, 9);
                }
            }
            return board;
        }

        private static Point2d Place(double u, double v, double degrees)
        {
            double a = degrees * Math.PI / 180;
            return new Point2d(Width / 2 + PixelsPerUnit * (u * Math.Cos(a) - v * Math.Sin(a)), Height / 2 + PixelsPerUnit * (u * Math.Sin(a) + v * Math.Cos(a)));
        }

        private static void Quad(Mat image, double u, double v, double size, double degrees, Scalar color)
        {
            Point Corner(double du, double dv) => Place(u + du, v + dv, degrees).ToPoint();
            Cv2.FillConvexPoly(image, new[] { Corner(0, 0), Corner(size, 0), Corner(size, size), Corner(0, size) }, color, LineTypes.AntiAlias);
        }
    }
}
