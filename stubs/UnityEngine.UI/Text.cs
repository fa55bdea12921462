// Stand-in for Unity's legacy UnityEngine.UI.Text: keeps the string and its settings; no glyphs
// are laid out, so the preferred sizes are estimates from the character count and font size.
namespace UnityEngine.UI
{
    public partial class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }

        public virtual float preferredWidth => m_Text.Length * fontSize * 0.5f;
        public virtual float preferredHeight => fontSize * lineSpacing;
    }
}
