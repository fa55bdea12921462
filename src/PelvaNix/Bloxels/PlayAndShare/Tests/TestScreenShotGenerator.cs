/*
 * Debug display that builds a play-and-share screenshot of the editor's current game when C is
 * pressed while S is held. Start sets up a point-filtered Alpha8 texture of 13 pixels per cell;
 * the default 13 by 7 span gives 169 by 91. The screenshot begins at the player start coordinate
 * plus _startPosOffset. If no game is open, it logs an error and skips the frame.
 */
using PelvaNix;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare.Tests
{
    [RequireComponent(typeof(RawImage))]
    public class TestScreenShotGenerator : MonoBehaviour
    {
        [SerializeField] IntPoint2D _cellSpan = new IntPoint2D(13, 7);
        [SerializeField] IntPoint2D _startPosOffset;
        [SerializeField] ByteArray _frameByteBuffer;
        [SerializeField] Material _colorReplacementMaterial;

        Texture2D _texture;
        RawImage _display;

        void Start ()
        {
            _display = GetComponent<RawImage>();
            _display.material = _colorReplacementMaterial;
            _texture = new Texture2D(_cellSpan.x * 13, _cellSpan.y * 13, TextureFormat.Alpha8, false);
            _texture.filterMode = FilterMode.Point;
            _display.texture = _texture;
        }

        void Update ()
        {
            if (Input.GetKey(KeyCode.S) && Input.GetKeyDown(KeyCode.C))
            {
                Game currentGame = EditorState.Instance.CurrentGame;
                if (currentGame == null)
                {
                    Debug.LogError("No current game set in EditorState");
                    return;
                }
                byte[] bytes = GameExtensions.CreatePlayAndShareScreenshot(currentGame, _frameByteBuffer, _cellSpan, currentGame.playerStartCoordinate + _startPosOffset);
                _texture.LoadImage(bytes);
                _texture.Apply();
                // LoadImage resizes the texture to the decoded image, so the display is sized from
                // the texture after loading.
                _display.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _texture.width);
                _display.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _texture.height);
            }
        }
    }
}
