/*
 * Drives the game builder canvas. Show hides the pixel paint board and reveals the game editor
 * container and the quick-art panel, and Hide turns those off along with the test button. Create
 * asks the data service for a random background for the active user and classroom. It then builds
 * a default game around that background, or around a solid background when none comes back or the
 * request fails, and passes the game to the asset manager. The resulting metadata goes to the
 * optional callback. UpdateFromCapture forwards captured block colors to the GameEditor that Awake
 * caches.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.UI;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels
{
    [RequireComponent(typeof(GridInputReceiver))]
    public sealed class GameBuilderCanvas : UIMoveable
    {
        private EditorState _editorState;
        [SerializeField] private GameObject _gameEditorContainer;
        [SerializeField] private GameQuickArtPanel _quickArtPanel;    
        [SerializeField] private PlayEditSwapButton _testButton;
        private GameEditor _gameEditor;

        protected override void Awake()
        {
            base.Awake();
            _gameEditor = _gameEditorContainer.GetComponent<GameEditor>();
            _editorState = EditorState.Instance;
        }

        /// <summary>
        /// An empty override, so the base Start body does not run for this canvas.
        /// </summary>
        protected override void Start() { }

        public override DG.Tweening.Tweener Show()
        {
            base.Show();
            PixelEditorPaintBoard.Instance.Hide();
            _gameEditorContainer.SetActive(true);
            _quickArtPanel.Show();
            // Returns null instead of a tween, so callers have nothing to chain or wait on.
            return null;
        }

        public override DG.Tweening.Tweener Hide()
        {
            base.Hide();
            _gameEditorContainer.SetActive(false);
            _quickArtPanel.Hide();
            _testButton.Hide();
            return null;
        }

        public void Create(System.Action<IAssetMetaData> callback = null)
        {
            // Classroom may be null, in which case the null-conditional passes a null classroom
            // code.
            ServicesManager.Instance.DataService.GetRandomBackgroundForUser(UserSessionPrefs.ActiveUser._id, UserSessionPrefs.Classroom?.code, (randomBg) =>
            {
                Background bg;

                if (randomBg != null)
                {
                    // Split yields both the metadata and the background, and only the background
                    // is used here.
                    randomBg.Split(out AssetMetaData<Background> meta, out bg);
                    var game = CreateDefaultGame(bg);
                    AssetManager.Instance.Create<Game>(game, (metaData) =>
                    {
                        callback?.Invoke(metaData);
                    });
                }
                else
                {
                    var game = CreateDefaultGame(null);
                    AssetManager.Instance.Create<Game>(game, (metaData) =>
                   {
                       callback?.Invoke(metaData);
                   });

                }
            }, (error) =>
            {
                // On error a game is still created with the fallback background, so all three
                // paths end in AssetManager.Create and the callback.
                var game = CreateDefaultGame(null);
                AssetManager.Instance.Create<Game>(game, (metaData) =>
                {
                    callback?.Invoke(metaData);
                });
            });
        }

        private Game CreateDefaultGame(Background bg)
        {
            // When no background is given, CreateSolidBackground(5, 100) supplies one.
            var game = new Game(DefaultAssets.Instance.DefaultCharacter, bg ?? PelvaNix.Bloxels.DataStructures.Utilities.CreateSolidBackground(5, 100));

            // Index 4 of the default decorations is used for every floor block, so that list needs
            // at least five entries.
            var decoration = DefaultAssets.Instance.Decorations[4];

            Debug.LogWarning("Passing dummy config data into default game. Might wanna revisit this.");

            // The floor is laid out from the start coordinate after SnapToGridBottomLeft has
            // snapped it with 13 and 13.
            var playerStart = PelvaNix.Utilities.IntPoint2DExtensions.SnapToGridBottomLeft((Game.DefaultPlayerStartCoordinate), 13, 13);

            // Lays a floor two rows tall and 25 columns wide, from 6 columns left of the snapped
            // start to 18 right of it. For example, a snapped start of (13, 13) fills columns 7 to
            // 31 in rows 13 and 14.
            for (int row = playerStart.y; row < playerStart.y + 2; row++)
            {
                for (int col = playerStart.x - 6; col < playerStart.x + 19; col++)
                {
                    // A new Block is built for each cell, so no two cells share an instance.
                    var block = new Block((byte)4, decoration, ConfigData.Create((byte)4, 0, null), null);
                    game.SetBlockAtLocation(col, row, block);
                }
            }
            return game;
        }

        public void UpdateFromCapture(BlockColor[,] blockColors)
        {
            _gameEditor.UpdateFromCapture(blockColors);
        }

    }
}
