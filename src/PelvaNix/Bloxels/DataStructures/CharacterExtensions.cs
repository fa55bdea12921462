/*
 * Extension methods that read and edit a Character through its States array, where each state is a
 * Decoration holding Frames. Bounds and frame counts are gathered over the states. Texture reads
 * find the first nonempty frame with GetFirstNonemptyFrame and write its palette values into a
 * buffer the caller supplies. GetPose walks the frames of all states as one run, using
 * GetFrameCount to clamp its index. PopulateStates copies one set of block colors into the first
 * frame of every state, but only when every other state is a single empty frame.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using Unity.IL2CPP.CompilerServices;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.DataStructures
{
	public static class CharacterExtensions
	{
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static AssetBounds GetBounds(this Character character)
		{
			AssetBounds bounds = new AssetBounds();
			character.GetBounds(out bounds.min, out bounds.max);
			return bounds;
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static void GetBounds(this Character character, out IntPoint2D min, out IntPoint2D max)
		{
			Decoration[] decorationSet = character.States;
			int count = decorationSet.Length;

			// Min starts at the largest value and max at the smallest, so the first state that is
			// not null replaces them. If every state is null, both stay at these extremes with min
			// above max.
			min = new IntPoint2D(int.MaxValue, int.MaxValue);
			max = new IntPoint2D(int.MinValue, int.MinValue);

			for (int i = 0; i < count; i++)
			{
				if (decorationSet[i] != null)
				{
					decorationSet[i].GetBounds(out IntPoint2D stateMin, out IntPoint2D stateMax);
					min = IntPoint2D.Min(min, stateMin);
					max = IntPoint2D.Max(max, stateMax);
				}
			}
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static void GetRawTextureDataForFirstNonemptyFrame(this Character character, byte[] colorBuffer, bool fallBackToDefault = false)
		{
			Frame frame;

			// When no frame is found, either the default character's first nonempty frame is used,
			// or the buffer is zeroed so it holds no stale colors.
			if (!character.GetFirstNonemptyFrame(out frame))
			{
				if (fallBackToDefault)
				{
					DefaultAssets.Instance.DefaultCharacter.GetFirstNonemptyFrame(out frame);
				}
				else
				{
					System.Array.Clear(colorBuffer, 0, colorBuffer.Length);
					return;
				}
			}

			frame.GetRawTextureData(colorBuffer);
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static void GetRawTextureDataForFirstNonemptyFrameAdditive(this Character character, byte[] colorBuffer)
		{
			Frame frame;

			// When no frame is found the buffer is left as it was. Otherwise only non-zero palette
			// values overwrite it, so several characters can be layered into one buffer.
			if (character.GetFirstNonemptyFrame(out frame))
			{
				frame.GetRawTextureDataAdditive(colorBuffer);
			}
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static bool GetFirstNonemptyState(this Character character, out Decoration state, out Character.AnimationStates stateType, int blockColor = -1)
		{
			state = null;
			stateType = Character.AnimationStates.Idle;

			var decorationStates = character.States;
			int length = 0;
			if (decorationStates == null || (length = decorationStates.Length) == 0)
			{

				// A null or empty States array yields a default decoration: the one at blockColor,
				// or at 4 when blockColor is left at -1. It still returns false.
				state = DefaultAssets.Instance.Decorations[(blockColor > -1 ? blockColor : 4)];
				return false;
			}

			for (int i = 0; i < length; i++)
			{
				var decoration = decorationStates[i];
				if (!decoration.IsEmpty())
				{
					state = decoration;
					// The state's array index is cast to the enum, so the order of States must
					// follow the AnimationStates numbering.
					stateType = (Character.AnimationStates)i;
					return true;
				}
			}

			// This is reached when every state is empty. It gives the same default decoration as
			// the null case, with false.
			if (state == null)
			{
				state = DefaultAssets.Instance.Decorations[(blockColor > -1 ? blockColor : 4)];
			}

			return false;
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static bool GetFirstNonemptyFrame(this Character character, out Frame frame)
		{
			var decoratioinStateArray = character.States;
			int length = decoratioinStateArray.Length;

			Decoration decorationState;
			int nonEmptyPoseIndex = -1;
			for (int i = 0; i < length; i++)
			{
				decorationState = decoratioinStateArray[i];

				// The index that IsEmpty reports picks which frame of this state is returned.
				if (!decorationState.IsEmpty(out nonEmptyPoseIndex))
				{
					frame = decorationState[nonEmptyPoseIndex];
					return true;
				}
			}

			frame = null;
			return false;
		}

		/// <summary>
		/// Is each state nothing but its first frame, which is empty? 
		/// This check is used in the Editor to determine whether the first frame should be updated
		/// as the user updates the starter pose.
		/// </summary>
		public static void PopulateStates(this Character character, byte[] blockColors, int currentDecorationState = 0)
		{
			// The state at currentDecorationState is skipped. Any other state with more or fewer
			// than one frame, or with a set block in its only frame, stops the check.
			var result = true;
			var decorationStateIndex = 0;
			for (decorationStateIndex = 0; decorationStateIndex < character.States.Length; decorationStateIndex++)
			{
				if (decorationStateIndex != currentDecorationState)
				{
					var state = character.States[decorationStateIndex];
					if (state.Frames.Length != 1)
					{
						result = false;
						break;
					}
					else
					{
						//Check the frame for a nonempty block. As soon as one is found, break.
						var firstFrame = state.Frames[0];
						var frameIsEmpty = true;
						var blockCounter = 0;
						// Exactly 13 by 13 entries are scanned in row order, whatever the frame's
						// own size. A non-zero entry at index 14 (y 1, x 1) ends both loops.
						for (int y = 0; y < 13 && frameIsEmpty; y++)
						{
							for (int x = 0; x < 13 && frameIsEmpty; x++)
							{
								frameIsEmpty = firstFrame.blockColors[blockCounter] == 0;
								if (!frameIsEmpty)
								{
									break;
								}
								blockCounter++;
							}

							if (!frameIsEmpty)
							{
								break;
							}
						}

						if (!frameIsEmpty)
						{
							result = false;
							break;
						}
					}
				}
			}

			if (result == true)
			{
				// This also overwrites the first frame of the current state.
				SetFirstFrameOfAllStates(character, blockColors);
			}
		}

		static void SetFirstFrameOfAllStates(Character character, byte[] blockColors)
		{
			foreach (var state in character.States)
			{
				var frame = state.Frames[0];
				// CopyTo writes from offset 0. A source array longer than frame.blockColors
				// throws.
				blockColors.CopyTo(frame.blockColors, 0);
			}
		}

		#region Image Editor Methods
		/// <summary>
		/// Remap the block colors when the user selects a new palette in the Editor. 
		/// Chooses the nearest color from the current palette with respect
		/// to luminosity value from the new palette.
		/// </summary>
		/// <param name="character"></param>
		/// <param name="updatedPaletteLookup"></param>
		public static void RemapBlockColorsWithNewPaltte(this Character character, byte[] updatedPaletteLookup)
		{
			// Null states are skipped, and each remaining Decoration remaps its own frames.
			foreach (var state in character.States)
			{
				if (state == null)
				{
					continue;
				} else
				{
					state.RemapBlockColorsWithNewPaltte(updatedPaletteLookup);
				}
			}
		}
		#endregion

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static int GetFrameCount(this Character character)
		{
			var states = character.States;
			int length = states.Length;
			int framecount = 0;

			for (int i = 0; i < length; i++)
			{
				var state = states[i];
				if (state != null)
				{
					// Null states add nothing. For example, states with 3 and 2 frames give 5.
					framecount += state.Frames.Length;
				}
			}

			return framecount;
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public static Frame GetPose(this Character character, byte index)
		{
			// The state and frame indices advance together, one frame for each unit of index.
			// Indices 0 and 1 both give state 0, frame 0. With states of 3 and 2 frames, index 4
			// gives state 1, frame 0.
			int stateArrayIndex = 0;
			int frameArrayIndexforState = -1;

			var allDecorationStates = character.States;
			int len1 = allDecorationStates.Length;
			int framecount = allDecorationStates[stateArrayIndex].Frames.Length;

			// The clamp uses the frame count across all states, so an index past it is cut to
			// that count before the walk starts.
			index = (byte)Mathf.Clamp(index, 0, character.GetFrameCount());

			while (index > 0)
			{
				frameArrayIndexforState++;
				if (frameArrayIndexforState >= framecount)
				{
					stateArrayIndex++;
					framecount = allDecorationStates[stateArrayIndex].Frames.Length;

					//Guard against invalid state.
					if (stateArrayIndex >= len1)
					{
						// Walking past the last state falls back to the first frame of the first
						// state.
						stateArrayIndex = 0;
						frameArrayIndexforState = 0;
						break;
					}
					else
					{
						frameArrayIndexforState = 0;
					}

				}

				index--;
			}

			// This lifts the starting -1 to 0 when the loop never runs.
			frameArrayIndexforState = Mathf.Clamp(frameArrayIndexforState, 0, 50);
			return allDecorationStates[stateArrayIndex].Frames[frameArrayIndexforState];
		}

		public static Character CreateNewCharacter(this Asset asset)
		{
			// Either asset kind is passed to the matching Character constructor. Any other type
			// throws an exception that names the type.
			switch (asset)
			{
				case Decoration dec:
					return new Character(dec);
				case Character character:
					return new Character(character);
				default:
					throw new System.NotImplementedException("Asset must be a Decoration or Character. Type: " + asset.GetType().Name);
			}
		}
	}
}
