/*
 * Holds one asset type's grid and its row of placeholder cells, which are indexed by position.
 * InitializePlaceholders spawns one placeholder per id. Views are then attached, filled through
 * InitializeCell with a select action, and detached by cell index. Each index refers to the same
 * position in the id list.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public sealed class ContentContainer
    {
        public AssetType type;
        public LayoutElement containerElement;
        public GridLayoutGroup gridLayout;

        /// <summary>
        /// Entries follow the order of the ids passed to InitializePlaceholders, so cell index i
        /// refers to ids[i]. Indexing past the end throws, as for any List.
        /// </summary>
        public readonly List<LibraryContentViewPlaceholder> placeHolders = new List<LibraryContentViewPlaceholder>(64);

        public bool IsActive { get { return containerElement.gameObject.activeSelf; } }

        public void ClearPlaceholders()
        {
            if (placeHolders.Count == 0)
			{
                return;
			}

            for (int i = 0; i < placeHolders.Count; i++)
            {
                placeHolders[i].Despawn();
            }
            placeHolders.Clear();
        }

        public void InitializePlaceholders(LibraryContentViewPlaceholderPool pool, List<string> ids)
        {
            // Existing placeholders are despawned before new ones are spawned, so calling this
            // again replaces the cells instead of adding to them.
            ClearPlaceholders();

            Transform parent = gridLayout.transform;
            // A null list counts as empty and produces no placeholders. Example: three ids give
            // placeholders 0, 1 and 2 in grid order.
            int idsCount = ids?.Count ?? 0;
            LibraryContentViewPlaceholder nextSpawn;
            for (int i = 0; i < idsCount; i++)
			{
                nextSpawn = pool.Spawn();
                nextSpawn.rectTransform.SetParent(parent);
                // SetParent keeps world transform by default, so the scale is reset to keep cells
                // from inheriting a changed size.
                nextSpawn.rectTransform.localScale = Vector3.one;

                placeHolders.Add(nextSpawn);
                nextSpawn.Initialize(ids[i]);
            }
        }

        public void SetActive(bool value)
        {
            if (value == true)
            {
                Activate();
            }
            else
            {
                Deactivate();
            }
        }
        
        void Activate()
        {
            containerElement.gameObject.SetActive(true);
        }

        void Deactivate()
        {
            containerElement.gameObject.SetActive(false);
        }

        public bool CheckCellIsActive(int cellIndex)
        {
            return placeHolders[cellIndex].HasViewAttached;
        }

        public void AttachView(int index, ILibraryView view)
        {
            placeHolders[index].AttachView(view);
        }

        public void InitializeCell(int cellIndex, LibraryQueryResponseData metaData, Action<ILibraryView> onSelectAction)
        {
            // The select action is wired only when TrySetViewMeta succeeds, which requires the
            // placeholder to have accepted the metadata.
            if (placeHolders[cellIndex].TrySetViewMeta(metaData))
            {
                placeHolders[cellIndex].AttachedView.SetSelectAction(onSelectAction);
            }
        }

        public bool DetachView(int cellIndex)
        {
            LibraryContentViewPlaceholder placeholder = placeHolders[cellIndex];
            // An empty cell is reported as false so callers can tell whether a view was actually
            // released.
            if (placeholder.HasViewAttached == false)
            {
                return false;
            }

            placeholder.DetachView();
            return true;
        }
    }
}
