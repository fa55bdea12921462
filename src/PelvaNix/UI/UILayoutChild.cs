using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.UI
{
    /// <summary>
    /// Child of UIRectSizeAdjuster which automatically registers itself
    /// and triggers layouts on changed.
    /// </summary>
    [ExecuteInEditMode]
     public class UILayoutChild : ExposableMonoBehaviour
    {
        /// <summary>
        /// Raised whenever size or position is set through this component.
        /// </summary>
        public delegate void HandleLayout();

        /// <summary>
        /// Layout triggers on Size and Position changed
        /// </summary>
        public event HandleLayout OnLayout = null;

        // is set to public so we can get it in the editor when we do not have one
        [HideInInspector]
        public RectTransform rect = null;

        [ExposeProperty]
        public Vector2 size
        {
            get { return rect.sizeDelta; }
            // Only changes made through this property raise OnLayout. Writing to rect directly
            // does not.
            set { rect.sizeDelta = value; OnLayout?.Invoke(); }
        }

        [ExposeProperty]
        public Vector2 position
        {
            get { return rect.anchoredPosition; }
            set { rect.anchoredPosition = value; OnLayout?.Invoke(); }
        }

        private UIRectSizeAdjuster _parent = null;
        [ExecuteInEditMode]
        private void Awake()
        {
            // If the object has no parent adjuster, _parent is null and the next line throws.
            rect = transform as RectTransform;
            _parent = GetComponentInParent<UIRectSizeAdjuster>();
            // The check stops a duplicate entry when Awake runs again in the editor.
            if (_parent.children.Contains(this) == false)
            {
                _parent.children.Add(this);
                OnLayout?.Invoke();
            }
        }

        [ExecuteInEditMode]
        private void OnDestroy()
        {
            // Needs the same parent found in Awake. If it was never set, this throws.
            if (_parent.children.Contains(this) == true)
            {
                _parent.children.Remove(this);
                OnLayout?.Invoke();
            }
        }
    }
}
