// Part of the Unity stand-in: GUIUtility's system clipboard, kept in memory (no desktop clipboard
// is reached).
namespace UnityEngine
{
    public partial class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
