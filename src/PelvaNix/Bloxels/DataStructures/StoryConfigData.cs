/*
 * Configuration for story blocks. StoryText holds a message split into speech bubbles along with
 * checkpoint and behaviour settings, and StoryEndFlag holds end-of-level effects. Bubble text is
 * stored as one string with '|' between bubbles. EnforceCharacterLimits trims such a string to at
 * most 4 bubbles of 129 characters each, and PopulateBubbles then splits it into shared static
 * buffers.
 */
using System;

using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures
{
	public sealed class StoryText : ConfigData
	{
		public enum Choice : int
		{
			Text,
			EndFlag,
			NumOptions,

			Default = Text
		}

		public enum Checkpoint : byte
		{
			OFF,
			ON
		}

		public enum Behavior : byte
		{
			None,
			WalkAround,
			FollowPlayer,
			VanishAfterReading
		}

		public const short MAX_CHARACTERS_PER_BUBBLE = 129;
		public const int MAX_CHARACTERS_PER_LINE = 42;
		public const int MAX_LINES_PER_BUBBLE = 3;
		public const byte MAX_BUBBLES = 4;

		public const char BUBBLE_DELIMITER = '|';

		/// <summary>
		/// These buffers are shared across all StoryText instances and rewritten by every
		/// PopulateBubbles call. Only the first CharacterCountsBuffer[i] characters of a bubble are
		/// valid; the rest is left over from earlier text.
		/// </summary>
		public static readonly char[][] BubbleTextBuffer = new char[MAX_BUBBLES][]
		{
			new char[MAX_CHARACTERS_PER_BUBBLE],
			new char[MAX_CHARACTERS_PER_BUBBLE],
			new char[MAX_CHARACTERS_PER_BUBBLE],
			new char[MAX_CHARACTERS_PER_BUBBLE]
		};

		public static readonly int[] CharacterCountsBuffer = new int[MAX_BUBBLES] { 0, 0, 0, 0 };

		public string text { get; private set; }
		public int stringIndex { get; set; }
		Checkpoint _checkpoint;
		public Checkpoint checkpoint { get { return _checkpoint; } set { _checkpoint = value; } }
		Behavior _behavior;
		public Behavior behavior { get { return _behavior; } set { _behavior = value; } }

		public bool IsConfigured
		{
			get
			{
				// Counts as configured when the checkpoint is on or there is any text.
				return checkpoint == Checkpoint.ON || !string.IsNullOrEmpty(text);
			}
		}

		public StoryText()
		{
			this.choice = (byte)Choice.Text;
		}

		public StoryText(string text, int stringIndex = -1, Checkpoint checkpoint = Checkpoint.OFF, Behavior behavior = Behavior.None)
		{
			this.choice = (byte)Choice.Text;
			this._checkpoint = checkpoint;
			this._behavior = behavior;

			// A negative index leaves stringIndex at its default of 0.
			if (stringIndex > -1)
			{
				this.stringIndex = stringIndex;
			}

			SetText(text);
		}

		public void SetText(string text)
		{
			this.text = text;
		}

		public override bool DeepEquals(ConfigData other)
		{
			// Compares choice and text only; checkpoint, behavior and stringIndex are not
			// considered.
			return other != null &&
			this != null &&
			other.choice == this.choice &&
			other is StoryText &&
			((StoryText)other).text == this.text;
		}

		public override ConfigData Clone()
		{
			return new StoryText(this.text, this.stringIndex, this._checkpoint, this._behavior);
		}
		#region statics
		public static string EnforceCharacterLimits(string input)
		{
			var cleanString = new System.Text.StringBuilder();
			// RemoveEmptyEntries drops empty bubbles, so "ab||cd|" gives the tokens ab and cd. The
			// input must not be null, since Split is called on it.
			string[] tokens = input.Split(new string[] { BUBBLE_DELIMITER.ToString() }, StringSplitOptions.RemoveEmptyEntries);

			int count = tokens.Length;
			// Tokens beyond the fourth are dropped.
			for (int i = 0; i < MAX_BUBBLES && i < count; i++)
			{
				var token = tokens[i];
				// Tokens of 129 characters or more are cut to exactly 129, which is the size of
				// the buffer that PopulateBubbles copies into.
				if (token.Length >= MAX_CHARACTERS_PER_BUBBLE)
				{
					token = token.Substring(0, MAX_CHARACTERS_PER_BUBBLE);
				}
				cleanString.Append(token);
				cleanString.Append(BUBBLE_DELIMITER);
			}
			// get rid of the last delimiter
			if(count > 0)
			{
				// Example: the tokens ab and cd build "ab|cd|", and removing the trailing
				// delimiter yields "ab|cd". With no tokens the builder stays empty and nothing is
				// removed.
				cleanString.Remove(cleanString.Length - 1, 1);
			}

			return cleanString.ToString();
		}

		public static bool PopulateBubbles(string text, out int bubbleCount)
		{
			bubbleCount = 0;

			var bubbleBuffer = BubbleTextBuffer;
			var charCountBuffer = CharacterCountsBuffer;

			int bubblesLength = bubbleBuffer.GetLength(0);
			// Checks that the static buffers still have matching sizes before any of them is
			// written.
			if (bubblesLength > MAX_BUBBLES || bubblesLength != charCountBuffer.Length)
			{
				throw new System.ArgumentOutOfRangeException("what" +
					string.Format("Too many bubbles, or bubber size mismatch. This should never happen. Bubble count: {0}, Count buffer length: {1}",
					bubblesLength, charCountBuffer.Length));
			}

			if (string.IsNullOrEmpty(text))
			{
				return false;
			}

			int textLength = text.Length;
			int delimiterLength = 1;
			int index = 0;
			int lastIndex = 0;
			// The loop ends after 4 bubbles or once no further delimiter is found. Example:
			// "hi|yo" first copies hi (index 2, so lastIndex becomes 3), then finds no delimiter
			// and copies the remaining 2 characters, returning true with bubbleCount 2.
			for (int i = 0; i < bubblesLength && index > -1; i++)
			{
				index = text.IndexOf(BUBBLE_DELIMITER, lastIndex);
				int charCount = index < 0 ? textLength - lastIndex : index - lastIndex;
				if (charCount <= 0)
				{
					// An empty segment, such as one from a leading or doubled '|', stops parsing.
					// The result is true only if a bubble was already filled, so "|x" returns
					// false.
					return bubbleCount > 0;
				}

				charCountBuffer[i] = charCount;

				char[] newBubble = bubbleBuffer[i];
				// Each segment must fit into the 129-character buffer, which holds for text that
				// has passed through EnforceCharacterLimits.
				text.CopyTo(lastIndex, newBubble, 0, charCount);
				bubbleCount++;

				lastIndex = index + delimiterLength;
			}

			return bubbleCount > 0;
		}
		#endregion
	}

	public class StoryEndFlag : ConfigData
	{
		public enum VFX : byte
		{
			Fireworks,
			Balloons,
			Curtain,
			Simple,
			Delicious,
			Fanfare

		};

		public enum HeroDance : byte
		{
			OFF,
			ON
		}

		private VFX _vfx;
		public VFX vfx { get { return _vfx;  } set { _vfx = value; } }
		private HeroDance _heroDance;
		public HeroDance heroDance { get { return _heroDance; } set { _heroDance = value; } }

		public StoryEndFlag(VFX vfx = VFX.Fireworks, HeroDance heroDance = HeroDance.OFF)
		{
			// Takes StoryText's EndFlag value (1) as its choice, so it can never DeepEquals a
			// StoryText.
			this.choice = (byte)StoryText.Choice.EndFlag;
			this._vfx = vfx;
			this._heroDance = heroDance;
		}

		public override ConfigData Clone()
		{
			return new StoryEndFlag(this._vfx, this._heroDance);
		}

		public override bool DeepEquals(ConfigData other)
		{
			// Only choice and vfx are compared; heroDance is left out.
			return other != null &&
			this != null &&
			other.choice == this.choice &&
			other is StoryEndFlag &&
			((StoryEndFlag)other).vfx == this.vfx;
		}
	}
}
