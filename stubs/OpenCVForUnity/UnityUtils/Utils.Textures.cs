// Stands in for OpenCVForUnity's Utils (UnityUtils) texture conversions over OpenCvSharp: Unity's
// textures hold RGBA rows bottom-up; with flip (the default) the Mat is turned upright, as OpenCV
// images run top-down.
using OpenCvSharp;
using UnityEngine;
using Mat = OpenCVForUnity.CoreModule.Mat;

namespace OpenCVForUnity.UnityUtils
{
    public static partial class Utils
    {
        public static void texture2DToMat(Texture2D texture2D, Mat mat, bool flip = true, int flipCode = 0)
        {
            ColorsToMat(texture2D.GetPixels32(), texture2D.width, texture2D.height, mat, flip, flipCode);
        }

        public static void webCamTextureToMat(WebCamTexture webCamTexture, Mat mat, Color32[] bufferColors, bool flip = true, int flipCode = 0)
        {
            ColorsToMat(webCamTexture.GetPixels32(bufferColors), webCamTexture.width, webCamTexture.height, mat, flip, flipCode);
        }

        /// <summary>Writes the Mat (1, 3 or 4 channels of 8 bits) into the texture as RGBA.</summary>
        public static void matToTexture2D(Mat mat, Texture2D texture2D, bool flip = true, int flipCode = 0)
        {
            using var rgba = new OpenCvSharp.Mat();
            ColorConversionCodes? code = mat.channels() switch { 1 => ColorConversionCodes.GRAY2RGBA, 3 => ColorConversionCodes.RGB2RGBA, _ => null };
            if (code.HasValue)
            {
                Cv2.CvtColor(mat.m, rgba, code.Value);
            }
            else
            {
                mat.m.CopyTo(rgba);
            }
            if (flip)
            {
                Cv2.Flip(rgba, rgba, (FlipMode)flipCode);
            }

            var colors = new Color32[rgba.Rows * rgba.Cols];
            rgba.GetArray(out Vec4b[] pixels);
            for (int i = 0; i < pixels.Length; i++)
            {
                colors[i] = new Color32(pixels[i].Item0, pixels[i].Item1, pixels[i].Item2, pixels[i].Item3);
            }
            texture2D.SetPixels32(colors);
            texture2D.Apply();
        }

        private static void ColorsToMat(Color32[] colors, int width, int height, Mat mat, bool flip, int flipCode)
        {
            using var rgba = new OpenCvSharp.Mat(height, width, MatType.CV_8UC4);
            var pixels = new Vec4b[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                pixels[i] = new Vec4b(colors[i].r, colors[i].g, colors[i].b, colors[i].a);
            }
            rgba.SetArray(pixels);
            if (flip)
            {
                Cv2.Flip(rgba, rgba, (FlipMode)flipCode);
            }

            // OpenCVForUnity throws when the Mat's size differs from the texture's, but here
            // CvtColor and CopyTo reallocate mat.m to the texture's size instead.
            ColorConversionCodes? code = mat.channels() switch { 1 => ColorConversionCodes.RGBA2GRAY, 3 => ColorConversionCodes.RGBA2RGB, _ => null };
            if (code.HasValue)
            {
                Cv2.CvtColor(rgba, mat.m, code.Value);
            }
            else
            {
                rgba.CopyTo(mat.m);
            }
        }
    }
}
