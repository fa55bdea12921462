// Stands in for Unity's UnityEngine.WebCamTexture and WebCamDevice: plain. There is no camera here:
// the host or a test sets the picture the device delivers (devicePicture, rows bottom-up as Unity's),
// and a playing WebCamTexture shows it, as a new frame every frame.
namespace UnityEngine
{
    public partial struct WebCamDevice
    {
        public WebCamDevice(string name, bool isFrontFacing)
        {
            this.name = name;
            this.isFrontFacing = isFrontFacing;
        }

        public string name { get; }
        public bool isFrontFacing { get; }
    }

    public sealed partial class WebCamTexture : Texture
    {
        /// <summary>What the device's camera sees; set by the host or a test.</summary>
        public static Texture2D devicePicture;

        public static WebCamDevice[] devices { get; set; } = { new WebCamDevice("Camera", false) };

        public WebCamTexture() : this(devices.Length > 0 ? devices[0].name : "") { }

        public WebCamTexture(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public bool didUpdateThisFrame => isPlaying && devicePicture != null;

        // Unity reports 16x16 until the camera has delivered a frame.
        public override int width { get => devicePicture != null ? devicePicture.width : 16; set { } }
        public override int height { get => devicePicture != null ? devicePicture.height : 16; set { } }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public Color32[] GetPixels32(Color32[] colors = null)
        {
            Color32[] picture = devicePicture.GetPixels32();
            if (colors == null)
            {
                return picture;
            }
            System.Array.Copy(picture, colors, picture.Length);
            return colors;
        }
    }
}
