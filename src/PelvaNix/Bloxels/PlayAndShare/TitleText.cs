/*
 * Writes the same title string into both the main text and its underlay text so the two layers
 * match.
 */
using PelvaNix.Utilities;

using TMPro;

using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class TitleText : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private TMP_Text _underlayText;
        public void SetText(string text)
        {
            _text.SetText(text, true);
            _underlayText.SetText(text, true);
        }
    }
}
