/*
 * Declares asset contracts for copying with a new id, for deep comparison with an optional id
 * check, and for palette remapping.
 */
namespace PelvaNix.Bloxels.DataStructures
{
	#region Interfaces

	public interface ICopyAsset
	{
		DataStructures.Asset CopyWithNewID();
	}

	public interface IDeepEquatableAsset<T> where T : DataStructures.Asset
	{
		bool DeepEquals(T other, bool checkId);
	}

	public interface IRemapPalette
	{
		byte[] PrimaryPalette { get; }
		void RemapPalette(byte[] palette);
		void SwapPaletteChoice(byte blockColor, byte paletteChoice);
	}
	#endregion
}
