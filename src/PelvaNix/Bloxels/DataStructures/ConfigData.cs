/*
 * Base of all per-block configuration objects, and the factory that picks the right subclass for a
 * block color and option. Each subclass sets its own choice byte in its constructor, and those
 * values are separate from the Type numbers that Create receives. For example, asking for Powerup
 * with Type.Jetpack (1) builds a PowerupJetpack whose choice is 2.
 */
using System;

namespace PelvaNix.Bloxels.DataStructures
{
	[Serializable]
	public abstract class ConfigData : PelvaNix.Utilities.IDeepEquatable<ConfigData>, ICloneable<ConfigData>
	{
		public enum Type : byte { None = 255,
			Health = 0,
			Jetpack = 1,
			CharacterSwap = 2,
			Patroller = 3,
			Flyer = 4,
			StoryBlock = 5,
			EndFlag = 6,
			SpecialCollectible = 7
		}
		/// <summary>
		/// A per-subclass selector set by each constructor; most DeepEquals overrides compare it.
		/// </summary>
		public byte choice;

		public abstract bool DeepEquals(ConfigData other);

		public abstract ConfigData Clone();

		#region static functions
		public static ConfigData Create(BlockColor blockColor, ConfigData.Type configType, Character character = null)
		{
			return Create((byte)blockColor, (byte)configType, character);
		}

		public static ConfigData Create(byte blockColor, byte option, Character character = null)
		{
			// Only powerup, enemy, story and item colors get config, matching
			// Block.IsConfigurable; every other color returns null.
			if(blockColor != (byte)BlockType.Powerup && blockColor != (byte)BlockType.Enemy &&
				blockColor != (byte)BlockType.Story && blockColor != (byte)BlockType.Item)
			{
				return null;
			}
			ConfigData configData = null;

			if (blockColor == (byte)BlockType.Powerup)
			{
				switch (option)
				{
					case (byte)ConfigData.Type.CharacterSwap:
						// A missing character falls back to
						// DefaultAssets.Instance.DefaultCharacter.
						configData = new PowerupCharacter(character: character ?? DefaultAssets.Instance.DefaultCharacter);
						break;
					case (byte)ConfigData.Type.Jetpack:
						configData = new PowerupJetpack();
						break;
					// Health is also the result for any unrecognized powerup option.
					case (byte)ConfigData.Type.Health:
					default:
						configData = new PowerupHealth();
						break;
				}
			}

			if (blockColor == (byte)BlockType.Enemy)
			{
				switch (option)
				{
					case (byte)ConfigData.Type.Patroller:
						configData = new EnemyPatroller();
						break;
					// Flyer is the result for every enemy option other than Patroller.
					case (byte)ConfigData.Type.Flyer:
					default:
						configData = new EnemyFlyer();
						break;
				}
			}

			if (blockColor == (byte)BlockType.Story)
			{
                // Any option other than EndFlag, including Type.None, yields an empty StoryText.
                if (option == (byte)ConfigData.Type.EndFlag)
				{
					configData = new StoryEndFlag(vfx: StoryEndFlag.VFX.Fireworks);
				}
				else
				{
					configData = new StoryText();
				}
			}

			// Item block: config only for the special-collectible option; other options return
			// null.
			if(blockColor == (byte)BlockType.Item && option == (byte)ConfigData.Type.SpecialCollectible)
			{
				configData = new SpecialCollectibleConfig();
			}

			return configData;
		}
		#endregion
	}
}
