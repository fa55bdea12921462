using System;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// The slots of art kept at hand in an editor (a background's or a game's quick art). Slots
    /// hold decorations or characters; JsonUtility cannot write the abstract Asset, so the slots
    /// are written as one array per asset type with the slot positions beside them.
    /// </summary>
    [Serializable]
    public sealed class QuickPalette : ICloneable<QuickPalette>, PelvaNix.Utilities.IDeepEquatable<QuickPalette>, ISerializationCallbackReceiver
    {
        public const int SIZE = 8;

        [NonSerialized]
        private Asset[] _assets = new Asset[SIZE];

        [SerializeField] private Decoration[] decorations;
        [SerializeField] private int[] decorationPositions;
        [SerializeField] private Character[] characters;
        [SerializeField] private int[] characterPositions;

        public Asset[] Assets
        {
            get { return _assets; }
        }

        /// <summary>
        /// Replaces the slot's art; returns false for a position outside the palette.
        /// </summary>
        public bool AddAssetAtPosition(Asset asset, int position)
        {
            if (position < 0 || position >= _assets.Length) { return false; }

            _assets[position] = asset;
            return true;
        }

        /// <summary>
        /// Returns true only if the slot held art.
        /// </summary>
        public bool RemoveFromPosition(int position)
        {
            if (position < 0 || position >= _assets.Length || _assets[position] == null) { return false; }

            _assets[position] = null;
            return true;
        }

        /// <summary>
        /// Copies the slot array; the art itself is shared.
        /// </summary>
        public QuickPalette Clone()
        {
            var clone = new QuickPalette();
            Array.Copy(_assets, clone._assets, _assets.Length);
            return clone;
        }

        public bool DeepEquals(QuickPalette other)
        {
            if (other == null || other._assets.Length != _assets.Length) { return false; }

            for (int i = 0; i < _assets.Length; i++)
            {
                Asset mine = _assets[i];
                Asset theirs = other._assets[i];
                if (mine == null || theirs == null)
                {
                    if (mine != theirs) { return false; }
                }
                else if (!mine.DeepEquals(theirs))
                {
                    return false;
                }
            }

            return true;
        }

        public void OnBeforeSerialize()
        {
            int decorationCount = 0, characterCount = 0;
            for (int i = 0; i < _assets.Length; i++)
            {
                if (_assets[i] is Decoration) { decorationCount++; }
                else if (_assets[i] is Character) { characterCount++; }
            }

            decorations = new Decoration[decorationCount];
            decorationPositions = new int[decorationCount];
            characters = new Character[characterCount];
            characterPositions = new int[characterCount];

            decorationCount = characterCount = 0;
            for (int i = 0; i < _assets.Length; i++)
            {
                if (_assets[i] is Decoration decoration)
                {
                    decorations[decorationCount] = decoration;
                    decorationPositions[decorationCount++] = i;
                }
                else if (_assets[i] is Character character)
                {
                    characters[characterCount] = character;
                    characterPositions[characterCount++] = i;
                }
            }
        }

        public void OnAfterDeserialize()
        {
            _assets = new Asset[SIZE];

            for (int i = 0; decorations != null && decorationPositions != null && i < decorations.Length && i < decorationPositions.Length; i++)
            {
                AddAssetAtPosition(decorations[i], decorationPositions[i]);
            }

            for (int i = 0; characters != null && characterPositions != null && i < characters.Length && i < characterPositions.Length; i++)
            {
                AddAssetAtPosition(characters[i], characterPositions[i]);
            }
        }
    }
}
