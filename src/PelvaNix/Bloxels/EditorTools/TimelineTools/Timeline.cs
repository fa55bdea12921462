/*
 * Keeps a row of pooled TimelineFrame views, one per animation frame, and the child order of the
 * active container is the frame order. Initialize caps and prepares the pool and must run first.
 * SpawnViews rebuilds every view from frame data. AddView inserts one view at a position and
 * renumbers the rest. ActivateView highlights one view and remembers its index for
 * UpdateActiveFrame. Removing a view hands its sprite back to the SpriteProvider and its object
 * back to the pool.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools.TimelineTools {
    public class Timeline : MonoBehaviour {

        [Space, Header("Objects")]
        [SerializeField] 
        private GameObject _framePrefab;

        [SerializeField] 
        private UIObjectPool _framePool;

        [SerializeField] 
        private RectTransform _dormantFramesContainer;
        
        [SerializeField] 
        private RectTransform _activeFramesContainer;

        [SerializeField]
        [Tooltip("Can Ignore for Art Editor")]
        private RectTransform _activeTabsContainer;
        public RectTransform ActiveTabsContainer => _activeTabsContainer;


        [SerializeField]
        [Tooltip("Can Ignore for Character Editor")]
        private AnimationTab _animationTab;
        public AnimationTab AnimationTab => _animationTab;

        
        private SpriteProvider _spriteProvider;

        private ITimelineListener _controller;


        private bool _isForArt;


        /// <summary>
        /// Set only by ActivateView. AddView and DeSpawnView do not adjust it, so after either call
        /// it may point at a different view until ActivateView runs again.
        /// </summary>
        public int ActiveViewIndex { get; private set; }


        public void Initialize(ITimelineListener listener, SpriteProvider spriteProvider, bool isForArt) {
            _controller = listener;
            _spriteProvider = spriteProvider;
            _framePool.TrySetMaxObjects(Decoration.MAX_FRAMES);
            _framePool.Initialize(_framePrefab, _dormantFramesContainer, _activeFramesContainer);

            _isForArt = isForArt;
        }
        
        public void SpawnViews(Frame[] frames, byte[] buffer) {
            // Clearing first makes the new views start at child 0, so a view's sibling index
            // matches its frame index.
            DeSpawnAllViews();

            // When the frames outnumber StackCount, for example 6 against 4, the pool is expanded
            // by the difference, here 2, before spawning.
            if (frames.Length > _framePool.StackCount) {
                _framePool.Expand(frames.Length - _framePool.StackCount);
            }
            
            foreach (var frame in frames) {
                var frameView = _framePool.Spawn().GetComponent<TimelineFrame>();
                frameView.Initialize(_controller, _spriteProvider, _isForArt);
                
                // One buffer is shared by all frames. Each frame fills it and UpdateDisplay reads
                // it before the next frame overwrites it.
                frame.GetRawTextureData(buffer);
                frameView.UpdateDisplay(buffer);
            }
        }

        public void AddView(int index, byte[] colorIndices) {
            // Once MAX_FRAMES views are active, the call does nothing.
            if (_activeFramesContainer.childCount >= Decoration.MAX_FRAMES) {
                return;
            }
            
            var frameView = _framePool.Spawn().GetComponent<TimelineFrame>();
            frameView.Initialize(_controller, _spriteProvider, _isForArt);
            frameView.UpdateDisplay(colorIndices);
            
            // Moving the new view shifts every later view by one, so all labels are renumbered
            // afterwards.
            frameView.transform.SetSiblingIndex(index);
            UpdateAllIndexLabels();
        }

        public void UpdateAllIndexLabels() {
            for (int i = 0; i < _activeFramesContainer.childCount; i++) {
                _activeFramesContainer.GetChild(i).GetComponent<TimelineFrame>().SetNumber(i);
            }
        }

        public void UpdateActiveFrame(byte[] colorIndices) {
            // Uses ActiveViewIndex as a child index, and GetChild throws if it is out of range.
            _activeFramesContainer.GetChild(ActiveViewIndex).GetComponent<TimelineFrame>().UpdateDisplay(colorIndices);
        }

        public void ActivateView(int index) {
            for (int i = 0; i < _activeFramesContainer.childCount; i++) {
                // Every view is visited, so only the one at index ends up active. An index out of
                // range deactivates all views but is still stored.
                _activeFramesContainer.GetChild(i).GetComponent<TimelineFrame>().SetActive(i == index);
            }

            ActiveViewIndex = index;
        }

        public int DeSpawnAllViews() {
            int framesToDeSpawn = _activeFramesContainer.childCount;
            
            if (framesToDeSpawn == 0) {
                return 0;
            }
            
            // The children are gathered first because despawning a child that moves out of the
            // container would shift the indices of a direct GetChild loop.
            GameObject[] framesToRemove = new GameObject[framesToDeSpawn];

            for (int i = 0; i < framesToDeSpawn; i++) {
                framesToRemove[i] = _activeFramesContainer.GetChild(i).gameObject;
            }
            
            foreach (var toRemove in framesToRemove) {
                toRemove.GetComponent<TimelineFrame>().DeSpawn();
                _framePool.DeSpawn(toRemove);
            }

            // Returns how many views were removed, or 0 if the container was already empty.
            return framesToDeSpawn;
        }


        /// <summary>
        /// The remaining views keep their old number labels until UpdateAllIndexLabels runs.
        /// </summary>
        public void DeSpawnView(int index) {
            var child = _activeFramesContainer.GetChild(index).gameObject;
            child.GetComponent<TimelineFrame>().DeSpawn();
            _framePool.DeSpawn(child);
        }

        public Sprite[] GetActiveSprites() {
            // Sprites are returned in child order, so entry i belongs to frame i.
            var sprites = new Sprite[_activeFramesContainer.childCount];

            for (int i = 0; i < _activeFramesContainer.childCount; i++) {
                var child = _activeFramesContainer.GetChild(i).GetComponent<TimelineFrame>();
                sprites[i] = child.FrameSprite;
            }
            
            return sprites;
        }
    }
}
