/*
 * Builds a ring of pie-slice images, one per division, each turned about its bottom-center pivot
 * and tinted with a color from its palette column. The ColorSlice component of each new object is
 * written into the caller's array at the slice's index. Slices start without raycasts and with a
 * shadow that is set up but disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace PelvaNix.Bloxels.EditorTools
{
    public class ColorWheelBuilder : MonoBehaviour
    {
        public void Build(Sprite sliceSprite, RectTransform sliceContainer, Color32[] colorBuffer,
            int divisions, ColorSlice[] slices)
        {
            // The caller's array must hold exactly one entry per division.
            if (slices.Length != divisions)
            {
                throw new ArgumentException($"Slice count of {slices.Length} does not equal {divisions}");
            }

            // A fixed 11.25 degree offset, whatever the division count.
            float initialAngle = 360f / 32;
            
            for (int i = 0; i < divisions; i++)
            {
                // The caller's buffer is refilled for each column before its fourth entry is read
                // as the tint.
                ColorUtilities.GetColumn(i, colorBuffer);
                Color32 refColor = colorBuffer[3];
                // Angles are negative, so slices go clockwise; with 32 divisions slice 1 sits at
                // -(11.25 + 11.25) = -22.5 degrees.
                float angle = (((i *  (360f / divisions)) + initialAngle) * -1);
                Quaternion rotation = Quaternion.Euler(new Vector3(0, 0, angle));
                
                GameObject g = new GameObject("Slice", typeof(ColorSlice));
                g.transform.SetParent(sliceContainer, false);
                
                g.transform.localRotation = rotation;
                RectTransform rect = g.transform as RectTransform;
                // Pivoting at the bottom edge center makes each slice rotate about the wheel's
                // center.
                rect.pivot = new Vector2(.5f, 0f);

                ColorSlice slice = g.GetComponent<ColorSlice>();
                slices[i] = slice;

                Image image = g.GetComponent<Image>();
                image.sprite = sliceSprite;
                image.SetNativeSize();
                image.color = refColor;
                image.raycastTarget = false;

                // The width is the chord of the slice angle at the sprite's native height: 2 ×
                // sin(half angle) × height, so 32 divisions and a height of 200 give about 39.2.
                float pieSliceWidth = Mathf.Sin(Mathf.Deg2Rad * (360f / divisions) / 2f) * rect.sizeDelta.y * 2f;
                rect.sizeDelta = new Vector2(pieSliceWidth, rect.sizeDelta.y);

                Shadow shadow = g.GetComponent<Shadow>();
                shadow.effectDistance = new Vector2(10, -10);
                shadow.effectColor = new Color(0, 0, 0, 0.4f);
                shadow.useGraphicAlpha = true;
                shadow.enabled = false;
            }
        }
    }
}
