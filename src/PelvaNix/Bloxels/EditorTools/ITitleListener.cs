/*
 * Exposes the editor title and receives title edits and share requests.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface ITitleListener
    {
        EditorTitle EditorTitle { get; }
        void OnEditTitle(string title);
        void OnShare();
    }
}
