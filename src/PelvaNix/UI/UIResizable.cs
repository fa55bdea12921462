using PelvaNix.Utilities.Tweening;
using UnityEngine;

namespace PelvaNix.UI
{
    /// <summary>
    /// Resizes its RectTransform to a new size over a duration, from whatever size it has then.
    /// Initialize must run before Resize.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class UIResizable : MonoBehaviour
    {
        [SerializeField] private bool _blockInputWhileResizing;

        private RectSizeTween _sizeTween;

        public RectTransform rectTransform => (RectTransform)transform;

        public void Initialize()
        {
            Vector2 size = rectTransform.rect.size;
            _sizeTween = new RectSizeTween(rectTransform, size, size, _blockInputWhileResizing);
        }

        public void Resize(Vector2 size, float transitionDuration)
        {
            _sizeTween.ChangeValues(rectTransform.rect.size, size, false);
            _sizeTween.Replay(transitionDuration);
        }
    }
}
