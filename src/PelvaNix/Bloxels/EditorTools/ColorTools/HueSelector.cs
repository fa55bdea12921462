/*
 * Shows a fixed row of hues and reports the chosen column to the color-tool listener as a color
 * set index. Unlike the brightness strip, its Alpha8 texture is filled once in Initialize from the
 * listener's SubdivideHuesIntoBytes, so Initialize must set the listener before building the
 * texture. Pointer-down magnifies the strip and starts an adjustment, clicks and drags select
 * live, and drag end reports the final index for undo. Pointer-up restores the scale.
 */
using UnityEngine;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools.ColorTools
{
	public class HueSelector : MonoBehaviour
	{
		#region VARIABLES
		[SerializeField]
		private RectTransform _rect;

		[SerializeField]
		private GridInputReceiver _inputReceiver;

		[SerializeField]
		private RectTransform _indicator;

		[SerializeField]
		private UnityEngine.UI.RawImage _renderer;

		[SerializeField]
		private Material _colorReplacementMaterial;

		private GridSize _gridSize;
		private Texture2D _spectrumTexture;
		private float _sliceSize;
		private Vector3 _magnifyScale = new Vector3(2, 2, 2);
		#endregion

		#region ACTIONS
		private IColorToolListener _controller;
		#endregion

		#region UNITY CALLBACKS
		private void OnEnable()
		{
			_inputReceiver.OnGridCellEndDrag += HandleDragEnd;
			_inputReceiver.OnGridCellPointerClick += HandlePointerClick;
			_inputReceiver.OnGridCellDrag += HandleDrag;
			_inputReceiver.OnPointerDownEvent += HandlePointerDown;
			_inputReceiver.OnPointerUpEvent += HandlePointerUp;
		}

		private void OnDisable()
		{
			_inputReceiver.OnGridCellEndDrag -= HandleDragEnd;
			_inputReceiver.OnGridCellPointerClick -= HandlePointerClick;
			_inputReceiver.OnGridCellDrag -= HandleDrag;
			_inputReceiver.OnPointerDownEvent -= HandlePointerDown;
			_inputReceiver.OnPointerUpEvent -= HandlePointerUp;
		}
		#endregion

		#region INITIALIZATION
		/// <summary>
		/// Slice width is the renderer width divided by the hue count; with 16 hues on a 320-unit
		/// strip, each slice is 20.
		/// </summary>
		public void Initialize(IColorToolListener listener, GridSize gridSize)
		{
			_controller = listener;
			_gridSize = gridSize;
			_inputReceiver.SetGridSize(_gridSize.x, _gridSize.y);
			float width = _renderer.rectTransform.rect.size.x;
			_sliceSize = width / _gridSize.x;
			_indicator.sizeDelta = new Vector2(_sliceSize, _indicator.sizeDelta.y);
			InitSpectrum();
		}

		private void InitSpectrum()
		{
			_spectrumTexture = new Texture2D(_gridSize.x, _gridSize.y, TextureFormat.Alpha8, false);
			_spectrumTexture.filterMode = FilterMode.Point;
			_spectrumTexture.wrapMode = TextureWrapMode.Clamp;
			// One byte is loaded per texel, so the returned array needs width times height bytes;
			// for a one-row grid that is the requested count.
			_spectrumTexture.LoadRawTextureData(_controller.SubdivideHuesIntoBytes(_gridSize.x));
			_spectrumTexture.Apply();

			_renderer.texture = _spectrumTexture;
			_renderer.material = _colorReplacementMaterial;
		}

		/// <summary>
		/// Example: colorSetIndex 3 on 20-unit slices moves the indicator to x 60.
		/// </summary>
		public void MoveIndicator(byte colorSetIndex)
		{
			float xPos = _sliceSize * colorSetIndex;
			_indicator.anchoredPosition = new Vector2(xPos, _indicator.anchoredPosition.y);
		}
		#endregion

		#region GRID INPUT CALLBACK
		/// <summary>
		/// Subscribed to the receiver's whole-area pointer-down instead of a cell event, so it gets
		/// pointer data rather than cell coordinates.
		/// </summary>
		private void HandlePointerDown(UnityEngine.EventSystems.PointerEventData pointerData)
		{
			_rect.localScale = _magnifyScale;
			_controller.OnHueAdjustStart();
		}

		private void HandlePointerUp(UnityEngine.EventSystems.PointerEventData pointerData)
		{
			_rect.localScale = Vector3.one;
		}

		private void HandleDragEnd(int x, int y)
		{
			byte colorSetIndex = (byte)x;
			_controller.OnHueAdjustEnd(colorSetIndex);
		}

		private void HandlePointerClick(int x, int y)
		{
			PrepAndNotifyController(x, y);
		}

		private void HandleDrag(int x, int y)
		{
			PrepAndNotifyController(x, y);
		}

		/// <summary>
		/// The column is cast to byte and used as the color set index.
		/// </summary>
		private void PrepAndNotifyController(int x, int y)
		{
			byte colorSetIndex = (byte)x;
			_controller.OnHueChoiceSelected(colorSetIndex);
		}
		#endregion
	}
}
