/*
 * Edits the current project's title in place. The button switches between the title label and an
 * input field, with _isActive tracking which one is shown and resetting on disable. Ending an edit
 * writes the text to the metadata, saves the project, and shows the label again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.EditorTools
{
	public class UIEditMetaController : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _titleTextField = null;
		[SerializeField] private TMP_InputField _inputField = null;
		[SerializeField] private UIInteractable _button = null;

		private bool _isActive;

		private void OnEnable()
		{
			_button.OnClick += HandleButtonClick;
			_inputField.onEndEdit.AddListener(HandleEndEdit);
		}

		private void OnDisable()
		{
			_button.OnClick -= HandleButtonClick;
			_inputField.onEndEdit.RemoveListener(HandleEndEdit);
			_isActive = false;
		}

		private void HandleButtonClick()
		{
			Toggle();
		}

		/// <summary>
		/// Copies the stored title into the field and focuses it so typing can start at once.
		/// </summary>
		public void Initialize()
		{
			SetTitle(EditorState.Instance.CurrentMetaData.DisplayTitle);
			_inputField.text = _titleTextField.text;
			_inputField.ActivateInputField();
			_inputField.Select();
		}

		/// <summary>
		/// Flips _isActive and shows exactly one of the label or the input field.
		/// </summary>
		private void Toggle()
		{
			if (!_isActive)
			{
				_isActive = true;
			}
			else
			{
				_isActive = false;
			}

			_titleTextField.gameObject.SetActive(!_isActive);
			_inputField.gameObject.SetActive(_isActive);
		}

		public void SetTitle(string title)
		{
			_titleTextField.SetText(title);
		}

		private void HandleEndEdit(string text)
		{
			SetTitle(text);
			// Any end of edit, including one with unchanged text, writes the title and saves the
			// project.
			EditorState.Instance.CurrentMetaData.Title = text;
			EditorState.Instance.SaveCurrentProject();

			_titleTextField.gameObject.SetActive(true);
			_inputField.gameObject.SetActive(false);
		}
	}
}
