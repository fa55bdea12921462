using PelvaNix.Bloxels.DataStructures;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Editor2
{
	/// <summary>
	/// Hardcodes the text swapping done on the HotTabButton when toggling between Floor/Top Down when TopDown is need to balance the look
	/// </summary>
	public class HotBarTabText : MonoBehaviour
	{
		[SerializeField, Required]
		TextMeshProUGUI _tmpText = null;

		public Dictionary<GameSettings.Type, string> MidBgText = new Dictionary<GameSettings.Type, string>
		{
			{ GameSettings.Type.Platformer, "Mid BG" },
			{ GameSettings.Type.TopDown, "Floor" },
		};

		UnityEngine.UI.Toggle _toggle;
		UnityEngine.Events.UnityAction<bool> _onToggle;

		/// <summary>
		/// The label is set from the saved engine type, then follows the toggle: on selects
		/// TopDown, off selects Platformer.
		/// </summary>
		public void Initialize(GameEditorController.State state, UnityEngine.UI.Toggle engineTypeToggle)
		{
			_toggle = engineTypeToggle;
			// Indexing throws KeyNotFoundException for any engine type missing from MidBgText.
			Set(MidBgText[state.gameSettings.EngineType]);
			_onToggle = (isOn) =>
			{
				Set(MidBgText[isOn ? GameSettings.Type.TopDown : GameSettings.Type.Platformer]);
			};
			_toggle.onValueChanged.AddListener(_onToggle);
		}

		/// <summary>
		/// Removes only this component's listener from the shared toggle; it is added back on re-enable.
		/// </summary>
		void OnDisable ()
		{
			if (_toggle != null)
				_toggle.onValueChanged.RemoveListener(_onToggle);
		}

		void OnEnable ()
		{
			if (_toggle != null)
			{
				_toggle.onValueChanged.RemoveListener(_onToggle);
				_toggle.onValueChanged.AddListener(_onToggle);
			}
		}

		public void Set(string text)
		{
			_tmpText.SetText(text);
		}
	}
}
