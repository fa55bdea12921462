/*
 * A decoration is an animated asset: an ordered array of Frames played at a frames-per-second rate
 * and identified by the inherited InternalId. Equality is deep and strict, requiring the id,
 * last-modified time, FPS and every frame to match. The hash is the id, which stays consistent
 * because equal decorations share that id. Clone keeps the id, while CopyWithNewID goes through
 * the copy constructor and a generated id. Palette edits are applied frame by frame, and emptiness
 * checks ask each frame in turn.
 */
using System.Text;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
    /// <summary>
    /// A data structure to represent a decoration.
    /// </summary>
    [System.Serializable]
    public sealed class Decoration : Asset, System.IEquatable<Decoration>, IDeepEquatableAsset<Decoration>, ICloneable<Decoration>,
        IRemapPalette, ICopyAsset
    {
        #region -- CONSTANTS -----------------------------------------

        public const byte DEFAULT_FPS = 6;
        public const byte MAX_FPS = 30;
        public const byte MIN_FPS = 1;
        public const byte MAX_FRAMES = 50;

        #endregion

        #region -- FIELDS --------------------------------------------

        [HideInInspector]
        [SerializeField]
        private Frame[] frames;

        [HideInInspector]
        [SerializeField]
        private byte fps;

        #endregion

        #region -- PROPERTIES ----------------------------------------

        /// <summary>
        /// Returns an array of the Decoration's Frames (ONLY MODIFY INTERNAL FOR PERFORMANCE).
        /// </summary>
        public Frame[] Frames
        {
            get { return frames; }
            internal set { frames = value; }
        }

        /// <summary>
        /// Returns the Decoration's frames per second.
        /// </summary>
        public byte FPS
        {
            get { return fps; }
            internal set { fps = value; }
        }

        /// <summary>
        /// Returns the Frame at the given index.
        /// </summary>
        public Frame this[int index] => frames[index];

        /// <summary>
        /// Returns the Frame at the given index.
        /// </summary>
        public Frame this[byte index] => frames[index];

        /// <summary>
        /// Returns the first frame's palette. The decoration needs at least one frame, otherwise
        /// indexing frames[0] throws.
        /// </summary>
        public byte[] PrimaryPalette => frames[0].paletteLookup;

        #endregion

        #region -- CONSTRUCTION --------------------------------------

        /// <summary>
        /// Leaves frames null and fps 0 until they are set.
        /// </summary>
        internal Decoration() { }

        /// <summary>
        /// Initializes a new Decoration with the specifed Frame data and frames per second.
        /// </summary>
        public Decoration(int internalId, Frame[] frames, byte framesPerSecond)
        {
            this.InternalId = internalId;
            this.Frames = frames;
            this.FPS = framesPerSecond;
        }

        /// <summary>
        /// Creates a deep copy of the provided Decoration. Clones are assigned a new ID, as to avoid any potential ID collision.
        /// </summary>
        public Decoration(Decoration copy) : this(ID.Generate(), copy.frames.Copy(), copy.fps) { }

        #endregion

        #region -- EQUALITY ------------------------------------------

        public override int GetHashCode()
        {
            // Hashes by id only; this agrees with Equals because equality requires matching ids.
            return InternalId;
        }

        public override bool Equals(object obj)
        {
            if (obj is Decoration == false)
            {
                return false;
            }

            return this.Equals((Decoration)obj);
        }

        public bool Equals(Decoration other)
        {
            return DeepEquals(other, true);
        }

        public bool DeepEquals(Decoration other, bool checkId)
        {
            if (other == null)
            {
                return false;
            }

            // Passing checkId false compares content alone. Because TimeLastModified is also
            // compared, two decorations with identical frames but different edit times are
            // unequal.
            bool isEqual =
                (checkId == false || this.InternalId == other.InternalId) &&
                this.TimeLastModified == other.TimeLastModified && this.Frames.Length == other.Frames.Length &&
                this.FPS == other.FPS;

            // Stops at the first mismatching frame, comparing frames with Frame's == operator. The
            // length check above guarantees other.Frames can be indexed here.
            for (int i=0; i < Frames.Length && isEqual; i++)
            {
                isEqual = (this.Frames[i] == other.Frames[i]);
            }

            return isEqual;
        }

        public static bool operator ==(Decoration x, Decoration y)
        {
            // Handles null on either side without calling Equals on null; two nulls are equal.
            if (ReferenceEquals(x, null))
            {
                return ReferenceEquals(y, null);
            }

            return x.Equals(y);
        }

        public static bool operator !=(Decoration x, Decoration y)
        {
            if (ReferenceEquals(x, null))
            {
                return !ReferenceEquals(y, null);
            }

            return !x.Equals(y);
        }

        #endregion

        #region -- CLONE ---------------------------------------------

        public Decoration Clone()
        {
            // Keeps the same InternalId; CopyWithNewID instead uses the copy constructor, which
            // generates a new id.
            return new Decoration(this.InternalId, this.frames.Copy(), this.fps);
        }

        public Asset CopyWithNewID()
        {
            return new Decoration(this);
        }

        #endregion

        #region -- CONVERTERS ----------------------------------------

        public Decoration GetDecorationView()
        {
            return this;
        }


        #endregion

        #region -- SERIALIZATION -------------------------------------

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("Decoration:");
            builder.Append("\ntimeLastModified: ");
            builder.Append(TimeLastModified);
            builder.Append("\ninternalId: ");
            builder.Append(InternalId);
            builder.Append("\nframes:\n");

            for (int i = 0; i < this.Frames.Length; i++)
            {
                builder.AppendLine(this.Frames[i].ToString());
            }

            builder.Append("\nframesPerSecond: ");
            builder.Append(this.FPS);

            return builder.ToString();    
        }

        #endregion

        #region -- IREMAPPALETTE -------------------------------------

        /// <summary>
        /// Remaps the palette colors using the given palette.
        /// </summary>
        public void RemapPalette(byte[] palette)
        {
            this.RemapBlockColorsWithNewPaltte(palette);
        }

        public void SwapPaletteChoice(byte blockColor, byte paletteChoice)
        {
            for (int i = 0; i < this.Frames.Length; i++)
            {
                this.Frames[i].SwapPaletteChoice(blockColor, paletteChoice);
            }

            // Marks the asset dirty once, after all frames have been updated.
            this.SetDirty();
        }

        public override bool IsEmpty()
        {
            // A decoration with no frames counts as empty; the loop stops at the first non-empty
            // frame.
            bool empty = true;
            for (int i = 0; i < this.frames.Length && empty; i++)
            {
                Frame f = this.frames[i];
                empty &= f.IsEmpty();
            }

            return empty;
        }

        public bool IsEmpty(out int firstNonEmptyIndex)
        {
            bool empty = true;
            firstNonEmptyIndex = 0;
            // Example: frames [empty, non-empty] leave the index at 1 and return false. All frames
            // empty, or no frames, yields -1.
            for (int i = 0; i < this.frames.Length && empty; i++)
            {
                Frame f = this.frames[i];
                empty &= f.IsEmpty();
                firstNonEmptyIndex = i;
            }

            if (empty)
            {
                firstNonEmptyIndex = -1;
            }

            return empty;
        }

        public override Asset CloneAsset()
        {
            return this.Clone();
        }

        public override bool DeepEquals(Asset other)
        {
            // A non-Decoration argument becomes null through `as`, and the null check then returns
            // false.
            return this.DeepEquals(other as Decoration, true);
        }

        #endregion

        public bool HasFrameData()
        {
            return this.frames != null && this.frames.Length != 0;
        }

        public string DebugDump()
        {
            // Dumps only the first frame.
            return this.frames[0].DebugDump();
        }
    }
}
