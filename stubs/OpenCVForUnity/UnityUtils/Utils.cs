// Stands in for OpenCVForUnity's Utils (UnityUtils) over OpenCvSharp: copies between Mats, arrays and
// Unity textures (the Unity stand-in's Texture2D is a CPU pixel buffer).
using System.Numerics;
using OpenCVForUnity.CoreModule;

namespace OpenCVForUnity.UnityUtils
{
    public static partial class Utils
    {
        /// <summary>Copies the Mat's elements, in row order, into the array (as many as fit).</summary>
        public static void copyFromMat<T>(Mat mat, T[] array) where T : unmanaged, INumber<T>
        {
            mat.Transfer(0, 0, array, false);
        }
    }
}
