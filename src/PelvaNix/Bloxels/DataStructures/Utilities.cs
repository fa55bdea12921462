/*
 * Builds blank, solid and random frames, decorations, characters, backgrounds and games, and turns
 * a version string into a number. Random content comes from one shared Random, drawn through
 * NextInt so that calls from several threads use it one at a time. The larger factories are built
 * from the smaller ones: a random character is one random decoration per state, and each of those
 * starts as a blank decoration whose frames are then filled. The default game takes its hero and
 * terrain art from DefaultAssets.
 */
using System;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// Factories for blank, solid and random assets.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// One generator for the whole class, so every caller shares its sequence.
        /// </summary>
        private static readonly Random _random = new Random();

        public static Frame CreateBlankFrame(int width = 13, int height = 13)
        {
            // A new byte array starts all zero, so every block of a blank frame holds slot 0.
            return new Frame(new byte[width * height], Frame.DefaultPaletteLookup, width, height, 0.5f, 0.5f);
        }

        public static Decoration CreateBlankDecoration(int width = 13, int height = 13, int frameCount = 1, int fps = Decoration.DEFAULT_FPS)
        {
            // frameCount sets the array length: zero gives a decoration with no frames, and a
            // negative count throws when the array is made.
            var frames = new Frame[frameCount];
            for (int i = 0; i < frameCount; i++)
            {
                frames[i] = CreateBlankFrame(width, height);
            }
            // fps is cast to byte, so values above 255 wrap around; for example, 300 becomes 44.
            return new Decoration(ID.Generate(), frames, (byte)fps);
        }

        /// <summary>
        /// Every block takes a random slot, blank included.
        /// </summary>
        public static Decoration CreateRandomDecoration(int width = 13, int height = 13, int frameCount = 1, int fps = Decoration.DEFAULT_FPS)
        {
            var decoration = CreateBlankDecoration(width, height, frameCount, fps);
            foreach (var frame in decoration.Frames)
            {
                for (int i = 0; i < frame.blockColors.Length; i++)
                {
                    // Next(max) returns 0 to PALETTE_LOOKUP_LENGTH - 1, so any slot index, 0
                    // included, can appear.
                    frame.blockColors[i] = (byte)NextInt(Frame.PALETTE_LOOKUP_LENGTH);
                }
            }
            return decoration;
        }

        /// <summary>
        /// Every block of the single frame in one slot.
        /// </summary>
        public static Decoration CreateSolidDecoration(byte blockColor, int width = 13, int height = 13)
        {
            // Only Frames[0] is filled, which is why this factory always makes exactly one frame.
            var decoration = CreateBlankDecoration(width, height, 1);
            for (int i = 0; i < decoration.Frames[0].blockColors.Length; i++)
            {
                decoration.Frames[0].blockColors[i] = blockColor;
            }
            return decoration;
        }

        /// <summary>
        /// Each state has its own blank decoration.
        /// </summary>
        public static Character CreateBlankCharacter(int width = 13, int height = 13, int frameCount = 1, int fps = Decoration.DEFAULT_FPS)
        {
            var states = new Decoration[Character.NUMBER_POSSIBLE_STATES];
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = CreateBlankDecoration(width, height, frameCount, fps);
            }
            return new Character(ID.Generate(), states);
        }

        public static Character CreateRandomCharacter(int width = 13, int height = 13, int frameCount = 1, int fps = Decoration.DEFAULT_FPS)
        {
            var states = new Decoration[Character.NUMBER_POSSIBLE_STATES];
            for (int i = 0; i < states.Length; i++)
            {
                states[i] = CreateRandomDecoration(width, height, frameCount, fps);
            }
            // Unlike the blank character, this one also gets a random config.
            return new Character(ID.Generate(), states, CharacterConfig.GetRandom());
        }

        /// <summary>
        /// A 169 by 169 background in one slot, the slot showing the given palette colour.
        /// </summary>
        public static Background CreateSolidBackground(byte blockColor, byte paletteChoice)
        {
            var background = new Background();
            for (int i = 0; i < background.BlockColors.Length; i++)
            {
                background.BlockColors[i] = blockColor;
            }
            // Only the palette entry of the used slot is set; every other entry keeps the value a
            // new Background starts with.
            background.PaletteLookup[blockColor] = paletteChoice;
            return background;
        }

        public static Background CreateRandomBackground()
        {
            var background = new Background();
            for (int i = 0; i < background.BlockColors.Length; i++)
            {
                background.BlockColors[i] = (byte)NextInt(Frame.PALETTE_LOOKUP_LENGTH);
            }
            return background;
        }

        /// <summary>
        /// A game with the default hero on a blank background, standing on a row of terrain
        /// across the middle room.
        /// </summary>
        public static Game CreateDefaultGame()
        {
            var game = new Game(DefaultAssets.Instance.DefaultCharacter, new Background());
            var start = Game.DefaultPlayerStartCoordinate;
            // The terrain starts at the x of the room's corner, not at the hero, so the row spans
            // the whole room the hero starts in; it lies at start.y - 1, the row just below the
            // start.
            var roomCorner = start.SnapToGridBottomLeft(Game.ROOM_SPAN);
            for (int x = 0; x < Game.ROOM_SPAN; x++)
            {
                // Each cell gets its own Block object, while all of them share the one default
                // green decoration.
                var terrain = new Block((byte)BlockColor.Green, DefaultAssets.Instance.Decorations[(int)BlockColor.Green], null, null);
                game.SetBlockAtLocation(roomCorner.x + x, start.y - 1, terrain);
            }
            game.SetClean();
            return game;
        }

        /// <summary>
        /// Fills each cell of [min, max) on both axes with the chance given; each block is a random
        /// colour 1 to 8 with one of decorationCount random decorations.
        /// </summary>
        public static Game CreateRandomGame(float fillChance, int min, int max, int frameCount, int fps, int decorationCount)
        {
            // At least one decoration is always made, so NextInt below never receives 0, even when
            // decorationCount is 0 or negative.
            var decorations = new Decoration[System.Math.Max(1, decorationCount)];
            for (int i = 0; i < decorations.Length; i++)
            {
                decorations[i] = CreateRandomDecoration(13, 13, frameCount, fps);
            }

            var game = new Game(CreateRandomCharacter(), CreateRandomBackground());
            for (int y = min; y < max; y++)
            {
                for (int x = min; x < max; x++)
                {
                    // NextDouble returns a value in [0, 1), so a chance of 0 or less fills no
                    // cells and a chance of 1 or more fills every cell.
                    if (_random.NextDouble() >= fillChance) { continue; }

                    // Next(8) gives 0 to 7, so colours run from 1 to 8 and no block gets colour 0.
                    byte color = (byte)(1 + NextInt(8));
                    game.SetBlockAtLocation(x, y, new Block(color, decorations[NextInt(decorations.Length)], ConfigData.Create(color, 0), null));
                }
            }
            return game;
        }

        /// <summary>
        /// "2.1.3" gives 213: major times 100, minor times 10, patch. Empty or unreadable versions
        /// give 0, older than any release.
        /// </summary>
        public static int GetVersionCode(string version)
        {
            if (string.IsNullOrEmpty(version)) { return 0; }

            string[] parts = version.Split('.');
            int[] weights = { 100, 10, 1 };
            int code = 0;
            for (int i = 0; i < parts.Length && i < weights.Length; i++)
            {
                int part;
                // One unreadable part makes the whole code 0, even after readable parts: "2.x"
                // gives 0, not 200.
                if (!int.TryParse(parts[i], out part)) { return 0; }
                code += part * weights[i];
            }
            return code;
        }

        private static int NextInt(int max)
        {
            // System.Random is not thread-safe, so every draw made through this method happens
            // under a lock on the shared instance.
            lock (_random)
            {
                return _random.Next(max);
            }
        }
    }
}
