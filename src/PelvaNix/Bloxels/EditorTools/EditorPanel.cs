/*
 * Base panel that snaps a RectTransform between a visible and a hidden anchored position and can
 * deactivate itself when hidden. Show and Hide first stop any show or hide tween a subclass has
 * started, then set the position at once. Hide also raises OnHide.
 */
using DG.Tweening;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public class EditorPanel : MonoBehaviour
    {
        [Header("Wires")]
        [SerializeField]
        private RectTransform _selfRect;
        [Space]
        [Header("Settings")]
        [SerializeField]
        protected Vector2 visiblePosition;
        [SerializeField]
        protected Vector2 hiddenPosition;
        [SerializeField]
        protected float duration = 0.3f;
        [SerializeField]
        protected Ease ease;
        [SerializeField]
        protected bool setInactiveOnHide = true;
        public EditorState.Mode mode;
        /// <summary>
        /// Assigned by subclasses; KillTweens stops them before any position change.
        /// </summary>
        protected Tweener showTweener;
        protected Tweener hideTweener;
        public delegate void HandleShow(EditorPanel panel);
        public event HandleShow OnShow;
        public delegate void HandleHide(EditorPanel panel);
        public event HandleHide OnHide;

        public virtual void Show()
        {
            KillTweens();

            // With setInactiveOnHide, the object is off while hidden, so Show must turn it back
            // on.
            if (setInactiveOnHide)
            {
                gameObject.SetActive(true);
            }
            
            _selfRect.anchoredPosition = visiblePosition;
        }

        public virtual void Hide()
        {
            KillTweens();

            _selfRect.anchoredPosition = hiddenPosition;
            // Raised before deactivation, so listeners still see the panel active.
            OnHide?.Invoke(this);

            if (setInactiveOnHide)
            {
                gameObject.SetActive(false);
            }
        }

        public virtual void KillTweens()
        {
            if (showTweener != null && showTweener.IsPlaying())
            {
                showTweener.Kill();
            }
            if (hideTweener != null && hideTweener.IsPlaying())
            {
                hideTweener.Kill();
            }
        }
    }
}
