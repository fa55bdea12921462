/*
 * Holds one grid slot for an asset id while the real view is pooled elsewhere. A view is attached
 * when the slot becomes visible and detached, which despawns it, when the slot leaves the visible
 * range.
 */
using PelvaNix.Utilities;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;

namespace PelvaNix.Bloxels.Library
{
    [DisallowMultipleComponent, RequireComponent( typeof( RectTransform ) )]
    public sealed class LibraryContentViewPlaceholder : MonoBehaviour, IPooledComponent< LibraryContentViewPlaceholder, LibraryContentViewPlaceholderPool >, IReturnToPool
    {
        public LibraryContentViewPlaceholderPool Pool { get; set; }

        public ILibraryView AttachedView
        {
            get { return _attachedView; }
        }

        public bool HasViewAttached
        {
            get { return _attachedView != null; }
        }

        public string AssetServerId { get; private set; }

        [SerializeField, HideInInspector]
        public RectTransform rectTransform = null;

        private ILibraryView _attachedView;

        private void Reset()
        {
            rectTransform = transform as RectTransform;
        }

        public void Initialize( string assetServerId )
        {
            AssetServerId = assetServerId;
        }

	    /// <summary>
	    /// Returns false and does nothing when no view is attached, so data for an off-screen slot
	    /// is dropped.
	    /// </summary>
	    public bool TrySetViewMeta( LibraryQueryResponseData data )
	    {
		    if( !HasViewAttached )
			    return false;

		    _attachedView.Initialize( data );

		    return true;
	    }

        /// <summary>
        /// Parents the view at the slot's local origin with unit scale, then sizes it to the slot's
        /// rect on both axes using its current anchors.
        /// </summary>
        public void AttachView( ILibraryView view )
        {
            var viewRect = view.Rect;

            viewRect.SetParent( rectTransform );
            viewRect.localPosition = Vector3.zero;
            viewRect.localScale = Vector3.one;
            
            var thisRectSize = rectTransform.rect.size;
            
            viewRect.SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, thisRectSize.x );
            viewRect.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, thisRectSize.y );

            _attachedView = view;
        }

        /// <summary>
        /// Detaches the view first, then clears the id before returning to Pool, which must already
        /// be set.
        /// </summary>
        public void Despawn()
        {
            DetachView();
            AssetServerId = null;
            Pool.Despawn( this );
        }

        /// <summary>
        /// Returns the view to its pool via its Despawn; does nothing when no view is attached.
        /// </summary>
        public void DetachView()
        {
            if( _attachedView != null )
            {
                _attachedView.Despawn();
                _attachedView = null;
            }
        }
    }
}
