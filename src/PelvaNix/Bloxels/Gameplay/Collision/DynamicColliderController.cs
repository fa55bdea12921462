/*
 * Switches an entity between a trigger and a polygon collider shaped like its current sprite
 * frame. Activate builds or reuses the collider paths for the current mesh, follows later mesh
 * changes and starts the timer. When the timer ends, TryDeactivate restarts it while dynamic
 * colliders still overlap; otherwise it unhooks the mesh events, clears the collider and turns the
 * trigger back on.
 */
using UnityEngine;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities.Variables;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Gameplay.Collision
{
	[RequireComponent(typeof(FixedUpdateTimer))]
	public class DynamicColliderController : MonoBehaviour
	{
		[HideInInspector] public Transform transform;
		
		[Header("Dependencies")]
		[SerializeField] private EntityMeshRenderer _renderer;
		[SerializeField] private PolygonCollider2D _collider;
		[SerializeField] private LayerMaskVariable _dynamicMask;
		[SerializeField] private Collider2DArray _collisionResults;
		[SerializeField] private BoxCollider2D _trigger;

		[SerializeField][HideInInspector] private FixedUpdateTimer _timer;

		private MeshCache.CachedMesh _currentMesh;

		private ColliderBuilder _colliderBuilder;

		private void Awake()
		{
			transform = gameObject.transform;

			_colliderBuilder = ColliderBuilder.Instance;
		}

		private void Reset()
		{
			_renderer = GetComponentInParent<Entity>().GetComponentInChildren<EntityMeshRenderer>(true);
			_timer = GetComponent<FixedUpdateTimer>();
		}

		private void OnEnable()
		{
			_timer.onTimerEnded += TryDeactivate;
		}
		
		private void OnDisable()
		{
			_timer.onTimerEnded -= TryDeactivate;
		}

		#region Instance Activation
		private void UpdateCollider(MeshCache.CachedMesh cachedMesh)
		{
			// Paths are generated once from the current frame's block colors and stored on the
			// cached mesh, so later calls with that mesh reuse them; this runs before the
			// same-mesh check, so the cache entry is filled either way.
			if(cachedMesh.colliderPaths == null)
			{
				var frame = _renderer.CurrentFrame;
				cachedMesh.colliderPaths = _colliderBuilder.Generate(frame.blockColors, frame.width, frame.height);
			}

			if(_currentMesh == cachedMesh) return;

			_currentMesh = cachedMesh;

			var pathCount = cachedMesh.colliderPaths.Count;
			// A frame with no paths disables the collider; _currentMesh is still set, so a repeat
			// call with the same mesh leaves it disabled.
			if(pathCount == 0)
			{
				_collider.enabled = false;
				return;
			}

			_collider.pathCount = pathCount;
			for(int i = 0; i < pathCount; ++i)
			{
				_collider.SetPath(i, cachedMesh.colliderPaths[i]);
			}

			if(!_collider.enabled) _collider.enabled = true;
		}

		public void Activate()
		{
			UpdateCollider(_renderer.CurrentCachedMesh);
			foreach(var deco in _renderer.StateRenderers)
			{
				deco.OnMeshSet += UpdateCollider;
			}

			_trigger.enabled = false;
			_timer.Restart(-1);
		}
		#endregion

		private void TryDeactivate()
		{
			// A 1.1 by 1.1 box around the position looks for colliders on the dynamic layer mask;
			// any hit keeps the collider active for another round of the timer.
			var newSize = new Vector2(1.1f, 1.1f);
			var count = Physics2D.OverlapBoxNonAlloc(transform.position, newSize, 0, _collisionResults, _dynamicMask.Value);

			if(count > 0)
			{
				_timer.Restart(-1);
				return;
			}
			foreach(var deco in _renderer.StateRenderers)
			{
				deco.OnMeshSet -= UpdateCollider;
			}

			_collider.enabled = false;
			_collider.pathCount = 0;
			_currentMesh = null;

			_trigger.enabled = true;
		}
	}
}
