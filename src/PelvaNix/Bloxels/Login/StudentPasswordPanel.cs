/*
 * Runs the student PIN screen for one user. Init numbers each PinEntryInput by its array position
 * and gives each the listener, dims the submit button, and shows a greeting that asks the user to
 * create or enter a PIN. A number pad is created on the first selection and destroyed once every
 * cell holds 1 to 9. Digit keys are read each frame and sent to the listener as pad input. Enter
 * or the next button sends the concatenated PIN as a create or a submit, depending on
 * shouldSetPassword.
 */
using DG.Tweening;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Login
{
	public class StudentPasswordPanel : MonoBehaviour
	{
		[SerializeField] private UIInteractable _dismissButton;
		[SerializeField] private UIInteractable _backButton;
		[SerializeField] private UIInteractable _nextButton;
		[SerializeField] private CanvasGroup _buttonGroup;
		[SerializeField] private TextMeshProUGUI _variableTextField;
		[SerializeField] private TextMeshProUGUI _errorMessage;
		[SerializeField] private PinEntryInput[] _inputFields;
		[SerializeField] private GameObject _numberPadPrefab;

		private NumberPad _numberPad;

		public PinEntryInput ActiveInput { get; private set; }

		private IStudentPasswordListener _controller;
		private bool _shouldSetPassword;
		private UserMeta _userMeta;
		
		public void Init(IStudentPasswordListener listener, UserMeta userMeta, bool shouldSetPassword)
		{
			_controller = listener;
			_shouldSetPassword = shouldSetPassword;
			_userMeta = userMeta;
			
			for (int i = 0; i < _inputFields.Length; i++ )
			{
				// Index i matches the array slot, so an index reported by a cell can be passed
				// straight to SelectInput.
				_inputFields[i].Init( listener, i );
			}
			
			FadeSubmitButton(0.2f, false);

			// shouldSetPassword also chooses create or submit in HandleNextButtonPressed.
			SetupText( userMeta.username, shouldSetPassword );
			
			InitInteractions();
			ResetError();
		}
		
		private void InitInteractions()
		{
			_dismissButton.OnClick += _controller.OnPasswordPanelDismiss;
			_backButton.OnClick += _controller.OnPasswordPanelBackPressed;
			_nextButton.OnClick += HandleNextButtonPressed;
		}

		private void OnDisable()
		{
			_dismissButton.OnClick -= _controller.OnPasswordPanelDismiss;
			_backButton.OnClick -= _controller.OnPasswordPanelBackPressed;
			_nextButton.OnClick -= HandleNextButtonPressed;
		}
		
		void Update()
		{
			HandleKeyboardInput();
		}
		
		private void SetupText( string username, bool shouldSetPassword )
		{
			string l1 = "Hello, <color=#EB3B49>" + username + "</color>!";
			string l2 = string.Empty;
			if (shouldSetPassword)
			{
				l2 = "\n<color=#EB3B49>Create</color> Your password";
			}
			else
			{
				l2 = "\nEnter Your Password";
			}

			_variableTextField.SetText( l1 + l2 );
		}
		
		public void SelectInput( int index )
		{
			// ActiveInput is set before the pad is built because the new pad places its indicator
			// from ActiveInput.Index.
			ActiveInput = _inputFields[index];

			TryCreateNumberPad();
			
			// All outlines are turned off first so that only the selected cell stays outlined.
			foreach ( PinEntryInput pinEntryInput in _inputFields )
			{
				pinEntryInput.DeActivate();
			}
			
			ActiveInput.Activate();
		}

		/// <summary>
		/// Builds the pad only once, under this panel. Later indicator moves happen in
		/// SetActiveInputValue.
		/// </summary>
		private void TryCreateNumberPad()
        {
	        if ( _numberPad == null )
	        {
		        GameObject instance = Instantiate( _numberPadPrefab, transform );
		        _numberPad = instance.GetComponent<NumberPad>();
		        _numberPad.Init( _controller );
		        _numberPad.ShiftIndicator(ActiveInput.Index);
	        }
        }

		/// <summary>
		/// SelectInput must have run first so that ActiveInput and the number pad exist.
		/// </summary>
		public void SetActiveInputValue( int val )
		{
			ActiveInput.Set( val );
			// Advances to the next cell but never past the last one. With four cells, index 3
			// gives Clamp(4, 0, 3) = 3, so further digits overwrite the last cell.
			ActiveInput = _inputFields[Mathf.Clamp( ActiveInput.Index + 1, 0, _inputFields.Length - 1 )];
			_numberPad.ShiftIndicator(ActiveInput.Index);
			
			if ( IsComplete() )
			{
				FadeSubmitButton( 1.0f, true );
			}
		}

		/// <summary>
		/// Untouched cells hold 0 and fail the check. When every cell passes, the number pad is
		/// destroyed as a side effect, so each successful completeness test also closes the pad.
		/// </summary>
		private bool IsComplete()
		{
			foreach( PinEntryInput pinEntryInput in _inputFields )
			{
				if ( pinEntryInput.Value <= 0 || pinEntryInput.Value > 9)
				{
					return false;
				}
			}

			if ( _numberPad != null && _numberPad.gameObject != null )
			{
				Destroy( _numberPad.gameObject );
				_numberPad = null;
			}

			return true;
		}
		
		private string GetPin()
		{
			// Example: values 3, 1, 4, 1 give "3141". Each value is a single digit, so the PIN's
			// length equals the cell count.
			string pin = string.Empty;

			foreach ( PinEntryInput pinEntryInput in _inputFields )
			{
				pin += pinEntryInput.Value.ToString();
			}

			return pin;
		}

		private void HandleNextButtonPressed()
		{
			if (_shouldSetPassword)
			{
				_controller.OnStudentPasswordCreate(GetPin(), _userMeta);				
			}
			else
			{
				_controller.OnStudentPasswordSubmit(GetPin(), _userMeta);
			}
		}
		
		public void FadeSubmitButton( float alpha, bool isReadyForInput )
		{
			_buttonGroup.DOFade( alpha, 0.2f ).OnComplete( () =>
			{
				_buttonGroup.blocksRaycasts = isReadyForInput;
				_buttonGroup.interactable = isReadyForInput;
			} );
		}
		
		public void DisplayError( string error )
		{
			_errorMessage.SetText( error );
		}

		public void ResetError()
		{
			_errorMessage.SetText( string.Empty );
		}
		
		public void HandleServerError( ServerError error )
		{
			string type = error.error.type;
			string message = error.message;

			switch ( type )
			{
				case "ValidationError":
					Debug.LogError( "Validation Error with message : " + message );
					// A validation failure shows "Invalid Pin" instead of the server's text, while
					// every other type shows the server's message.
					message = "Invalid Pin";
					break;
				case "AuthenticationError":
					Debug.LogError( "Not authenticated with message: " + message );
					break;
				case "AccountOutOfDateError":
					Debug.LogError( "Your account is out of date with message: " + message );
					break;
				case "AccountLockedError":
					Debug.LogError( "Your account has been locked with message: " + message );
					break;
				case "NotFoundError":
					Debug.LogError( "User not found with message: " + message );
					break;
				case "MissingFieldError":
					Debug.LogError( "Missed something on the login form with message: " + message );
					break;
				default:
					Debug.LogError( "Unexpected error: " + message );
					break;
			}


			DisplayError( message );
		}

		private void HandleKeyboardInput()
		{
			int val = 0;

			// Keys are checked in order from 1 to 9 and only the first match counts, so at most
			// one digit is taken per frame. The 0 key is ignored.
			if ( Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1) )
			{
				val = 1;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2) )
			{
				val = 2;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3) )
			{
				val = 3;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4) )
			{
				val = 4;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5) )
			{
				val = 5;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6) )
			{
				val = 6;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7) )
			{
				val = 7;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8) )
			{
				val = 8;
			}
			else if ( Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9) )
			{
				val = 9;
			}

			if ( val > 0 )
			{
				// When no pad is open, the listener is first asked to move to the next cell before
				// it receives the digit.
				if (_numberPad == null)
				{
					_controller.OnInputFieldSelectNext();
				}

				_controller.OnNumberPadInput(val);
				return;
			}

			if ( Input.GetKeyDown(KeyCode.Return ) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				// Enter submits only when every cell is filled, and that same check also removes
				// the number pad.
				if ( IsComplete() )
				{
					HandleNextButtonPressed();
				}
			}
		}
	}
}
