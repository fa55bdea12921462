/*
 * Shows a one-row strip of color steps and turns pointer input on it into color-tool listener
 * calls. Initialize sizes the input grid, the indicator and an Alpha8 texture with one byte per
 * cell, and ChangeSpectrumSet later fills that texture. A press magnifies the strip and starts an
 * adjustment, clicks and drags select a column live, and drag end reports the final column for
 * undo. Releasing the pointer restores the scale.
 */
using UnityEngine;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools.ColorTools
{
	public class BrightnessSelector : MonoBehaviour
	{
		#region VARIABLES
		[SerializeField]
		private RectTransform _rect;

		[SerializeField]
		private GridInputReceiver _inputReceiver;

		[SerializeField]
		private UnityEngine.UI.RawImage _renderer;

		[SerializeField]
		private Material _colorReplacementMaterial;

		[SerializeField]
		private RectTransform _indicator;

		private GridSize _gridSize;
		private Texture2D _spectrumTexture;
		private int _currentColumn;
		private float _sliceSize;
		private Vector3 _magnifyScale = new Vector3(2, 2, 2);
		#endregion

		#region ACTIONS
		private IColorToolListener _controller;
		#endregion

		#region UNITY CALLBACKS
		private void OnEnable()
		{
			_inputReceiver.OnGridCellPointerDown += HandlePointerDown;
			_inputReceiver.OnGridCellEndDrag += HandleDragEnd;
			_inputReceiver.OnGridCellPointerClick += HandlePointerClick;
			_inputReceiver.OnGridCellDrag += HandleDrag;
			_inputReceiver.OnPointerUpEvent += HandlePointerUp;
		}

		private void OnDisable()
		{
			_inputReceiver.OnGridCellPointerDown -= HandlePointerDown;
			_inputReceiver.OnGridCellEndDrag -= HandleDragEnd;
			_inputReceiver.OnGridCellPointerClick -= HandlePointerClick;
			_inputReceiver.OnGridCellDrag -= HandleDrag;
			_inputReceiver.OnPointerUpEvent -= HandlePointerUp;
		}
		#endregion

		#region INITIALIZATION
		/// <summary>
		/// Slice width is the renderer width divided by the column count; on a 200-unit strip with
		/// 10 columns, each slice and the indicator are 20 wide.
		/// </summary>
		public void Initialize(IColorToolListener listener, GridSize size)
		{
			_controller = listener;
			_gridSize = size;
			_inputReceiver.SetGridSize(_gridSize.x, _gridSize.y);
			float width = _renderer.rectTransform.rect.size.x;
			_sliceSize = width / size.x;
			_indicator.sizeDelta = new Vector2(_sliceSize, _indicator.sizeDelta.y);
			InitSpectrum();
		}

		private void InitSpectrum()
		{
			_spectrumTexture = new Texture2D(_gridSize.x, _gridSize.y, TextureFormat.Alpha8, false);
			_spectrumTexture.filterMode = FilterMode.Point;
			_spectrumTexture.wrapMode = TextureWrapMode.Clamp;
			_renderer.texture = _spectrumTexture;
			_renderer.material = _colorReplacementMaterial;
		}

		/// <summary>
		/// Alpha8 stores one byte per pixel, so the spectrum must exactly match width times height;
		/// Initialize must run first to create the texture.
		/// </summary>
		public void ChangeSpectrumSet(byte[] spectrum)
		{
			if (spectrum.Length != _spectrumTexture.width * _spectrumTexture.height)
			{
				throw new System.ArgumentException($"Invalid Palette size {spectrum.Length}, should be {_spectrumTexture.width * _spectrumTexture.height}");
			}

			_spectrumTexture.LoadRawTextureData(spectrum);
			_spectrumTexture.Apply();
		}

		/// <summary>
		/// Example: slice 20 and position 4 put the indicator at x 80.
		/// </summary>
		public void MoveIndicator(byte positionInSet)
		{
			float xPos = _sliceSize * positionInSet;
			_indicator.anchoredPosition = new Vector2(xPos, _indicator.anchoredPosition.y);
		}
		#endregion

		#region GRID INPUT CALLBACK
		private void HandlePointerUp(UnityEngine.EventSystems.PointerEventData pointerData)
		{
			_rect.localScale = Vector3.one;
		}

		/// <summary>
		/// Pointer-down doubles the strip's scale and lets the controller cache the current value
		/// for undo.
		/// </summary>
		private void HandlePointerDown(int x, int y)
		{
			_rect.localScale = _magnifyScale;
			_controller.OnSpectrumAdjustStart();
		}

		/// <summary>
		/// In the one-row grid only the column matters, and it is cast to byte.
		/// </summary>
		private void HandleDragEnd(int x, int y)
		{
			_controller.OnSpectrumAdjustEnd((byte)x);
		}

		private void HandlePointerClick(int x, int y)
		{
			_controller.OnSpectrumChoiceSelected((byte)x);
		}

		private void HandleDrag(int x, int y)
		{
			_controller.OnSpectrumChoiceSelected((byte)x);
		}
		#endregion
	}
}
