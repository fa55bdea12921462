/*
 * Runs a scrolling library grid split into one container per asset type, where only the cells on
 * screen hold real views. Reload cancels pending work, resets placeholders and layout, and asks
 * the data service for the id lists of the current category. HandleGetCountsResponse turns those
 * lists into placeholders and starts tracking scrolling and managed updates. Each scroll change
 * recomputes the visible range, attaches pooled views to visible placeholders, detaches the rest
 * and rebuilds the set of visible ids. ManagedUpdate fills cells from the cache and, at most once
 * per request interval, fetches display data for the remaining ids; _reloadCount makes responses
 * from before a reload be dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Library
{
    [DisallowMultipleComponent]
	  [RequireComponent( typeof( ScrollRect ) )]
    public sealed class LibraryContentContainer : MonoBehaviour, IUpdate, IHandleServerError
    {
        /// <summary>
        /// Order matters: index i here matches _containerPools[i], the containerIndex of
        /// ContentViewIndex2D, and the first ASSET_CATEGORIES entries walked by
        /// TrySetViewsFromServer.
        /// </summary>
        [SerializeField]
        private ContentContainer[] _assetContainers = null;
        [SerializeField]
        private ScrollRect _scrollRect = null;
        [SerializeField]
        private GameObject _poolContainer = null;
        /// <summary>
        /// Cells per row, used both to size cells and to turn a row index into a first cell index
        /// in GetFirstVisibleIndex.
        /// </summary>
        [SerializeField]
        private int _columnCount = 0;
        private LibraryController _controller = null;
        /// <summary>
        /// Per-type id lists from the last ids response; a server result's cell index is the
        /// position of its id in its type's list.
        /// </summary>
        private LibraryInitResponse _originalIds = null;
        /// <summary>
        /// Display data keyed by asset server id, emptied on every new ids response so results from
        /// an earlier category or search are not reused.
        /// </summary>
        private Dictionary<string, CachedResponse> _cachedData = new Dictionary<string, CachedResponse>();
        /// <summary>
        /// Ids of visible placeholders still lacking data, rebuilt on each visible-range pass,
        /// shrunk by the cache pass and sent by TryFetchAssets.
        /// </summary>
        private LibraryQueryRequest _visibleIdsMetaRequest = new LibraryQueryRequest();
        private Camera _renderCamera = null;
        /// <summary>
        /// Data service job handles; 0 means no job is in flight, and positive values are what
        /// CancelJob receives.
        /// </summary>
        private int _fetchIdsRoutine = 0;
        private int _fetchVisibleRoutine = 0;
        /// <summary>
        /// Bumped by every Reload and captured by each display-data request, so a response whose
        /// captured value no longer matches is ignored.
        /// </summary>
        private int _reloadCount = 0;

        private bool _firstLoad = true;
        private float _contentTop;
        private float _contentBottom;
        private GridLayoutGroup _layoutTemplate = null;
        private LibraryContentViewPlaceholderPool _placeholderPool = null;
        private ISpawner<ILibraryView>[] _containerPools = null;
        /// <summary>
        /// Placeholders that currently have a view, keyed by container and cell; the trimming
        /// methods detach entries positioned before the first visible key or after the last one.
        /// </summary>
        private SortedList<ContentViewIndex2D, LibraryContentViewPlaceholder> _activeViews = new SortedList<ContentViewIndex2D, LibraryContentViewPlaceholder>();
        /// <summary>
        /// Scratch list reused by the cache pass so no new list is allocated on each update.
        /// </summary>
        private List<string> _idBuffer = new List<string>( 32 );

        private const int ASSET_CATEGORIES = 4;
        
        public int ColumnCount
        {
            set { _columnCount = value; }
        }
        [SerializeField]
        private float _requestInterval;
        private float _timeOfLastRequest;

        [SerializeField]
        private HashSetIUpdate _updateGroup = null;
        public HashSetIUpdate UpdateGroup
        {
            get { return _updateGroup; }
        }

        public NotificationCenter Notifications
        {
            get { return SingletonComponent<NotificationCenter>.Instance; }
        }
        
        /// <summary>
        /// Must run before Reload; the parent canvas's world camera is used for the screen-space
        /// conversions in GetFirstVisibleIndex.
        /// </summary>
        public void Initialize(LibraryController controller)
        {
            _controller = controller;
            _renderCamera = GetComponentInParent<Canvas>().worldCamera;
        }

        /// <summary>
        /// Shows only the containers whose type is active; _layoutTemplate ends as the grid of the
        /// last active one and keeps its old value when none is active.
        /// </summary>
        private void ActivateContainersForCurrentTypes()
        {
            foreach (var container in _assetContainers)
            {
                var state = _controller.TypeIsActive(container.type);

                container.containerElement.gameObject.SetActive(state);

                if (state)
                    _layoutTemplate = container.gridLayout;
            }
        }

        /// <summary>
        /// Stops tracking and cancels both jobs before anything is rebuilt, so no old callback can
        /// write into the new placeholders. The AssetPacks case sends nothing when PackId is empty,
        /// and None matches no case, so the grid then stays empty and untracked.
        /// </summary>
        public void Reload()
        {
            StopTracking();
            _reloadCount++;
            if( _fetchVisibleRoutine > 0 )
            {
                SingletonComponent<ServicesManager>.Instance.DataService.CancelJob( _fetchVisibleRoutine );
                _fetchVisibleRoutine = 0;
            }
            ClearAllPlaceholders();
            ActivateContainersForCurrentTypes();
            AdjustContainerSizes();
	        // 1 is the top of a vertical ScrollRect, so every reload starts at the first row.
	        _scrollRect.verticalNormalizedPosition = 1.0f;
	        
            switch (_controller.CurrentCategory)
            {
                case LibraryController.Category.MyStuff:
		                // Without a session no request is made, and tracking stays stopped from
		                // the start of Reload.
		                if( !UserSessionPrefs.HasActiveSession() )
		                {
		                    Notifications.NotifyUserLogoutAndReturnHome();
		                    return;
		                }
                    _fetchIdsRoutine = SingletonComponent<ServicesManager>.Instance.DataService.GetLibraryIdsForUser( UserSessionPrefs.ActiveUser._id, new LibraryInitRequest( _controller.SearchTerm, "_id", false ), HandleGetCountsResponse, HandleServerError );
                    break;

                case LibraryController.Category.Class:
                    if( !UserSessionPrefs.HasActiveEduSession() )
                    {
                        Notifications.NotifyUserLogoutAndReturnHome();
                        return;
                    }
                    _fetchIdsRoutine = SingletonComponent<ServicesManager>.Instance.DataService.GetLibraryIdsForClassroom( UserSessionPrefs.Classroom?._id, new LibraryInitRequest( _controller.SearchTerm, "_id", false ), HandleGetCountsResponse, HandleServerError );
                    break;

                case LibraryController.Category.AssetPacks:
                    if (!string.IsNullOrEmpty(_controller.PackId))
                        _fetchIdsRoutine = SingletonComponent<ServicesManager>.Instance.DataService.GetLibraryIdsForAssetPack( new PackInitRequest( _controller.PackId, _controller.SearchTerm, "_id", false ), HandleGetCountsResponse, HandleServerError );
                    break;
            }
        }
        
#region Monobehaviour
        private void Reset()
        {
            var scrollRect = GetComponent<ScrollRect>();

            if( _scrollRect != scrollRect )
                _scrollRect = scrollRect;
        }

        /// <summary>
        /// The pool order must match _assetContainers, since the view for container i is spawned
        /// from _containerPools[i].
        /// </summary>
        private void Awake()
        {
            _placeholderPool = _poolContainer.GetComponent<LibraryContentViewPlaceholderPool>();
            _containerPools = new ISpawner<ILibraryView>[] 
            { 
                _poolContainer.GetComponent<GameContentViewPool>(),
                _poolContainer.GetComponent<CharacterContentViewPool>(),
                _poolContainer.GetComponent<ArtContentViewPool>(),
                _poolContainer.GetComponent<BackgroundContentViewPool>()
            };
        }
        
        /// <summary>
        /// Stops scroll and update callbacks while hidden and cancels an ids request still in
        /// flight.
        /// </summary>
        private void OnDisable()
        {
            StopTracking();
        }
        #endregion
        
        /// <summary>
        /// Cached ids are stripped first so that only uncached ids can be fetched; the fetch itself
        /// is throttled by _requestInterval.
        /// </summary>
        public void ManagedUpdate()
        {
            PopulateViewsFromCacheAndUpdateRequest( _visibleIdsMetaRequest );

            if( ( Time.time - _timeOfLastRequest ) >= _requestInterval )
                TryFetchAssets();
        }

        public void ClearAllPlaceholders()
        {
          foreach (var container in _assetContainers)
            container.ClearPlaceholders();
        }

        /// <summary>
        /// Callback of the ids request. Listener registration depends on Add returning true, so a
        /// second response without StopTracking in between does not register the scroll handler
        /// twice. Sizes are recomputed after the placeholders exist, and _activeViews is emptied
        /// before the first visible-range pass because the old placeholders are gone.
        /// </summary>
        private void HandleGetCountsResponse( LibraryInitResponse response )
        {
            _originalIds = response;
            _cachedData.Clear();
            
            if( _updateGroup.Values.Add( this ) )
                _scrollRect.onValueChanged.AddListener( LibraryController_HandleScrollPositionChanged );

            foreach ( var container in _assetContainers )
                container.InitializePlaceholders( _placeholderPool, response[container.type] );

            ActivateContainersForCurrentTypes();
            AdjustContainerSizes();
            _activeViews.Clear();
            CalculateVisibleRangeAndAttachViews();
            
            _fetchIdsRoutine = 0;
        }

        /// <summary>
        /// Each step does nothing when tracking is already stopped, so Reload and OnDisable can
        /// both call this.
        /// </summary>
        private void StopTracking()
        {
            if( _fetchIdsRoutine > 0 )
            {
                SingletonComponent<ServicesManager>.Instance.DataService.CancelJob( _fetchIdsRoutine );
                _fetchIdsRoutine = 0;
            }

            _updateGroup.Values.Remove( this );
            _scrollRect.onValueChanged.RemoveListener( LibraryController_HandleScrollPositionChanged );
        }

        /// <summary>
        /// Sends nothing when no ids are pending or a request is already in flight, and hides the
        /// loading cover in both cases. On success the cells are filled and the cover is hidden
        /// after the atlas update at the end of the frame. On error the handle is cleared so a
        /// later update can send again.
        /// </summary>
        private void TryFetchAssets()
        {
            if (_visibleIdsMetaRequest.IsEmpty)
            {
                _controller.ShowLoadingCover(false);
                return;
            }
        
            if( _fetchVisibleRoutine > 0 )
            {
                _controller.ShowLoadingCover(false);
                return;
            }

            _timeOfLastRequest = Time.time;
            // Copied into a local so the callback compares the count at send time with the current
            // one.
            int reloadCount = _reloadCount;
            _fetchVisibleRoutine = SingletonComponent<ServicesManager>.Instance.DataService.GetLibraryDisplayMetaForIds( _visibleIdsMetaRequest, response => 
            {
                // A response to a request sent before the last reload is for the old ids.
                if( reloadCount != _reloadCount )
                    return;
                TrySetViewsFromServer( _visibleIdsMetaRequest, response );
                StartCoroutine(Wait(0f, SpriteProvider.Instance.ForceUpdateAllAtlases, true,
                    () =>
                    {
                        _controller.ShowLoadingCover(false);
                    }));
                
            }, error =>
            {
                _fetchVisibleRoutine = 0;
                HandleServerError( error );
            } );
        }
        
        /// <summary>
        /// Waits either for the end of the frame or for the given seconds, never both, then runs
        /// the action before the callback; either may be null.
        /// </summary>
        IEnumerator Wait(float time, Action action, bool waitForEndOfFrame, Action callback)
        {
            if (waitForEndOfFrame) yield return new WaitForEndOfFrame();
            else yield return new WaitForSeconds(time);
            action?.Invoke();
            callback?.Invoke();
        }

        /// <summary>
        /// For each container, ids found in the cache initialise their cell from the cached index
        /// and data, and the rest go back into the request. Example: Art ids [a, b, c] with b
        /// cached puts b's data into its cell and leaves [a, c].
        /// </summary>
        private void PopulateViewsFromCacheAndUpdateRequest( LibraryQueryRequest request )
        {
            for( int i = 0; i < _assetContainers.Length; i++ )
            {
                var container = _assetContainers[i];
                var assetType = container.type;
                var ids = request[assetType];

                _idBuffer.Clear();

                foreach( string id in ids )
                {
                    if ( _cachedData.TryGetValue( id, out CachedResponse response ) )
                        container.InitializeCell( response.index2d.cellIndex, response.data, _controller.ViewSelectedAction );
                    else
                        _idBuffer.Add( id );
                }

                // Rewritten in place so the request keeps the same list object.
                ids.Clear();
                ids.AddRange( _idBuffer );
            }
        }
        
        /// <summary>
        /// Used by the retry popup to reload after a short pause.
        /// </summary>
        private IEnumerator ReloadDelayed(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Reload();
        }

        /// <summary>
        /// Clears the job handle first so TryFetchAssets may send again. Each returned cell goes to
        /// the position of its id in _originalIds; an id third in its type's list fills cell 2. It
        /// is then cached with container index i. Each id is cached once, because ids already
        /// cached are stripped before a request is sent.
        /// </summary>
        private void TrySetViewsFromServer( LibraryQueryRequest originalRequest, LibraryQueryResponse response )
        {
            _fetchVisibleRoutine = 0;

            for (int i = 0; i < ASSET_CATEGORIES; i++)
            {
                var container = _assetContainers[i];
                var assetType = container.type;
                var originalIds = originalRequest[assetType];
                var cells = response[assetType];

                if( cells.Length == 0 )
                    continue;

                foreach( var cell in cells )
                {
                    var cellIndex = _originalIds[assetType].IndexOf( cell._id );

                    container.InitializeCell( cellIndex, cell, _controller.ViewSelectedAction );
                    _cachedData.Add( cell._id, new CachedResponse( new ContentViewIndex2D( i, cellIndex ), cell ) );
                }
            }
        }

        private void CalculateMaxVisibleCells( GridLayoutGroup layoutTemplate, Vector2 viewportSize, out int max )
        {
            int horizontalCount = 0;
            float nextRightEdge = 0f;
            float totalWidth = viewportSize.x - layoutTemplate.padding.horizontal;

            while ((nextRightEdge += layoutTemplate.cellSize.x) < totalWidth)
            {
                nextRightEdge += layoutTemplate.spacing.x;
                horizontalCount++;
            }
            
            int verticalCount = 0;
            float nextBottomEdge = 0f;
            float thresholdColumnHeight = ( layoutTemplate.cellSize.y + layoutTemplate.spacing.y ) * ( 1 + Mathf.CeilToInt( viewportSize.y / ( layoutTemplate.cellSize.y + layoutTemplate.spacing.y ) ) );

            while ( ( nextBottomEdge += layoutTemplate.cellSize.y ) < thresholdColumnHeight )
            {
                nextBottomEdge += layoutTemplate.spacing.y;
                verticalCount++;
            }

            max = horizontalCount * verticalCount;
        }
        
        private void LibraryController_HandleScrollPositionChanged( Vector2 value )
        {
            CalculateVisibleRangeAndAttachViews();
        }

        /// <summary>
        /// Detaches views before the first visible cell, then walks placeholders from there across
        /// the active containers. Each visible one adds its id to the request and gets a spawned
        /// view if its cell has none. Visible cells are treated as one unbroken run in
        /// container-then-cell order, so the first cell that is not visible ends the walk and trims
        /// everything after the last visible index.
        /// </summary>
        private void CalculateVisibleRangeAndAttachViews()
        {
            CalculateScrollContentBounds( _scrollRect, out _contentTop, out _contentBottom );

            var firstVisibleIndex = GetFirstVisibleIndex();
            UninitializeAllPreviousFromIndex( firstVisibleIndex );

            int typesCount = _assetContainers.Length;
            int typesIndex = firstVisibleIndex.containerIndex;
            int iterationIndex = firstVisibleIndex.cellIndex;
            var contentIndex = firstVisibleIndex;

            _visibleIdsMetaRequest.Clear();
            for ( int i = typesIndex; i < typesCount; i++ )
            {
                var container = _assetContainers[i];

                if ( !_controller.TypeIsActive( container.type ) )
                    continue;

                var spawner = _containerPools[i];
                var placeholders = container.placeHolders;
                int count = placeholders.Count;

                for( int j = iterationIndex; j < count; j++ )
                {
                    var placeholder = placeholders[j];

                    if ( CheckVisibility( placeholder.rectTransform, _scrollRect.content ) )
                    {
                        _visibleIdsMetaRequest[container.type].Add(placeholder.AssetServerId);

                        contentIndex = new ContentViewIndex2D( i, j );

                        if ( !container.CheckCellIsActive( j ) )
                        {
                            container.AttachView( j, spawner.Spawn() );
                            _activeViews.Add( contentIndex, placeholder );
                        }
                    }
                    else
                    {
                        UninitializeAllNextFromIndex( contentIndex );
                        return;
                    }
                }

                iterationIndex = 0; //Begin from cell 0 on next cell container
            }

            // The walk reached the end of every container, so only entries after the last visible
            // index are detached.
            UninitializeAllNextFromIndex( contentIndex );
        }

        /// <summary>
        /// IndexOfKey gives the key's position, or -1 when the key is absent, which removes
        /// nothing. Entries are removed from back to front. Example: keys (0,3), (0,4), (0,5) with
        /// first visible (0,5) gives 2, which detaches (0,4) and then (0,3).
        /// </summary>
        private void UninitializeAllPreviousFromIndex(ContentViewIndex2D contentIndex)
        {
            int startIndex = _activeViews.IndexOfKey(contentIndex);

            while (startIndex > 0)
            {
                _activeViews.Values[ --startIndex ].DetachView();
                _activeViews.RemoveAt(startIndex);
            }
        }

        /// <summary>
        /// Removes every entry after the key by removing at the same position repeatedly as the
        /// list shifts. Example: five entries with the key at 1 gives start 2, and three removals
        /// at position 2. Nothing happens when the key is missing or is the last entry.
        /// </summary>
        private void UninitializeAllNextFromIndex( ContentViewIndex2D contentIndex )
        {
            int startIndex = _activeViews.IndexOfKey( contentIndex );

            if( startIndex >= 0 && startIndex < _activeViews.Keys.Count - 1 )
                startIndex++;
            else
                return; //The contentIndex supplied is the only view attached or error

            int count = _activeViews.Count;

            for ( int i = startIndex; i < count; i++ )
            {
                _activeViews.Values[ startIndex ].DetachView();
                _activeViews.RemoveAt( startIndex );
            }
        }

        /// <summary>
        /// Content-space y runs negative downward, so the absolute value of y plus height times
        /// pivot is the placeholder's distance from the content top. It counts as visible when its
        /// top or bottom edge lies strictly inside the visible band. Example: height 100, pivot
        /// 0.5, y -250 gives top 200 and bottom 300; with the band 250..850 the bottom edge is
        /// inside.
        /// </summary>
        private bool CheckVisibility( RectTransform rectTransform, Transform scrollContent )
        {
            var cachedScrollSpacePosition = scrollContent.InverseTransformPoint( rectTransform.position );

            float localScrollHeight = rectTransform.rect.size.y;
            float placeholderTopPosition = Mathf.Abs( cachedScrollSpacePosition.y + localScrollHeight * rectTransform.pivot.y );
            bool bottomEdgeVisible = ( placeholderTopPosition + localScrollHeight > _contentTop && placeholderTopPosition + localScrollHeight < _contentBottom );
            bool topEdgeVisible = ( placeholderTopPosition > _contentTop && placeholderTopPosition < _contentBottom );

            return bottomEdgeVisible || topEdgeVisible;
        }

        /// <summary>
        /// Distance scrolled from the top is (1 - normalized) times the scrollable excess. Example:
        /// content 2000, viewport 600, position 0.75 gives top 350 and bottom 950.
        /// </summary>
        private static void CalculateScrollContentBounds(ScrollRect scrollRect, out float contentTop, out float contentBottom)
        {
            float viewportHeight = scrollRect.viewport.rect.height;

            contentTop = ( 1.0f - scrollRect.verticalNormalizedPosition ) * ( scrollRect.content.rect.height - viewportHeight );
            contentBottom = contentTop + viewportHeight;
        }
        
        /// <summary>
        /// Screen y grows upward, so the first active container whose bottom lies below the
        /// viewport top is the first one reaching the viewport. The row at the viewport top is
        /// converted to its first cell; row 3 with 4 columns gives cell 12. It falls back to (0, 0)
        /// when no container matches.
        /// </summary>
        private ContentViewIndex2D GetFirstVisibleIndex()
        {
            var bounds = _scrollRect.viewport.RectTransformToScreenRect( _renderCamera );

            for (int i = 0; i < _assetContainers.Length; i++)
            {
                var container = _assetContainers[i];

                if( !container.IsActive )
                    continue;

                var assetBounds = ( container.containerElement.transform as RectTransform ).RectTransformToScreenRect( _renderCamera );

                    if (assetBounds.min.y < bounds.max.y && container.gridLayout.ScreenPointToRowIndex(_renderCamera, bounds.max.y, _columnCount, out int rowIndex))
                        return new ContentViewIndex2D(i, rowIndex * _columnCount);
            }

            return new ContentViewIndex2D( 0, 0 );
        }
        
        /// <summary>
        /// Needs _layoutTemplate, which ActivateContainersForCurrentTypes sets. Every container
        /// gets the same cell size; a width of 100 gives a height of about 116.2. Inactive
        /// containers get a minHeight of 0 so they take no space. Canvases are then updated so the
        /// positions read by CheckVisibility are current.
        /// </summary>
        private void AdjustContainerSizes()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate( _layoutTemplate.transform as RectTransform ); //Refresh width so it can be used to calculate new cell size
            float cellWidth = _layoutTemplate.GetMaxCellWidthForConstraint( _columnCount );
            float cellHeight = cellWidth * 1.1617646f; //Constant ratio
            
            for (int i = 0; i < _assetContainers.Length; i++)
            {
                var container = _assetContainers[i];
                var rectTransform = container.gridLayout.transform as RectTransform;

                container.gridLayout.cellSize = new Vector2( cellWidth, cellHeight );
                LayoutRebuilder.ForceRebuildLayoutImmediate( rectTransform );
                container.containerElement.minHeight = _controller.TypeIsActive( container.type ) ? rectTransform.rect.size.y : 0f;
            }

            Canvas.ForceUpdateCanvases();
        }
        
        #region IHandleServerError
        /// <summary>
        /// Uses the error's own message as the popup text.
        /// </summary>
        public void HandleServerError(ServerError error)
        {
            HandleServerErrorWithMessage(error, error.message);
        }
        public void HandleServerErrorWithMessage(ServerError error, string message)
        {
            // Connection problems are left to the notification center's own messaging; other
            // errors get a retry popup that reloads after one second and destroys itself.
            if (Notifications.TryConnectionMessaging(error))
                return;
            
            var alert = Notifications.PopupGenericRetryMessage();
            alert.Initialize("Uh Oh", message, () =>
            {
                StartCoroutine(ReloadDelayed(1.0f));
                Destroy(alert.gameObject);
            });
        }
        #endregion

        /// <summary>
        /// Pairs a cell's container and cell index with its display data, so a cached id can refill
        /// its cell without a request.
        /// </summary>
        private struct CachedResponse
        {
            public readonly ContentViewIndex2D index2d;
            public readonly LibraryQueryResponseData data;

            public CachedResponse( ContentViewIndex2D index2d, LibraryQueryResponseData data )
            {
                this.index2d = index2d;
                this.data = data;
            }
        }
    }
}
