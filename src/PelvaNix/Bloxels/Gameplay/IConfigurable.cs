/*
 * Reads and sets a single byte intensity, so values span 0 to 255.
 */
namespace PelvaNix.Bloxels.Gameplay
{
    public interface IConfigurable
    {
        byte Intensity { get; }
        void SetIntensity(byte intensity);
    }
}
