/*
 * Story text validator that inserts each typed character at the caret only if the result stays
 * within three display lines. Characters the font lacks, and '|', become spaces, and doubled
 * spaces are refused. A return typed mid-text may be refused and the caret moved. Refusals return
 * a null character and may raise OnSizeLimitReached or OnInvalidCharacter. Initialize must run
 * first to supply the text component, font, input field and builder.
 */
namespace PelvaNix.Bloxels
{
	using System.Text;
	using UnityEngine;

	using TMPro;

	using PelvaNix.Bloxels.DataStructures;
	using CharacterInfo = PelvaNix.Bloxels.DataStructures.CharacterInfo;

    using AdvancedInputFieldPlugin;

    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/StoryTextInputValidator")]
	public sealed class StoryTextInputValidator : TMP_InputValidator
	{
        public delegate void HandleInvalidText();
        public event HandleInvalidText OnSizeLimitReached;
        public event HandleInvalidText OnInvalidCharacter;

        private CharacterInfo[] characterInfoBuffer = new CharacterInfo[129];

        private StringBuilder _validationText;
        private AdvancedInputField _inputField;
        private TextMeshProUGUI _textComponent;
        private TMP_FontAsset _font;

        public void Initialize (TextMeshProUGUI textComponent, TMP_FontAsset font, AdvancedInputField inputField, int maxCharacters) {
            // The builder is rebuilt only when its capacity differs from maxCharacters, so
            // repeated calls with the same limit reuse it.
            if ( _validationText == null || _validationText.Capacity != maxCharacters ) {
				_validationText = new StringBuilder(maxCharacters);
			}

            _inputField = inputField;
            _textComponent = textComponent;
			_font = font;
        }
		
        public override char Validate (ref string text, ref int pos, char ch) {
			if ( ch == (char)0 ) {
				return GetInvalidCharacter(ref pos);
			}

			if ( !IsValidCharacter(ch) ) {
                // Replace invalid characters with whitespace
				ch = ' ';
			}

			if (pos < 0) {
				pos = 0;
				OnInvalidCharacter?.Invoke();
				_textComponent.SetText(text);
				return GetInvalidCharacter(ref pos);
			}

			if (pos > text.Length) {
				pos = text.Length;
				OnInvalidCharacter?.Invoke();
				_textComponent.SetText(text);
				return GetInvalidCharacter(ref pos);
			}

			// A return typed before the end of the text is checked against the line layout first;
			// a return typed at the end goes straight to the usual checks.
			if ( ch == '\n' && pos != text.Length ) {
				if ( !HandleInsertedLineBreak(ref text, ref pos) ) {
					_textComponent.SetText(text);
					return GetInvalidCharacter(ref pos);
				}
			}

			_validationText.Clear();
			_validationText.Append(text);
			_validationText.Insert(pos, ch);

			string validationText = _validationText.ToString();
			int textLength = validationText.Length;

			// With one character there is no layout to check, so it is accepted.
			if ( textLength <= 1 ) {
				text = validationText;
				pos++;
				return ch;
			}

			StoryTextValidator.PopulateCharacterInfo(validationText, characterInfoBuffer);

			CharacterInfo lastCharacterInfo = characterInfoBuffer[textLength - 1];

			if ( lastCharacterInfo.lineNumber > 2 ) {
				OnSizeLimitReached?.Invoke();
				_textComponent.SetText(text);
				return GetInvalidCharacter(ref pos);
			}

			if ( lastCharacterInfo.lineNumber >= 2 && lastCharacterInfo.character == '\n' ) {
				OnSizeLimitReached?.Invoke();
				_textComponent.SetText(text);
				return GetInvalidCharacter(ref pos);
			}

			if ( ch == ' ' ) {
				int precedingCharacter = (pos > 0 && textLength > 1) ? characterInfoBuffer[pos - 1].character : 0;
				int nextCharacter = pos < textLength - 1 ? characterInfoBuffer[pos + 1].character : (char)0;

				if ( precedingCharacter == ' ' ) {
					_textComponent.SetText(text);
					OnInvalidCharacter?.Invoke();
					return GetInvalidCharacter(ref pos);
				}

				// A space typed just before an existing space is not inserted; the caret is moved
				// forward instead.
				if ( nextCharacter == ' ' ) {
					pos++;
					_textComponent.SetText(text);
					return GetInvalidCharacter(ref pos);
				}
			}

			text = validationText;
			pos++;

			return ch;
		}

		private char GetInvalidCharacter (ref int caretPosition) {
            // Each refusal moves the caret one more place forward, on top of any move the caller
            // already made.
            caretPosition++;

			return (char)0;
		}

		private bool HandleInsertedLineBreak (ref string text, ref int pos) {
			var textInfo = _textComponent.GetTextInfo(text);

			// With fewer than three lines, a mid-text return goes on to the usual checks.
			if ( textInfo.lineCount < 3 ) {
				return true;
			}

			var characterInfo = textInfo.characterInfo;

			TMP_CharacterInfo info = characterInfo[pos];

			int lineNumber = info.lineNumber;
			int endOfLine = info.index;
			// Walks forward while characters stay on the caret's line to find that line's last
			// index, stopping before the text's final character.
			for ( int i = info.index + 1; i < textInfo.characterCount - 1; i++ ) {
				if ( characterInfo[i].lineNumber != lineNumber ) {
					break;
				}

				endOfLine = i;
			}

			// User is pressing return at the end of a line. Don't allow
			if ( endOfLine == pos && lineNumber < 2 ) {
				pos++;
			} else {
				pos = (lineNumber == 2) ? text.Length : endOfLine;
			}

			return false;
		}

		private bool IsValidCharacter (char c) {
			return c != '|' && (_font.HasCharacter(c) || char.IsWhiteSpace(c));
		}		
    }
}
