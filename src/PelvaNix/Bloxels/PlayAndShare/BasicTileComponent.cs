/*
 * Tile prefab component that draws a Decoration through the sibling DecorationMeshRenderer.
 * RequireComponent makes sure that renderer, a mesh filter and a mesh renderer are present.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;

using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer), typeof(DecorationMeshRenderer))]
    public sealed class BasicTileComponent : MonoBehaviour
    {
        [SerializeField, HideInInspector] MeshFilter _meshFilter;
        [SerializeField, HideInInspector] MeshRenderer _meshRenderer;
        [SerializeField, HideInInspector] DecorationMeshRenderer _decorationMeshRenderer;

        /// <summary>
        /// Caches sibling components into hidden serialized fields when the component is added or
        /// reset in the editor.
        /// </summary>
        private void Reset()
        {
            _meshFilter = GetComponent<MeshFilter>();
            _meshRenderer = GetComponent<MeshRenderer>();
            _decorationMeshRenderer = GetComponent<DecorationMeshRenderer>();
        }

        /// <summary>
        /// Shows the decoration's idle animation with synced phase. BasicTileData.CreateTile calls
        /// this right after instantiating the prefab.
        /// </summary>
        public void UpdateDisplay(Decoration displayDecoration)
        {
            _decorationMeshRenderer.SetDecoration(displayDecoration, displayDecoration.InternalId, Character.AnimationStates.Idle, SyncAnimationPhase.ON, true);
        }
    }
}
