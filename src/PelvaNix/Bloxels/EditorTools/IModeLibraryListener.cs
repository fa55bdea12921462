/*
 * Handles the mode library's actions: creating an asset for a mode, viewing all assets of a type,
 * and viewing, editing, duplicating, deleting or sharing one entry.
 */
using PelvaNix.Bloxels.Library;
using System;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IModeLibraryListener
    {
        void OnCreate(EditorState.Mode mode);
        void OnViewAllAssets(AssetType type);
        void OnModeLibraryViewPressed(ILibraryView view);
        /// <summary>
        /// Edit, duplicate, delete and share report completion through the onSuccess callback they
        /// are passed.
        /// </summary>
        void OnModeLibraryEditPressed(ILibraryView view, Action onSuccess);
        void OnModeLibraryDuplicatePressed(ILibraryView view, Action onSuccess);
        void OnModeLibraryDeleteConfirm(string id, AssetType type, Action onSuccess);
        void OnModeLibraryShareConfirm(string id, AssetType type, Action onSuccess);
    }
}
