using UnityEngine;

public static class ClipboardUtilities
{
    /// <summary>
    /// Puts text on the system clipboard (on iOS through the native pasteboard plug-in) and tells
    /// whether that worked.
    /// </summary>
    public static bool Copy(string text)
    {
        try
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                UniPasteBoard.SetClipBoardString(text);
            else
                GUIUtility.systemCopyBuffer = text;
            return true;
        }
        catch (System.Exception exception)
        {
            Debug.LogWarning($"Could not copy to the clipboard: {exception.Message}");
            return false;
        }
    }
}
