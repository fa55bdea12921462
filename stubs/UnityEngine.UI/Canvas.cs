// Stand-in for Unity's Canvas, CanvasGroup and CanvasRenderer (namespace UnityEngine): they keep
// their settings; nothing is drawn. CanvasGroup's interactable is read by Selectable as Unity
// reads it.
namespace UnityEngine
{
    public sealed partial class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        /// <summary>Nothing to bring up to date: no canvas is laid out or drawn.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed partial class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed partial class CanvasRenderer : Component
    {
    }
}
