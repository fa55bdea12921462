/*
 * Gathers what is needed to draw a game cartridge: fill color, pose, cartridge art and character,
 * either from a game's settings or from explicit values.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels
{
	public struct CartridgeOptions
	{
		public byte fill;
		public byte pose;
		public byte cartArt;
		public List<Frame> frames;
		public Character character;

		public CartridgeOptions(GameMetaData gameMeta)
		{
			fill = gameMeta.settings.CartridgeFillColor;
			pose = gameMeta.settings.CartridgePose;
			cartArt = gameMeta.settings.Cartridge;
			character = gameMeta.character;
			frames = new List<Frame>(3);
			var states = character.States;
			var length = states.Length;

			// Flattens every state's frames into one list in state order; the capacity of 3 is
			// only an initial size.
			for (byte i = 0; i < length; i++)
			{
				frames.AddRange(states[i].Frames);
			}
		}

		public CartridgeOptions(byte fill, byte pose, byte cartArt, Character character)
		{
			this.fill = fill;
			this.pose = pose;
			this.cartArt = cartArt;
			this.character = character;
			frames = new List<Frame>(3);
			var states = character.States;
			var length = states.Length;

			for (byte i = 0; i < length; i++)
			{
				frames.AddRange(states[i].Frames);
			}
		}
	}
}
