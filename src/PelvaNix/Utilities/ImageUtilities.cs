/*
 * Enlarges a texture in place by an integer factor with nearest-neighbour sampling. The texture is
 * copied to a 4-channel 8-bit OpenCV Mat and resized, then copied back once the texture is
 * reinitialized to the new size. A 64×32 texture with factor 3 becomes 192×96; factors of 1 or
 * less leave it unchanged.
 */
using OpenCVForUnity.CoreModule;
using OpenCVForUnity.ImgprocModule;
using OpenCVForUnity.UnityUtils;

using UnityEngine;

namespace PelvaNix.Utilities
{
    public static class ImageUtilities
    {
        public static Texture2D UpscaleTexture;

        public static void Upscale(this Texture2D textureBuffer, int scaleFactor)
        {
            if (scaleFactor <= 1) return;

            int newWidth = textureBuffer.width * scaleFactor;
            int newHeight = textureBuffer.height * scaleFactor;

            Mat src = new Mat(textureBuffer.height, textureBuffer.width, CvType.CV_8UC4);

            Utils.texture2DToMat(textureBuffer, src);

            Mat dst = new Mat(newHeight, newWidth, CvType.CV_8UC4);

            Imgproc.resize(src, dst, new Size(newWidth, newHeight), 0, 0, Imgproc.INTER_NEAREST);

            textureBuffer.Reinitialize(newWidth, newHeight);

            Utils.matToTexture2D(dst, textureBuffer);
        }
    }
}
