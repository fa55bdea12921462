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

        public int fontSize { get; set; } = 14;

        public virtual float preferredWidth => m_Text.Length * fontSize * 0.5f;
        public virtual float preferredHeight => fontSize;
    }
}
