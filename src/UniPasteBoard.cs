/*
 * Static pass-throughs to two native UniPasteBoard plugin functions that get and set clipboard
 * text.
 */
using System.Runtime.InteropServices;

public class UniPasteBoard
{
	[DllImport("UniPasteBoard")]
	static extern string _getClipBoardString();

	[DllImport("UniPasteBoard")]
	static extern void _setClipBoardString(string value);

	/// <summary>
	/// Each call goes straight to the native side with no caching.
	/// </summary>
	public static string GetClipBoardString()
	{
		return _getClipBoardString();
	}

	public static void SetClipBoardString(string text)
	{
		_setClipBoardString(text);
	}
}
