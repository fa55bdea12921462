using PelvaNix.Bloxels.DataStructures.Serialization;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// The art bundle of a game: its hero, its background, the two quick-art palettes and every
    /// decoration or character its blocks and midground use, by id. JsonAssetData is its
    /// serialized form.
    /// </summary>
    public sealed class GameAssetData : IUniqueLocalId
    {
        public Character character;
        public Background background;
        public QuickPalette quickArt;
        public QuickPalette mgQuickArt;

        public AssetLookup DecorationLookup { get; private set; }

        public int TimeLastModified { get; internal set; }
        public int InternalId { get; internal set; }

        public GameAssetData(Character character, Background background)
        {
            this.character = character;
            this.background = background;
            this.quickArt = new QuickPalette();
            this.mgQuickArt = new QuickPalette();
            this.DecorationLookup = new AssetLookup();
            this.InternalId = ID.Generate();
            this.TimeLastModified = TimeStamp.Generate();
        }

        public GameAssetData(JsonAssetData jsonAssetData)
        {
            this.TimeLastModified = jsonAssetData.timeLastModified;
            this.InternalId = jsonAssetData.internalId;
            this.character = jsonAssetData.character;
            this.background = jsonAssetData.background;
            this.quickArt = jsonAssetData.quickArt ?? new QuickPalette();
            this.mgQuickArt = jsonAssetData.mgQuickArt ?? new QuickPalette();
            this.DecorationLookup = new AssetLookup();

            if (jsonAssetData.decorations != null)
            {
                foreach (var decoration in jsonAssetData.decorations)
                {
                    DecorationLookup.Add(decoration);
                }
            }

            if (jsonAssetData.characters != null)
            {
                foreach (var character in jsonAssetData.characters)
                {
                    DecorationLookup.Add(character);
                }
            }
        }

        /// <summary>
        /// A bundle of its own (palettes and lookup copied) holding the same art.
        /// </summary>
        public GameAssetData Clone()
        {
            var clone = new GameAssetData(character, background)
            {
                quickArt = quickArt.Clone(),
                mgQuickArt = mgQuickArt.Clone(),
                InternalId = InternalId,
                TimeLastModified = TimeLastModified
            };
            foreach (var asset in DecorationLookup.Assets.Values)
            {
                clone.DecorationLookup.Add(asset);
            }
            return clone;
        }

        /// <summary>
        /// Keeps the art so that it is saved with the game; the default decorations are not
        /// kept, since every game has them.
        /// </summary>
        public void AddAssetReference(Asset asset)
        {
            if (asset == null || DefaultAssets.Instance.IsDefaultDecoration(asset)) { return; }

            DecorationLookup.Add(asset);
        }
    }
}
