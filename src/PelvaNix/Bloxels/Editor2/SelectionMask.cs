/*
 * Builds a 41 by 41 texture used as a SpriteMask and marks selected grid cells in it as white
 * texels, so only those cells show through the mask. The first cell activated after a Disable
 * becomes the anchor: the mask sprite is moved there and the anchor maps to texel (20, 20), the
 * texture center. Each later cell is written at its offset from that anchor, so the selection can
 * reach 20 cells out in each direction. Disable clears every texel and hides the mask, so the next
 * activation picks a new anchor.
 */
using UnityEngine;
using DG.Tweening;

using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
    public class SelectionMask : MonoBehaviour
    {
        /// <summary>
        /// The mask object's own active flag is the only record of whether an anchor is set.
        /// </summary>
        public bool IsActive => _maskRenderer.gameObject.activeSelf;

        /// <summary>
        /// Grid cell that maps to the texture center; only valid while IsActive is true.
        /// </summary>
        IntPoint2D _anchorLocation;
        IntPoint2D _localCenterLocation;

        [SerializeField] SpriteMask _maskRenderer = default;

        Texture2D _maskTexture;

        void Awake()
        {
            // Point filtering, clamping and one pixel per unit in the sprite below make each texel
            // cover exactly one grid cell with hard edges.
            _maskTexture = new Texture2D(41, 41, TextureFormat.ARGB32, false);
            _maskTexture.filterMode = FilterMode.Point;
            _maskTexture.wrapMode = TextureWrapMode.Clamp;

            // Runs before _localCenterLocation is computed, since clearing needs only the texture
            // size.
            ClearMask();

            // For a 41 texel side this gives (20, 20).
            _localCenterLocation = new IntPoint2D(
                Mathf.FloorToInt(_maskTexture.width * 0.5f),
                Mathf.FloorToInt(_maskTexture.height * 0.5f)
            );

            // With a center pivot the sprite's origin sits at 20.5 texels, the middle of texel 20,
            // so placing it at a cell plus the 0.5 offsets lines texel 20 up with that cell.
            _maskRenderer.sprite = Sprite.Create(
                _maskTexture,
                new Rect(
                    0,
                    0,
                    _maskTexture.width,
                    _maskTexture.height
                ),
                new Vector2(0.5f, 0.5f),
                1
            );
        }

        public void ClearMask()
        {
            Color32[] _pixels = new Color32[_maskTexture.width * _maskTexture.height];
            for (int i = 0; i < _pixels.Length; i++)
                _pixels[i] = new Color32(1, 1, 1, 0); // cannot be 0,0,0 since alphaIsTransparency can affect alpha value

            _maskTexture.SetPixels32(_pixels);
            // Apply uploads the whole cleared texture at once rather than per pixel.
            _maskTexture.Apply();
        }

        public void Disable()
        {
            ClearMask();

            _maskRenderer.gameObject.SetActive(false);
        }

        public void ActivateLocation(IntPoint2D location)
        {
            // Only the first cell after a Disable sets the anchor; later cells are placed relative
            // to it.
            if(!IsActive)
                Enable(location);

            // Example: anchor (5, 7) and location (8, 6) give texel (20 + 3, 20 - 1) = (23, 19).
            IntPoint2D _localMaskLocation = _localCenterLocation + (location - _anchorLocation);

            _maskTexture.SetPixel(_localMaskLocation.x, _localMaskLocation.y, Color.white);
            // Applied after every single cell so the mask is current right away, which uploads the
            // texture once per call.
            _maskTexture.Apply();
        }

        void Enable(IntPoint2D location)
        {
            _anchorLocation = location;

            _maskRenderer.transform.localPosition = location.ToLocalPosition(0.5f, 0.5f, _maskRenderer.transform.localPosition.z);
            _maskRenderer.gameObject.SetActive(true);
        }
    }
}
