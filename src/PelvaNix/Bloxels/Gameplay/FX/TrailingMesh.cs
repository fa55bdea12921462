/*
 * Spawns one trail copy. The prefab is instantiated at the target's position and rotation under
 * the given parent, takes the given scale, and receives the mesh through the MeshFilter reference
 * that Reset stores.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.FX
{
	[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
	public sealed class TrailingMesh : MonoBehaviour
	{
		[SerializeField, HideInInspector] private MeshFilter _meshFilter;
		/// <summary>
		/// Shadows Component.transform and is set only in Reset.
		/// </summary>
		[HideInInspector] new public Transform transform;

		private void Reset()
		{
			transform = base.gameObject.transform;
			this.GetComponentForced(ref _meshFilter);
		}

		public static TrailingMesh Create(GameObject prefab, Mesh mesh, Transform target, Transform parent, Vector3 scale)
		{
			TrailingMesh meshClone = Instantiate(prefab, target.position, target.rotation, parent).GetComponent<TrailingMesh>();
			meshClone.transform.localScale = scale;
			meshClone._meshFilter.mesh = mesh;
			return meshClone;
		}
	}
}
