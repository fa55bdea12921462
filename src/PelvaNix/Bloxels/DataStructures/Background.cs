/*
 * Stores one background as a width-by-height grid of block color bytes, a 9-entry palette lookup
 * and a QuickPalette. Each shorter constructor chains to the next longer one, filling in zeroed
 * colors, Frame.DefaultPaletteLookup, a new QuickPalette and finally a generated id, and the
 * longest constructor validates each argument before storing it. Cloning copies the arrays and the
 * QuickPalette but goes through ID.Generate, so a clone has a different internal id from its
 * source. DeepEquals, IsEmpty and CloneAsset implement the Asset hooks.
 */
using System;

using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
    public sealed class Background : Asset, IDeepEquatableAsset<Background>, ICloneable<Background>
    {
        /// <summary>
        /// 169 by 169 gives 28,561 block color bytes for the parameterless constructor.
        /// </summary>
        private const int _DEFAULT_WIDTH = 169;
        private const int _DEFAULT_HEIGHT = 169;
		#region serialized fields
		[SerializeField, HideInInspector]
		private int width;
		[SerializeField, HideInInspector]
		private int height;
		[SerializeField, HideInInspector]
		private byte[] blockColors;
		[SerializeField, HideInInspector]
		private byte[] paletteLookup;
		#endregion

		[SerializeField, HideInInspector]
		public QuickPalette quickArt;

		#region properties
		public int Width
		{
			get { return width; }
			internal set
			{
				width = value;
			}
		}

		public int Height
		{
			get { return height; }
			internal set
			{
				height = value;
			}
		}

		internal byte[] BlockColors
		{
			get { return blockColors; }
			set
			{
				blockColors = value;
			}
		}

		internal byte[] PaletteLookup
		{
			get { return paletteLookup; }
			set
			{
				paletteLookup = value;
			}
		}
		#endregion

		#region constructors
		public Background(int w, int h, byte[] blockColors, byte[] paletteLookup, QuickPalette quickArt, int internalId)
			: base()
		{
			width = w;
			height = h;

			this.internalId = internalId;

			if (blockColors == null) { throw new ArgumentNullException("blockColors cannot be null when creating a background."); }

			// Example: w = 2 and h = 3 require blockColors.Length to be exactly 6; any other
			// length throws.
			if (blockColors.Length != (w * h)) { throw new ArgumentException(string.Format("{0} must be equal to the width passed in ({1}) times the height ({2}). Length: {3}", "blockColors", w, h, blockColors.Length)); }

			this.blockColors = blockColors;

			if (paletteLookup == null) { throw new ArgumentNullException("paletteLookup cannot be null when creating a background."); }

			// The palette lookup must have exactly 9 entries, and a mismatch throws a plain
			// Exception rather than an ArgumentException.
			if (paletteLookup.Length != 9) { throw new Exception(string.Format("Palette lookup must be length of {0}. Attempted length: {1}", 9, paletteLookup.Length)); }

			this.paletteLookup = paletteLookup;

			if (quickArt == null) { throw new ArgumentNullException("quickArt cannot be null when creating a background."); }

			this.quickArt = quickArt;
		}

		public Background(int w, int h, byte[] blockColors, byte[] paletteLookup, QuickPalette quickArt)
			: this(w, h, blockColors, paletteLookup, quickArt, ID.Generate())
		{
		}

		public Background(int w, int h, byte[] blockColors, byte[] paletteLookup)
			: this(w, h, blockColors, paletteLookup, new QuickPalette())
		{
		}

		public Background(int w, int h, byte[] blockColors)
			: this(w, h, blockColors, Frame.DefaultPaletteLookup)
		{
		}

		public Background(int w, int h)
			: this(w, h, new byte[w * h])
		{

        }

        public Background()
            : this(_DEFAULT_WIDTH, _DEFAULT_HEIGHT)
        {
            
        }
		#endregion

		#region equality
		public bool DeepEquals(Background other, bool checkId)
		{
			if (other == null) { return false; }

			// The paired null checks require both arrays to be null or both to be non-null. With
			// checkId false the ids are ignored, so a copy made by Clone can still compare equal
			// to its source.
			bool result =
				(!checkId || this.internalId == other.internalId) &&
				(this.blockColors != null || other.blockColors == null) &&
				(this.blockColors == null || other.blockColors != null) &&
				(this.paletteLookup != null || other.paletteLookup == null) &&
				(this.paletteLookup == null || other.paletteLookup != null);

			// When both color arrays are null, nothing further is compared, not even the
			// dimensions, palette or quickArt.
			if (this.blockColors == null && other.blockColors == null) { return result; };

			result &= this.width == other.width &&
				this.height == other.height &&
				this.blockColors.Length == other.blockColors.Length;

			// Because result is part of the loop condition, the loop stops at the first mismatched
			// byte.
			for (int i = 0; result && i < this.blockColors.Length; i++)
			{
				result &= this.blockColors[i] == other.blockColors[i];
			}

			if (this.paletteLookup == null && other.paletteLookup == null) { return result; }

			for (int i = 0; result && i < this.paletteLookup.Length; i++)
			{
				result &= this.paletteLookup[i] == other.paletteLookup[i];
			}

			// quickArt is compared last, and only when at least one side has one.
			if (this.quickArt == null && other.quickArt == null) { return result; }

			result &= this.quickArt.DeepEquals(other.quickArt);

			return result;
		}
		#endregion

		#region ICloneable implementation
		public new Background Clone()
		{
			// This goes through the five-argument constructor, which calls ID.Generate, so the
			// clone's internalId differs from this one's.
			return new Background
			(
				width,
				height,
				blockColors.Copy(),
				paletteLookup.Copy(),
				quickArt.Clone()
			);
		}
		#endregion

		#region Asset override implementation

		/// <summary>
		/// Empty means every QuickPalette slot is null and every block color is 0. The quick-art
		/// check runs first, and each loop exits at the first non-empty entry.
		/// </summary>
		public override bool IsEmpty()
		{
			bool result = true;

			var len1 = quickArt.Assets.Length;
			for (int i = 0; result && i < len1; i++)
			{
				result &= quickArt.Assets[i] == null;
			}

			var len2 = blockColors.Length;
			for (int j = 0; result && j < len2; j++)
			{
				result &= blockColors[j] == 0;
			}

			return result;
		}

		public override Asset CloneAsset()
		{
			return Clone();
		}

		/// <summary>
		/// The Asset override always compares ids, and an argument that is not a Background becomes
		/// null and yields false.
		/// </summary>
		public override bool DeepEquals(Asset other)
		{
			return this.DeepEquals(other as Background, true);
		}
		#endregion
    }
}
