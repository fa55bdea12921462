namespace PelvaNix.Bloxels.DataStructures
{
	/// <summary>
	/// One character of a story text as laid out in its bubble: the character and the line
	/// (from 0) it falls on.
	/// </summary>
	public struct CharacterInfo
	{
		public char character;
		public int lineNumber;
	}
}
