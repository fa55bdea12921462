/*
 * Shows a grid of register bays and an indicator over the selected one. Grid clicks become a flat
 * index that is handed to the listener, which picks what to activate. Activating moves the
 * indicator over that bay. Initialize must run first, since the update methods read colors through
 * the listener it stores.
 */
using UnityEngine;
using PelvaNix.UI;

namespace PelvaNix.Bloxels.EditorTools.ColorTools {
	public class Register : MonoBehaviour {

		[SerializeField] GridInputReceiver _inputReceiver;
		[SerializeField] RectTransform _indicator;
		[SerializeField] RectTransform _indicatorEditGraphic;
		Vector2 _registerOffset = new Vector2(-3.6f, 3.6f);

		[SerializeField][Space][Header("Buttons")]
		RegisterBay[] _registerChoices;
		public RegisterBay ActiveBay { get; private set; }

		IColorToolListener _controller;

		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable means a disabled register ignores
		/// clicks.
		/// </summary>
		void OnEnable() {
			_inputReceiver.OnGridCellPointerClick += HandlePointerClick;
		}

		void OnDisable() {
			_inputReceiver.OnGridCellPointerClick -= HandlePointerClick;
		}

		public void Initialize(IColorToolListener listener, GridSize size) {
			_controller = listener;
			_inputReceiver.SetGridSize(size.x, size.y, true, false);
			ActivateRegisterChoice(0);
		}

		public void UpdateRegister(byte[] paletteChoices) {
			for (int i = 0; i < _registerChoices.Length; i++) {
				RegisterBay bay = _registerChoices[i];
				if (bay.IsEraser) {
					bay.Initialize(_controller.GetColorFromMasterPalette(0), 0);
				} else {
					// Palette entries are read one slot ahead, so bay 2 reads paletteChoices[3],
					// and the array needs at least one more entry than there are bays.
					byte paletteChoice = paletteChoices[i + 1];
					Color32 color = _controller.GetColorFromMasterPalette(paletteChoice);
					bay.Initialize(color, paletteChoice);
				}
			}
			// Only supplies a default, so an existing selection survives updates; the indicator is
			// not moved.
			if (ActiveBay == null) ActiveBay = _registerChoices[0];
		}

		void SetIndicator(int index, bool isEraser) {
			_indicator.gameObject.SetActive(true);
			Vector2 pos = _registerOffset;
			RegisterBay bay = _registerChoices[index];
			GridLocation loc = GridLocation.FromFlatIndex(index, _inputReceiver.Width);
			// Rows go downward, so the y value is negated. For column 1, row 1 and a 40x40
			// indicator, this gives (40, -40) + (-3.6, 3.6) = (36.4, -36.4).
			_indicator.anchoredPosition = new Vector2(_indicator.sizeDelta.x * loc.c, (_indicator.sizeDelta.y * loc.r) * -1f) + pos;
			_indicatorEditGraphic.gameObject.SetActive(!isEraser);
		}

		public void DeActivate() {
			ActiveBay = null;
			_indicatorEditGraphic.gameObject.SetActive(false);
			_indicator.gameObject.SetActive(false);
		}

		public RegisterBay ActivateRegisterChoice(int index) {
			RegisterBay choice = _registerChoices[index];
			// Reselecting the active bay skips repositioning. After DeActivate nothing is active,
			// so any index shows the indicator again.
			if (ActiveBay == choice) return ActiveBay;
			ActiveBay = choice;
			SetIndicator(index, ActiveBay.IsEraser);
			return ActiveBay;
		}

		public void UpdateActiveBay(byte paletteChoice) {
			// Needs an active bay.
			ActiveBay.PaletteIndex = paletteChoice;
			Color32 color = _controller.GetColorFromMasterPalette(paletteChoice);
			ActiveBay.SetImageColor(color);
		}

		void HandlePointerClick(int x, int y) {
			_controller.OnRegisterChoiceSelected(GridLocation.FlatIndexOf(x, y, _inputReceiver.Width));
		}
	}
}
