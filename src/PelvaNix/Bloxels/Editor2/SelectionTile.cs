/*
 * Draws one selected tile: a mesh tinted per renderer with the block color and a decoration
 * renderer playing the tile's asset. Initialize places the tile at its grid cell and moves its
 * outline and asset renderers under a shared animated wrapper so they animate together with the
 * other tiles. Uninitialize moves them back under the tile, and it must run before the tile is
 * destroyed or those renderers stay behind under the wrapper.
 */
using UnityEngine;
using DG.Tweening;

using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Gameplay.Rendering;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class SelectionTile : MonoBehaviour
    {
        /// <summary>
        /// A serialized field that hides the inherited transform property, filled once in Reset.
        /// </summary>
        [SerializeField, HideInInspector] public Transform transform = default; //we're going to need a lot of these so we want to limit GC alloc

        [SerializeField] DecorationMeshRenderer _decorationRenderer = default;
        [SerializeField] MeshRenderer _meshRenderer = default;
        [SerializeField] Transform _outlineRendererTransform = default;
        [SerializeField] Transform _assetRendererTransform = default;

        void Reset()
        {
            transform = gameObject.transform;
            // Passing true also finds renderers on inactive children.
            _decorationRenderer = GetComponentInChildren<DecorationMeshRenderer>(true);
            _meshRenderer = GetComponentInChildren<MeshRenderer>(true);
        }

        public void Initialize(Transform _animatedWrapper, IntPoint2D location, Asset asset, byte blockColor)
        {
            // update color
            MaterialPropertyBlock _props = new MaterialPropertyBlock();
            // Reading the current block first keeps any other values already set on it.
            _meshRenderer.GetPropertyBlock(_props);
            _props.SetInt("_BlockColor", blockColor);
            _meshRenderer.SetPropertyBlock(_props);

            // move to local position
            Vector3 _localPosition = location.ToLocalPosition();
            transform.localPosition = _localPosition;

            _decorationRenderer.SetAsset(asset, SyncAnimationPhase.ON, play: true);
            _outlineRendererTransform.SetParent(_animatedWrapper);
            _assetRendererTransform.SetParent(_animatedWrapper);

            // Only x and y are copied from the tile position; each renderer keeps its own z layer
            // under the animated wrapper.
            _outlineRendererTransform.localPosition = new Vector3(_localPosition.x, _localPosition.y, _outlineRendererTransform.localPosition.z);
            _assetRendererTransform.localPosition = new Vector3(_localPosition.x, _localPosition.y, _assetRendererTransform.localPosition.z);
        }

        public void Uninitialize()
        {
            // SetParent keeps world position by default, so the renderers stay where they are but
            // belong to the tile again.
            _outlineRendererTransform.SetParent(transform);
            _assetRendererTransform.SetParent(transform);          
        }
    }
}
