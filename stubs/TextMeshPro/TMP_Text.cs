// Stand-in for TextMesh Pro's TMP_Text and TextMeshProUGUI (namespace TMPro): the string is kept, SetText formats as TextMesh Pro does ({0}, {0:2} for digits),
// and the text info and preferred sizes come from a plain layout: every character advances half
// the font size, lines break at '\n' and, with word wrapping on, at the rect's width.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_enableWordWrapping = true;

        public virtual Material fontSharedMaterial { get; set; }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public void SetText(string sourceText) => SetText(sourceText, true);

        public void SetText(string sourceText, bool sync) => text = sourceText;

        public void SetText(string sourceText, float arg0) => SetText(sourceText, arg0, 0, 0);

        public void SetText(string sourceText, float arg0, float arg1) => SetText(sourceText, arg0, arg1, 0);

        /// <summary>Replaces {0}, {1}, {2} with the arguments; {n:d} gives d decimals.</summary>
        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            float[] args = { arg0, arg1, arg2 };
            var builder = new StringBuilder();
            for (int i = 0; i < sourceText.Length; i++)
            {
                int close = sourceText[i] == '{' ? sourceText.IndexOf('}', i) : -1;
                if (close > i + 1 && int.TryParse(sourceText.Substring(i + 1, 1), out int index) && index < 3)
                {
                    string spec = sourceText.Substring(i + 2, close - i - 2);
                    int decimals = spec.StartsWith(":") && int.TryParse(spec.Substring(1), out int d) ? d : 0;
                    builder.Append(args[index].ToString("F" + decimals, CultureInfo.InvariantCulture));
                    i = close;
                }
                else
                {
                    builder.Append(sourceText[i]);
                }
            }
            text = builder.ToString();
        }

        /// <summary>
        /// Each character advances half the font size on a fixed grid, not by the font's glyph
        /// metrics as in TextMesh Pro. At font size 36 a rect 100 wide holds five characters a
        /// line: 5 × 18 = 90 fits, and the sixth makes 108 and wraps.
        /// </summary>
        private float CharacterAdvance => m_fontSize * 0.5f;
        private float LineHeight => m_fontSize * 1.2f;

        /// <summary>Lays the text out on the plain grid without changing this component's text.</summary>
        public TMP_TextInfo GetTextInfo(string text)
        {
            text = text ?? string.Empty;
            float width = rectTransform != null ? rectTransform.rect.width : 0f;
            bool wrap = m_enableWordWrapping && width > 0f;
            var info = new TMP_TextInfo();
            var characters = new List<TMP_CharacterInfo>(text.Length);
            int line = 0;
            int lineStart = 0;
            int lastSpace = -1;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\n')
                {
                    characters.Add(new TMP_CharacterInfo { character = c, index = i, lineNumber = line });
                    line++;
                    lineStart = i + 1;
                    lastSpace = -1;
                    continue;
                }
                if (wrap && (i - lineStart + 1) * CharacterAdvance > width && i > lineStart)
                {
                    // Breaks after the last space of the line, or at this character if there is none.
                    int breakAt = lastSpace >= lineStart ? lastSpace + 1 : i;
                    line++;
                    for (int j = breakAt; j < i; j++)
                    {
                        TMP_CharacterInfo moved = characters[j];
                        moved.lineNumber = line;
                        characters[j] = moved;
                    }
                    lineStart = breakAt;
                    lastSpace = -1;
                }
                if (c == ' ')
                    lastSpace = i;
                characters.Add(new TMP_CharacterInfo { character = c, index = i, lineNumber = line });
            }
            info.characterCount = characters.Count;
            info.characterInfo = characters.ToArray();
            info.lineCount = text.Length == 0 ? 0 : line + 1;
            info.lineInfo = new TMP_LineInfo[info.lineCount];
            for (int i = 0; i < info.lineCount; i++)
                info.lineInfo[i].lineHeight = LineHeight;
            return info;
        }

        public Vector2 GetPreferredValues(string text)
        {
            text = text ?? string.Empty;
            int longest = 0;
            foreach (string line in text.Split('\n'))
                longest = Mathf.Max(longest, line.Length);
            int lines = text.Split('\n').Length;
            // The preferred size comes from the same grid and never wraps, where TextMesh Pro
            // measures glyphs. At size 36, "ab\ncde" gives 3 × 18 = 54 wide and 2 × 43.2 = 86.4
            // high.
            return new Vector2(longest * CharacterAdvance, lines * LineHeight);
        }
    }

    public partial class TextMeshProUGUI : TMP_Text { }

    public partial class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }

    public partial struct TMP_LineInfo
    {
        public float lineHeight;
    }

    public partial struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
    }
}
