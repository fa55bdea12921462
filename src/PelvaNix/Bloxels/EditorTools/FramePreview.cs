/*
 * Forwards a frame's width and height, and then its color bytes, to a serialized
 * ColorRenderingSurface, adding no logic of its own.
 */
using UnityEngine;
using PelvaNix.Bloxels.Library;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class FramePreview : MonoBehaviour
    {
        [SerializeField] private ColorRenderingSurface _drawingRenderer;

        public void Initialize(int width, int height)
        {
            _drawingRenderer.Initialize(width, height);
        }

        public void UpdateDisplay(byte[] colors)
        {
            _drawingRenderer.SetImage(colors);
        }
    }
}
