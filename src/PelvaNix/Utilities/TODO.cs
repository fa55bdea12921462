using UnityEngine;

namespace PelvaNix.Utilities
{
    /// <summary>
    /// Marks unfinished work in the code; the note goes to the log when the line runs.
    /// </summary>
    public static class TODO
    {
        public static void Log(string note)
        {
            Debug.LogWarning("TODO: " + note);
        }
    }
}
