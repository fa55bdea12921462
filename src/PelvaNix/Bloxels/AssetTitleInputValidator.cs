/*
 * TextMeshPro input validator asset that accepts a typed character only if the serialized font has
 * a glyph for it or it is whitespace, and only while the text is under 100 characters. An accepted
 * character is inserted at the caret, and the caret moves one place forward.
 */
namespace PelvaNix.Bloxels
{
    using System.Text;

    using UnityEngine;

    using TMPro;

    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/Asset Title Input Validator")]
    public sealed class AssetTitleInputValidator : TMP_InputValidator
    {
        private const int _CHAR_LIMIT = 100;

        [SerializeField] private TMP_FontAsset _font;

        private StringBuilder _validationText = new StringBuilder();

        public override char Validate(ref string text, ref int pos, char ch) {
            if ( !IsValidCharacter(ch) ) {
                return GetInvalidCharacter(ref pos);
            }

            // At 100 characters nothing more is inserted; longer text, such as 105 pasted
            // characters, is cut back to its first 100.
            if ( text.Length >= _CHAR_LIMIT ) {
                if ( text.Length > _CHAR_LIMIT ) {
                    text = text.Substring(0, _CHAR_LIMIT);
                }

                return GetInvalidCharacter(ref pos);
            }

            _validationText.Clear();
            _validationText.Append(text);
            _validationText.Insert(pos, ch);

            text = _validationText.ToString();

            pos++;

            return ch;
        }

        private bool IsValidCharacter (char c) {
            return _font.characterLookupTable.ContainsKey(c) || char.IsWhiteSpace(c);
        }

        private char GetInvalidCharacter (ref int caretPosition) {
            return (char)0;
        }
    }
}
