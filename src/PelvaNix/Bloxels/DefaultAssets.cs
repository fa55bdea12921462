using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels
{
    /// <summary>
    /// The art every game starts from: one default decoration per block colour (indexed by the
    /// colour), the default hero, the top-down starter game and the test rooms of the character
    /// editor. The art is plain placeholder art: each default decoration is a solid block of its
    /// colour, the hero a solid blue block.
    /// </summary>
    public sealed class DefaultAssets
    {
        [System.Serializable]
        public sealed class TestGameInfo
        {
            public string title;
            public Sprite cover;
            public GameSettings.Type type;
            public int testGameReference;
        }

        private static DefaultAssets _instance;
        private static int _nextTestGame;

        public static DefaultAssets Instance
        {
            get
            {
                if (_instance == null) { _instance = new DefaultAssets(); }
                return _instance;
            }
        }

        /// <summary>
        /// Index is the block colour. Ids 1 to 9 are kept for them.
        /// </summary>
        public Decoration[] Decorations { get; private set; }

        public Character DefaultCharacter { get; private set; }

        public TestGameInfo[] TestGameInfos { get; private set; }

        /// <summary>
        /// A new starter game each time, so that editing it leaves the next one clean.
        /// </summary>
        public Game DefaultTopDown
        {
            get { return DataStructures.Utilities.CreateDefaultGame(); }
        }

        private DefaultAssets()
        {
            Decorations = new Decoration[9];
            for (byte color = 0; color < Decorations.Length; color++)
            {
                var decoration = DataStructures.Utilities.CreateSolidDecoration(color);
                decoration.InternalId = color + 1;
                Decorations[color] = decoration;
            }

            DefaultCharacter = new Character(DataStructures.Utilities.CreateSolidDecoration((byte)BlockColor.Blue));

            TestGameInfos = new TestGameInfo[]
            {
                new TestGameInfo { title = "Platformer Room", type = GameSettings.Type.Platformer, testGameReference = 0 },
                new TestGameInfo { title = "Top Down Room", type = GameSettings.Type.TopDown, testGameReference = 1 }
            };
        }

        public bool IsDefaultDecoration(Asset asset)
        {
            for (int i = 0; i < Decorations.Length; i++)
            {
                if (ReferenceEquals(Decorations[i], asset)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// The test rooms in turn, each a new game with the engine of its info.
        /// </summary>
        public static GameMetaData GetNextTestGame()
        {
            int index = _nextTestGame;
            _nextTestGame = (_nextTestGame + 1) % Instance.TestGameInfos.Length;
            return GetSpecificTestGame(index);
        }

        public static GameMetaData GetSpecificTestGame(int testGameReference)
        {
            var info = Instance.TestGameInfos[testGameReference];
            var game = DataStructures.Utilities.CreateDefaultGame();
            return new GameMetaData(info.title, string.Empty, string.Empty, 0, GameMetaData.DEFAULT_STATUS, new GameSettings(type: info.type), game);
        }
    }
}
