/*
 * Sizes a tiled Image to _gridSize cells at _canvasPixelsPerUnit pixels each, then scales it to
 * fit the bounding rect. Sizing runs from OnValidate, when the component changes in the Unity
 * editor; Awake only finds the Image and sets it to tiled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
    [RequireComponent(typeof(Image))]
    public class GridGenerator : MonoBehaviour
    {
        [SerializeField]
        private Image _gridLinesRenderer;
        [SerializeField] [HideInInspector]
        private RectTransform _selfRect;
        [SerializeField]
        private RectTransform _boundingRect;
        [SerializeField]
        private float _canvasPixelsPerUnit = 100;
        [SerializeField]
        private GridSize _gridSize;

        private void Awake()
        {
            _selfRect = transform as RectTransform;
            _gridLinesRenderer = GetComponent<Image>();
            _gridLinesRenderer.type = Image.Type.Tiled;
        }

        private void OnValidate()
        {
            _selfRect = transform as RectTransform;
            if (GetComponent<RawImage>())
            {
                _gridLinesRenderer = GetComponent<Image>();
            }
            BuildVisualGrid();
        }

        private void BuildVisualGrid()
        {
            // With a 13 by 13 grid and 100 pixels per unit the rect becomes 1300 by 1300; a 650 by
            // 650 bounding rect then gives a scale of 0.5.
            _selfRect.sizeDelta = new Vector2(_gridSize.x * _canvasPixelsPerUnit, _gridSize.y * _canvasPixelsPerUnit);
            _selfRect.localScale = new Vector3(_boundingRect.sizeDelta.x / _selfRect.sizeDelta.x, _boundingRect.sizeDelta.y / _selfRect.sizeDelta.y, 1);
        }

    }
}
