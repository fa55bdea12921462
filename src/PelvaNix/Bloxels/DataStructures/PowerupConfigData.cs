/*
 * Powerup configurations: a character swap that carries a Character, a health refill with recovery
 * points, and a jetpack with no data, tagged with choice 1, 0 and 2 respectively.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public class PowerupCharacter : ConfigData
	{
		public Character character;

		public PowerupCharacter(Character character)
		{
			this.choice = 1;
			this.character = character;
		}

		public void SetCharacter(Character character)
		{
			this.character = character;
		}

		public override bool DeepEquals(ConfigData other)
		{
			// The cast runs only after the is check succeeds, and the character comparison
			// includes the internal ids.
			return other != null &&
				this != null &&
				other.choice == this.choice &&
				other is PowerupCharacter &&
				((PowerupCharacter)other).character.DeepEquals(this.character);
		}

		public override ConfigData Clone()
		{
			// The clone shares the same Character reference with the original instead of copying
			// it.
			return new PowerupCharacter(this.character);
		}
	}

	[Serializable]
	public class PowerupHealth : ConfigData
	{
		public const byte DEFAULT_RECOVERY_POINTS = 2;

		public byte recoveryPoints = DEFAULT_RECOVERY_POINTS;

		public PowerupHealth()
		{
			this.choice = 0;
		}

		public PowerupHealth(byte recovery)
		{
			this.choice = 0;

			// A recovery value below 1, which for a byte can only be 0, is raised to 1.
			if(recovery < 1)
			{
				recoveryPoints = 1;
			}
			else
			{
				recoveryPoints = recovery;
			}

		}

		public override ConfigData Clone()
		{
			return new PowerupHealth(this.recoveryPoints);
		}

		public override bool DeepEquals(ConfigData other)
		{
			// Compares choice alone, so recoveryPoints does not affect equality.
			return other != null &&
			this != null &&
			other.choice == this.choice;
		}
	}

	[Serializable]
	public class PowerupJetpack : ConfigData
	{
		public PowerupJetpack()
		{
			this.choice = 2;
		}

		public override ConfigData Clone()
		{
			return new PowerupJetpack();
		}

		public override bool DeepEquals(ConfigData other)
		{
			return other != null &&
			this != null &&
			other.choice == this.choice;
		}
	}
}
