using System;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// Wrapper class that extracts a the GameAssetData object into a Json
    /// serializable object
    /// </summary>
    [Serializable]
    public sealed class JsonAssetData
    {
        /// <summary>
        /// Stored as a flat, serializable copy of GameAssetData so that JsonUtility can write it.
        /// </summary>
        public int timeLastModified;
        public int internalId;

        public Character character;
        public Background background;

        /*
            In previous versions, Decorations were saved in dictionaries and named as ID's.
            This makes parsing out older versions simple, however the Custom binary converter
            employs a different serialization technique. Instead of saving Decorations by their ID string,
            one must save an array of decorations, removing the ID and implicitly using the index as the 
            keying mechanism.

            This makes retaining older data a lot more difficult.

            The following class serves as an intermediary facilitating the conversion from one serialization
            methodology to the other.
        */ 

        public QuickPalette quickArt;
        public QuickPalette mgQuickArt;

        public Decoration[] decorations;
        public Character[] characters;

        public JsonAssetData(GameAssetData assetData)
        {
            this.timeLastModified = assetData.TimeLastModified;
            this.internalId = assetData.InternalId;

            // These fields are assigned by reference, so the wrapper shares them with the source
            // object.
            character = assetData.character;
            background = assetData.background;
            quickArt = assetData.quickArt;
            mgQuickArt = assetData.mgQuickArt;

            // A capacity of 32 is only an initial size. The lists grow past it when needed.
            List<Character> charactersOfNote = new List<Character>(32);
            List<Decoration> decorationsOfNote = new List<Decoration>(32);

            // iterate through all assets and divide out the characters
            // from the decorations. Any other type is not supported.
            using (var enumerator = assetData.DecorationLookup.Assets.GetEnumerator())
            {
                // Output order follows the dictionary's enumeration order. Once the dictionary
                // keys are dropped, that index is the only way left to tell the entries apart.
                while (enumerator.MoveNext())
                {
                    var kvp = enumerator.Current;
                    Asset asset = kvp.Value;

                    if (asset is Decoration)
                    {
                        decorationsOfNote.Add(asset as Decoration);
                    }

                    else if (asset is Character)
                    {
                        charactersOfNote.Add(asset as Character);
                    }

                    else
                    {
                        // Any asset that is neither a Decoration nor a Character stops the whole
                        // conversion.
                        throw new NotImplementedException("Asset type not implemented: " + asset.GetType().Name);
                    }
                }
            }

            // Decorations and characters go into separate arrays, so their relative order across
            // the two types is lost.
            this.decorations = decorationsOfNote.ToArray();
            this.characters = charactersOfNote.ToArray();
        }
    }
}
