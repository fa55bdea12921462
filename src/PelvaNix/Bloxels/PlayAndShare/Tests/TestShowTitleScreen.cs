/*
 * Debug trigger that shows the title screen transition with a generated sample game. It builds a
 * game with a solid background and a strip of decorated full blocks near the default player start,
 * then passes it to the scene's TitleScreenTransitionController.
 */
using UnityEngine;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.PlayAndShare.Tests
{
    public sealed class TestShowTitleScreen : MonoBehaviour
    {
        [SerializeField] string _title = "Super Cool Quest";

        TitleScreenTransitionController _controller;
        [SerializeField] KeyCode[] _keySequence;

        void Awake ()
        {
            _controller = FindObjectOfType<TitleScreenTransitionController>();
        }

        void Update ()
        {
            bool activated = true;
            // Every key but the last must be held, and the last must go down this frame. With an
            // empty sequence the loop never runs and Show is called every frame.
            for (int i = 0, count = _keySequence.Length; activated && (i < count); i++)
            {
                KeyCode code = _keySequence[i];
                if (i == count - 1)
                    activated &= Input.GetKeyDown(code);
                else
                    activated &= Input.GetKey(code);
            }
            if (activated)
            {
                DataStructures.GameMetaData defaultGame = CreateDefaultGame();
                _controller.Show(defaultGame, _title, 7, string.Empty, Gameplay.HUD.ElementType.GroupTopDownAll);
            }
        }

        DataStructures.GameMetaData CreateDefaultGame ()
        {
            DataStructures.Game game = new DataStructures.Game(DefaultAssets.Instance.DefaultCharacter, DataStructures.Utilities.CreateSolidBackground(5, 100));
            DataStructures.Decoration dec = DefaultAssets.Instance.Decorations[4];
            Utilities.IntPoint2D playerStart = DataStructures.Game.DefaultPlayerStartCoordinate.SnapToGridBottomLeft(13, 13);
            // Covers rows y and y + 1 and columns from x - 6 through x + 18, giving 25 blocks per
            // row and 50 in all.
            for (int y = playerStart.y; y < playerStart.y + 2; y++)
            {
                for (int x = playerStart.x - 6; x < playerStart.x + 19; x++)
                {
                    DataStructures.Block block = new DataStructures.Block(BloxelSize.Full32, dec, DataStructures.ConfigData.Create(BloxelSize.Full32, Direction.Up, null), null);
                    game.SetBlockAtLocation(x, y, block);
                }
            }
            return new DataStructures.GameMetaData(UserSessionPrefs.ActiveUser._id, game);
        }
    }
}
