/*
 * Holds a character's gameplay settings: a health value plus seven choices stored as byte-backed
 * enums. Copy duplicates all eight values, and GetRandom draws each one independently. The ==, !=
 * and both Equals overloads all go through AreEqualValues, so comparison is by value and handles
 * null in every path.
 */
using System;

using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public sealed class CharacterConfig : IEquatable<CharacterConfig>
	{
		/// <summary>
		/// These are the health bounds; GetRandom draws from MIN_HEALTH up to, but not including,
		/// MAX_HEALTH.
		/// </summary>
		public const byte MIN_HEALTH = 1;
		public const byte MAX_HEALTH = 9;

		/// <summary>
		/// Each NumOptions entry is the count of real choices and serves as the exclusive upper
		/// bound for random picks. The names after it are other names the editors and the runtime
		/// use for a choice (Fast is the last speed, None the stomp, and so on).
		/// </summary>
		public enum Speed : byte { Speed1, Speed2, Speed3, NumOptions, Fast = Speed3 }
		public enum Size : byte { Normal, Double, Triple, NumOptions, Huge = Triple }
		public enum JumpPower : byte { Double, Single, JetPack, NumOptions, Normal = Double, Multi = Double, Flight = JetPack }
		public enum JumpFX : byte { Flip, Dust, Trail, NumOptions, Roll = Trail }
		public enum AttackStyle : byte { Stomp, Projectile, NumOptions, None = Stomp, Active = Projectile }
		public enum AttackFX : byte { Fire, Magic, Lightning, NumOptions, ShootLine = Lightning }
		public enum DeathFX : byte { PurpleCloud, Magic, Bye, NumOptions, Bounce = Bye }
		/// <summary>A character's state slot by the action it shows: the double jump shows the fall state.</summary>
		public enum ActionState : byte { DOUBLE_JUMP = Character.AnimationStates.Fall }

		/// <summary>
		/// The default health of a new config, which lies inside the MIN_HEALTH to MAX_HEALTH
		/// range.
		/// </summary>
		public byte health = 6;
		public Speed speed;
		public Size size;
		public JumpPower jumpPower;
		public JumpFX jumpFX;
		public AttackStyle attackStyle;
		public AttackFX attackFX;
		public DeathFX deathFX;

		#region methods
		public CharacterConfig Copy()
		{
			return new CharacterConfig()
			{
				health = this.health,
				speed = this.speed,
				size = this.size,
				jumpPower = this.jumpPower,
				jumpFX = this.jumpFX,
				attackStyle = this.attackStyle,
				attackFX = this.attackFX,
				deathFX = this.deathFX
			};
		}
		#endregion

		public static CharacterConfig GetRandom()
		{
			// The byte constants select Unity's int overload of Random.Range, whose upper bound is
			// exclusive, so health lands between 1 and 8. Each enum draw uses NumOptions as its
			// exclusive bound, so speed, for example, picks 0, 1 or 2 and never NumOptions itself.
			return new CharacterConfig()
			{
				health = (byte)UnityEngine.Random.Range(MIN_HEALTH, MAX_HEALTH),
				speed = (Speed)(byte)UnityEngine.Random.Range(0, (byte)Speed.NumOptions),
				size = (Size)(byte)UnityEngine.Random.Range(0, (byte)Size.NumOptions),
				jumpPower = (JumpPower)(byte)UnityEngine.Random.Range(0, (byte)JumpPower.NumOptions),
				jumpFX = (JumpFX)(byte)UnityEngine.Random.Range(0, (byte)JumpFX.NumOptions),
				attackStyle = (AttackStyle)(byte)UnityEngine.Random.Range(0, (byte)AttackStyle.NumOptions),
				attackFX = (AttackFX)(byte)UnityEngine.Random.Range(0, (byte)AttackFX.NumOptions),
				deathFX = (DeathFX)(byte)UnityEngine.Random.Range(0, (byte)DeathFX.NumOptions),
			};
		}

		#region equality stuff
		public static bool operator ==(CharacterConfig a, CharacterConfig b)
		{
			return AreEqualValues(a, b);
		}

		public static bool operator !=(CharacterConfig a, CharacterConfig b)
		{
			return !AreEqualValues(a, b);
		}

		public override int GetHashCode()
		{
			// Hashes only health, speed and size, and equal configs still hash alike because
			// Equals checks those fields too. Example: the default config, with health 6 and every
			// choice 0, gives (17 * 23 + 6) * 23 * 23 = 210013.
			return (((17 * 23 + this.health) * 23 + (byte)this.speed) * 23 + (byte)this.size);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is CharacterConfig)) { return false; }

			return Equals((CharacterConfig)obj);
		}

		public bool Equals(CharacterConfig other)
		{
			return AreEqualValues(this, other);
		}

		static bool AreEqualValues(CharacterConfig a, CharacterConfig b)
		{
			// The reference checks come first, so two nulls compare equal and one null compares
			// unequal without any field being touched. Using ReferenceEquals rather than == keeps
			// the overloaded operator from calling itself.
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}

			if (object.ReferenceEquals(a, null))
			{
				return false;
			}

			if (object.ReferenceEquals(b, null))
			{
				return false;
			}


			return a.health == b.health &&
				a.speed == b.speed &&
				a.size == b.size &&
				a.jumpPower == b.jumpPower &&
				a.jumpFX == b.jumpFX &&
				a.attackStyle == b.attackStyle &&
				a.attackFX == b.attackFX &&
				a.deathFX == b.deathFX;
		}
		#endregion

	}
}
