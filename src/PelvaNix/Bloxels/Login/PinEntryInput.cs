/*
 * Represents one digit cell of the student PIN. A click reports the cell's Index to the listener,
 * and Set stores a digit and paints the cell in that digit's colour. Reset clears the look, and
 * Activate and DeActivate toggle the outline that marks the selected cell.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
	public class PinEntryInput : MonoBehaviour
	{
		[SerializeField] private UIInteractable _interactable;
		[SerializeField] private TextMeshProUGUI _input;
		[SerializeField] private Image _bg;
		[SerializeField] private Outline _outline;

		[SerializeField] private Color _emptyColor;
		
		private IStudentPasswordListener _controller;

		/// <summary>
		/// Starts at 0, which StudentPasswordPanel treats as not yet entered.
		/// </summary>
		public int Value { get; private set; }
		public int Index { get; private set; }
		
		public void Init( IStudentPasswordListener listener, int index )
		{
			_controller = listener;

			Index = index;
			
			InitInteractions();
		}
		
		private void InitInteractions()
		{
			_interactable.OnClick += HandleInteraction;
		}

		private void OnDisable()
		{
			_interactable.OnClick -= HandleInteraction;
		}
		
		private void HandleInteraction()
		{
			_controller.OnInputFieldSelect(Index);
		}

		/// <summary>
		/// Clears the background colour and the text but leaves Value as it was.
		/// </summary>
		public void Reset()
		{
			_bg.color = _emptyColor;
			_input.SetText(string.Empty);
		}

		public void Set( int val )
		{
			Value = val;
			_input.color = Color.white;
			// Digits 1 to 9 each get their own background colour. The text is white for all of
			// them except 9, where it turns black.
			if(val == 1)
			{
				_bg.color = UIColorBank.blueMedium;
			}
			else if (val == 2)
			{
				_bg.color = UIColorBank.redMedium;
			}
			else if (val == 3)
			{
				_bg.color = UIColorBank.purpleMedium;
			}
			else if (val == 4)
			{
				_bg.color = UIColorBank.pinkMedium;
			}
			else if (val == 5)
			{
				_bg.color = UIColorBank.orangeMedium;
			}
			else if (val == 6)
			{
				_bg.color = UIColorBank.yellowMedium;
			}
			else if (val == 7)
			{
				_bg.color = UIColorBank.greenMedium;
			}
			else if (val == 8)
			{
				_bg.color = UIColorBank.whiteDark;
			}
			else if (val == 9)
			{
				_bg.color = UIColorBank.blackMedium;
				_input.color = Color.black;
			}
			else
			{
				// An out-of-range value is still stored and shown as text, and the background
				// keeps its previous colour.
				Debug.LogError( "Value must be 1 thru 9!" );
			}
			_input.SetText( Value.ToString() );
		}

		public void Activate()
		{
			_outline.enabled = true;
		}

		public void DeActivate()
		{
			_outline.enabled = false;
		}
	}
}
