/*
 * Models a character as four Decoration slots, one per AnimationStates value, plus a
 * CharacterConfig of gameplay settings. Both construction and Unity deserialization pass through
 * ResizeStatesArrayIfNeeded, which pads a short states array with blank 13x13 decorations so that
 * indexing by any of the four states stays in range. Clone keeps the internal id, while
 * CopyWithNewID and the copy constructor generate a new one. Equality compares id, config and
 * every state, and the hash is just the id.
 */
using System;

using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public sealed class Character : Asset, IEquatable<Character>, IDeepEquatableAsset<Character>, ICloneable<Character>, IRemapPalette, ICopyAsset, ISerializationCallbackReceiver
	{
		public enum AnimationStates : byte
		{
			Idle = 0,
			Walk = 1,
			Jump = 2,
			Fall = 3
		}
		public const byte NUMBER_POSSIBLE_STATES = 4;

		#region runtime variables
		[HideInInspector, SerializeField]
		Decoration[] states;
		#endregion

		public CharacterConfig Config;

		#region properties
		/// <summary>
		/// Indexes states by the enum's byte value, from Idle 0 through Fall 3. Setting a slot here
		/// marks the asset dirty, while writing through the States array does not.
		/// </summary>
		public Decoration this[AnimationStates state]
		{
			get
			{
				return this.states[(byte)state];
			}
			set
			{
				this.states[(byte)state] = value;
				this.SetDirty();
			}
		}

		public Decoration[] States
		{
			get
			{
				return this.states;
			}
			internal set
			{
				// The internal setter rejects any length other than 4, whereas the constructors
				// pad a shorter array instead.
				if (value.Length != NUMBER_POSSIBLE_STATES)
				{
					throw new Exception("Character's array of states must be exactly a length of " + NUMBER_POSSIBLE_STATES);
				}
				else
				{
					this.states = value;
				}
			}
		}

		public byte[] PrimaryPalette
		{
			get
			{
				// Reads the palette lookup of the first frame of the Idle state.
				return States[(byte)AnimationStates.Idle].Frames[0].paletteLookup;
			}
		}
		#endregion

		#region constructors
		internal Character() { }

		/// <summary>
		/// All four slots refer to the same Decoration object.
		/// </summary>
		public Character(Decoration decoration)
			: this(ID.Generate(), new Decoration[] { decoration, decoration, decoration, decoration })
		{
		}


		public Character(int internalId, Decoration[] decorations)
			: this(internalId, decorations, new CharacterConfig())
		{
		}

		public Character(int internalId, Decoration[] decorations, CharacterConfig config)
		{
			this.internalId = internalId;
			this.states = decorations;
			this.Config = config;

			ResizeStatesArrayIfNeeded();
		}

		/// <summary>
		/// Unlike Clone, this path calls ID.Generate, so CopyWithNewID yields a character with a
		/// different id.
		/// </summary>
		public Character(Character characterToClone)
			: this(ID.Generate(), characterToClone.states.Copy(), characterToClone.Config.Copy())
		{

		}
		#endregion

		#region ISerializationCallbackReceiver (crash protection)
		public void OnBeforeSerialize() { }

		public void OnAfterDeserialize()
		{
			ResizeStatesArrayIfNeeded();
		}

		void ResizeStatesArrayIfNeeded()
		{
			// Example: a 1-entry array is resized to 4, and slots 1 to 3 become blank decorations
			// at Decoration.DEFAULT_FPS; arrays of length 4 or more are left as they are.
			if (this.states.Length < NUMBER_POSSIBLE_STATES)
			{
				int originalLength = this.states.Length;
				Array.Resize<Decoration>(ref this.states, NUMBER_POSSIBLE_STATES);

				for (int j = (originalLength > 0 ? originalLength : 0); j < NUMBER_POSSIBLE_STATES; j++)
				{
					states[j] = Utilities.CreateBlankDecoration(13, 13, 1, Decoration.DEFAULT_FPS);
				}
			}
		}
		#endregion

		#region IEquatable implmentation
		public override int GetHashCode()
		{
			// Equal characters must share an internal id because Equals passes checkId as true, so
			// hashing by the id alone keeps the two consistent.
			return InternalId;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is Character)) { return false; }

			return Equals((Character)obj);
		}

		public bool Equals(Character other)
		{
			return DeepEquals(other, true);
		}

		public bool DeepEquals(Character other, bool checkId)
		{
			if (other == null) { return false; }

			var myStates = this.states;
			var theirStates = other.states;

			// Config goes through CharacterConfig's overloaded ==, which compares all eight values
			// and treats two null configs as equal.
			bool result = (!checkId || this.internalId == other.internalId) &&
			(myStates != null || theirStates == null) &&
			(myStates == null || theirStates != null) &&
			((myStates == null && theirStates == null) || myStates.Length == theirStates.Length) &&
			other.Config == this.Config;


			for (int i = 0; result && i < myStates.Length; i++)
			{
				var myState = myStates[i];
				var theirState = theirStates[i];

				// State decorations are compared with Decoration.Equals, and the loop stops at the
				// first mismatch.
				result &= myState.Equals(theirState);
			}


			return result;
		}
		#endregion

		public Decoration GetDecorationView()
		{
			if (States == null) { throw new Exception("Character States is Null"); };

			if (States.Length == 0) { throw new Exception("Character States is Empty"); }

			return States[0];
		}

		#region ICloneable implementation
		public new Character Clone()
		{
			return new Character(InternalId, States.Copy(), Config != null ? Config.Copy() : null);
		}
		#endregion

		#region ICopyAsset implementation
		public Asset CopyWithNewID()
		{
			return new Character(this);
		}
		#endregion

		#region IRemapPalette implementation
		public void RemapPalette(byte[] palette)
		{
			this.RemapBlockColorsWithNewPaltte(palette);
		}

		public void SwapPaletteChoice(byte blockColor, byte paletteChoice)
		{
			for (int i = 0; i < this.States.Length; i++)
			{
				this.States[i].SwapPaletteChoice(blockColor, paletteChoice);
			}
		}
		#endregion

		#region Asset override implementation

		public override bool IsEmpty()
		{
			// Returns true only if every state reports empty; the first non-empty state ends the
			// scan.
			for (int i = 0; i < this.states.Length; i++)
			{
				if (!states[i].IsEmpty())
				{
					return false;
				}
			}

			return true;
		}

		public override Asset CloneAsset()
		{
			return Clone();
		}

		public override bool DeepEquals(Asset other)
		{
			return DeepEquals(other as Character, true);
		}
		#endregion


	}
}
