// Stands in for OpenCVForUnity's ImgcodecsModule over OpenCvSharp. The scripts import the namespace
// and call none of its members.
namespace OpenCVForUnity.ImgcodecsModule
{
    public static class Imgcodecs
    {
    }
}
