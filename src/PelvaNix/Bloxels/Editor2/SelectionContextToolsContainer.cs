/*
 * Keeps the selection's context tools container placed just below the current selection and shows
 * or hides it as the selection is pressed, released, created and dropped. Position comes from an
 * IWorldBoundsProvider each frame through Update and also right after creation or release, and
 * UITargetFollower converts that world point into placement of this RectTransform. The same
 * controller is passed on to the SecondaryToolContainer on this object. Initialize must run before
 * the object is first active, since Update reads the bounds provider without a check.
 */
using UnityEngine;
using DG.Tweening;

using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;

namespace PelvaNix.Bloxels.Editor2
{
    [RequireComponent(typeof(SecondaryToolContainer))]
    public sealed class SelectionContextToolsContainer : MonoBehaviour
    {
        ISecondaryToolsListener _controller;
        IWorldBoundsProvider _boundsProvier;

        [SerializeField, HideInInspector] SecondaryToolContainer _secondaryTools = default;
        [SerializeField] UITargetFollower _follower = default;

        void Reset()
        {
            // Runs in the editor when the component is added or reset, filling the hidden
            // serialized reference to the required SecondaryToolContainer.
            this.GetComponentForced(ref _secondaryTools);
        }

        public void Initialize(ISecondaryToolsListener controller, IWorldBoundsProvider boundsProvider)
        {
            _controller = controller;
            _boundsProvier = boundsProvider;

            _secondaryTools.Initialize(_controller);

            _follower.Initialize(transform as RectTransform);
        }

        public void HandleSelectionPointerDown()
        {
            // Hidden while the selection is being pressed or dragged; this also stops Update from
            // repositioning it.
            gameObject.SetActive(false);
        }

        public void HandleSelectionPointerUp()
        {
            gameObject.SetActive(true);

            // Repositioned immediately on showing so it does not sit at its old spot until the
            // next Update.
            UpdateDuplicateButtonPosition();
        }

        public void HandleSelectionCreated()
        {
            UpdateDuplicateButtonPosition();
        }

        public void HandleSelectionDropped()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs only while the object is active, so following stops whenever the container is
        /// hidden.
        /// </summary>
        void Update()
        {
            UpdateDuplicateButtonPosition();
        }

        /// <summary>
        /// The target is one unit below the bottom edge of the bounds, for example a center y of 10
        /// and a height of 4 give 10 - (2 + 1) = 7.
        /// </summary>
        void UpdateDuplicateButtonPosition()
        {
            Vector3 _selectionDuplicatePosition = _boundsProvier.WorldCenter;
            _selectionDuplicatePosition.y -= _boundsProvier.Size.y * 0.5f + 1;

            _follower.UpdatePosition(_selectionDuplicatePosition);
        }
    }
}
