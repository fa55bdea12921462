/*
 * Lets the keyboard drive a row of mode buttons: the first arrow press highlights the first
 * button, left and right then step through the buttons with wrap-around, and Enter or Return
 * clicks the highlighted one. The highlight turns one button's outline on and its shadow off, and
 * every other button gets its shadow back with no outline. _currentSelectedButtonIndex is the only
 * state, and it stays -1 until the first arrow press.
 */
using UnityEngine;
using PelvaNix.Bloxels.Editor2;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
	public class BuilderIntroPanel : EditorPanel
	{
		[SerializeField] private ModeButton[] _buttons = null;
		public ModeButton[] ModeButtons
		{
			get { return _buttons; }
		}

		/// <summary>
		/// -1 means nothing is highlighted yet, so Enter is ignored until an arrow key has been
		/// pressed.
		/// </summary>
		private int _currentSelectedButtonIndex = -1;


		void Update()
		{
			if(_currentSelectedButtonIndex < 0)
			{
				if(Input.GetKeyDown(KeyCode.LeftArrow) ||
				   Input.GetKeyDown(KeyCode.RightArrow) ||
				   Input.GetKeyDown(KeyCode.UpArrow) ||
				   Input.GetKeyDown(KeyCode.DownArrow))
				{
					SetVisuallySelectedMode(0);
					// Returning here stops the same key press from also stepping; otherwise a
					// first Left press would move from 0 straight to the last button.
					return;
				}
			}

			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				// Stepping left from 0 wraps to the last button, e.g. with 4 buttons index 0
				// becomes 3.
				if (--_currentSelectedButtonIndex < 0)
				{
					_currentSelectedButtonIndex = ModeButtons.Length - 1;
				}
				SetVisuallySelectedMode(_currentSelectedButtonIndex);
			}
			else if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				// Stepping right past the end wraps to 0, e.g. with 4 buttons index 3 becomes 0.
				if (++_currentSelectedButtonIndex >= ModeButtons.Length)
				{
					_currentSelectedButtonIndex = 0;
				}
				SetVisuallySelectedMode(_currentSelectedButtonIndex);
			}
			else if(_currentSelectedButtonIndex >= 0 && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
			{
				ModeButtons[_currentSelectedButtonIndex].HandlePointerClick();
			}
		}

		void SetVisuallySelectedMode(int index)
		{
			// Every button is reset first, so exactly one button ends up outlined.
			foreach(var button in ModeButtons)
			{
				button.Outline.enabled = false;
				button.Shadow.enabled = true;
			}

			_currentSelectedButtonIndex = index;

			var selection = ModeButtons[_currentSelectedButtonIndex];

			selection.Outline.enabled = true;
			selection.Shadow.enabled = false;
		}
	}
}
