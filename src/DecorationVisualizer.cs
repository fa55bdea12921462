/*
 * Plays a Decoration's frames as an animation in a 13 by 13 single-channel texture shown through a
 * RawImage that must carry a material. Init loads frame 0 and starts playback. Play and Stop
 * toggle the component's enabled flag, so Update only steps frames while playing, and Reset blanks
 * the texture and drops the data. Each step renders the next frame into the shared
 * _pixelDataBuffer and uploads that buffer to the texture.
 */
using UnityEngine; 
using UnityEngine.UI;
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels; 
using PelvaNix.Bloxels.DataStructures;
 
[RequireComponent(typeof(RawImage))]
public class DecorationVisualizer : MonoBehaviour {
    #region serialized field
    [SerializeField] private ByteArray _pixelDataBuffer;
    #endregion

    #region private vars 
    private byte[] _emptyBuffer;
    private RawImage _uiRawImage;
    private Decoration _data;
    private Texture2D _texture; 
    private float _timer;
    private int _currentFrameIndex;
    #endregion

    #region unity life cycle

    private void Awake()
    {
        _uiRawImage = GetComponent<RawImage>();

        if(_uiRawImage.material == null)
        {
            throw new MissingReferenceException("You need to add the color replacement material to the Raw Image");
        }

        // Alpha8 stores one byte per pixel, so a frame is 13 × 13 = 169 bytes, the same size as
        // _emptyBuffer; point filtering keeps blocks sharp when scaled.
        _texture = new Texture2D(13, 13, TextureFormat.Alpha8, false);
        _texture.filterMode = FilterMode.Point;
        _texture.wrapMode = TextureWrapMode.Clamp;
        _uiRawImage.texture = _texture;

        _emptyBuffer = new byte[13 * 13];

        // Reset also disables the component, so Update stays idle until Init or Play.
        Reset();
    }

    private void Update()
    {
        if (!gameObject.activeInHierarchy || _data == null || _data.Frames.Length == 0)
        {
            return;
        }

        // Advances once more than 1/FPS seconds have passed since the last swap; at 10 FPS that is
        // 0.1 s. With FPS 0 the interval is infinite and the frame never changes.
        if (_timer + (1.0f / _data.FPS) < Time.time)
        {
            // Wraps to 0 after the last frame; with 3 frames the sequence is 0, 1, 2, 0. Frame 0
            // is already shown when playback starts, so the first swap shows frame 1.
            _currentFrameIndex = (_currentFrameIndex + 1) % _data.Frames.Length;

            _data.Frames[_currentFrameIndex].GetRawTextureData(_pixelDataBuffer);

            _texture.LoadRawTextureData(_pixelDataBuffer);
            _texture.Apply();
            _timer = Time.time;
        }
    }

    #endregion

    #region public methods

    public void Init(Decoration decoration)
    {
        // Assigned before the check, so a rejected decoration still replaces the previous data.
        _data = decoration;

        if (_data == null || _data.Frames.Length == 0)
        {
            throw new System.ArgumentException("Cannot initialize a decoration visualizer with null data or 0 frames");
        }

        _data.Frames[0].GetRawTextureData(_pixelDataBuffer);

        _texture.LoadRawTextureData(_pixelDataBuffer);
        _texture.Apply();

        if(!enabled)
        {
            Play();
        }
        
    }

    public void Reset()
    {
        enabled = false;
        _data = null;
        _currentFrameIndex = 0;
        _timer = 0;
        _texture.LoadRawTextureData(_emptyBuffer);
        _texture.Apply();
    }

    public void Play()
    {
        if(_data == null)
        {
            return;
        }
        
        enabled = true;
        _timer = Time.time;
        _currentFrameIndex = 0;

        // Play still enables the component with no frames or FPS below 1; Update then either
        // returns early or never advances.
        if(_data.Frames.Length == 0 || _data.FPS < 1)
        {
            Debug.LogWarning("You're trying to animate something with 0 frames or 0 fps");
        }

    }

    public void Stop()
    {
        if(!enabled)
        {
            return;
        }

        // After stopping, frame 0 is shown again as a still image.
        enabled = false;
        _timer = Time.time;
        _currentFrameIndex = 0;

        if (_data.Frames.Length != 0)
        {
            _data.Frames[0].GetRawTextureData(_pixelDataBuffer);

            _texture.LoadRawTextureData(_pixelDataBuffer);
            _texture.Apply();
        }
    }

    #endregion

    
}
