/*
 * Leaves a trail of copies of an entity's current mesh. Enable emits a copy at once and joins the
 * update group. ManagedUpdate then emits another copy every _rate seconds, or every 0.5 seconds
 * when _rate is not positive, and destroys the oldest copy once its lifetime has passed. Each copy
 * is queued with its expiry time, so the queue stays oldest-first. Disable(false) emits one last
 * copy and stops emitting, and the instance leaves the group once the queue empties. Disable(true)
 * destroys every copy at once and leaves the group straight away.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.FX
{
	[System.Serializable]
	public sealed class MeshTrail : IUpdate
	{
		[SerializeField] private HashSetIUpdate _updateGroup;
		[SerializeField] private FloatReference _rate = new FloatReference(0.25f);
		[SerializeField] private FloatReference _meshLifetime = new FloatReference(1f);
		[SerializeField] private GameObject _meshContainerPrefab;

		private UnityTimeCache _unityTime;
		private float _startTime;
		private float _currentTime;
		private float _endTime;
		private EntityMeshRenderer _originalRenderer;
		private Transform _targetTransform;
		private Transform _entityParentTransform;
		/// <summary>
		/// Each entry pairs a copy's transform with the local-clock time at which it expires.
		/// </summary>
		private Queue<System.ValueTuple<Transform, float>> _emittedMeshTransforms = new Queue<System.ValueTuple<Transform, float>>();
		private bool _enabled;

		public HashSetIUpdate UpdateGroup => _updateGroup;



		public void Enable(EntityMeshRenderer originalRenderer, CharacterConfig config)
		{
			_unityTime = UnityTimeCache.Instance;
			_originalRenderer = originalRenderer;
			_targetTransform = originalRenderer.transform;
			// Copies are parented to the parent of the owning entity, so they stay where they were
			// emitted instead of following the renderer. An Entity component must exist above the
			// renderer, or this line throws.
			_entityParentTransform = originalRenderer.GetComponentInParent<Platformer2D.Entity>().transform.parent;
			_startTime = _currentTime = _unityTime.time;
			// The next emission is due one period after the start. For example, a start time of 10
			// with a rate of 0.25 gives 10.25.
			_endTime = _startTime + (_rate > 0 ? _rate : 0.5f);

			//Draw first mesh
			EmitMesh();

			_updateGroup.Values.Add(this);
			_enabled = true;
		}

		public void Disable(bool immediate)
		{
			if (immediate)
			{
				//Immediately destroy and clearout any remaining trails and unsuscribe from updates.
				while (_emittedMeshTransforms.Count > 0)
				{
					var t = _emittedMeshTransforms.Dequeue().Item1;
					// Unity's overloaded null check also catches copies that were already
					// destroyed elsewhere.
					if (t != null)
						UnityEngine.Object.Destroy(t.gameObject);
				}

				_emittedMeshTransforms.Clear();
				_updateGroup.Values.Remove(this);
			}
			else if (_enabled)
			{
				PlayFinishingEffect();
			}

			_enabled = false;
		}

		public void ManagedUpdate()
		{
			// Oldest copies are removed before emitting, so a copy emitted in this update is never
			// checked against the expiry time in the same call.
			TryRemoveOldestMesh();

			if (_enabled && _currentTime >= _endTime)
			{
				EmitMesh();
				// The deadline is advanced by the period rather than reset from the current time.
				// After one 0.6 second frame at a rate of 0.25, the next updates each emit again
				// until the deadline passes the clock.
				_endTime += _rate > 0 ? _rate : 0.5f;
			}

			// _currentTime is a local clock summed from deltaTime since Enable. Expiry times in
			// the queue are on this clock, not on Unity's time.
			_currentTime += _unityTime.deltaTime;

			// The instance unsubscribes itself only after disabling, so the last copies can still
			// expire.
			if (!_enabled && _emittedMeshTransforms.Count == 0)
			{
				UpdateManager.Instance.RemoveListenerDelayed(_updateGroup, this);
			}
		}

		//* The dequeued transform is the oldest transform, but it may or may not have expired.
		private void TryRemoveOldestMesh()
		{
			if (_emittedMeshTransforms.Count == 0)
			{
				return;
			}

			var pair = _emittedMeshTransforms.Peek();
			// All copies share one lifetime and are enqueued in time order, so only the front
			// needs checking. At most one copy is removed per update.
			if (_currentTime >= pair.Item2)
			{
				var t = _emittedMeshTransforms.Dequeue().Item1;
				if (t != null)
					Object.Destroy(t.gameObject);
			}
		}

		private void EmitMesh()
		{
			if (_targetTransform == null)
			{
				return;
			}

			Vector3 scale = _targetTransform.localScale;
			// The copy is not a child of the renderer, so the sign of the renderer's world X scale
			// is folded in to keep an inherited horizontal flip. For example, a local X of 1 under
			// a mirrored ancestor becomes -1.
			scale.x *= Mathf.Sign(_targetTransform.lossyScale.x);
			TrailingMesh trail = TrailingMesh.Create(_meshContainerPrefab, _originalRenderer.CurrentCachedMesh.SharedMesh, _targetTransform, _entityParentTransform, scale);

			//I need to offset the origin of this effect by Z to not cause z-fighting.
			_emittedMeshTransforms.Enqueue((trail.transform, _currentTime + _meshLifetime));

			// Every queued copy, the new one included, moves 0.001 further along its own Z. After
			// three emissions the oldest has moved 0.003 and the newest 0.001, so no two copies
			// share a depth.
			foreach ((Transform t, float _) in _emittedMeshTransforms)
			{
				t.Translate(0f, 0f, 0.001f, Space.Self);
			}
		}

		private void PlayFinishingEffect()
		{
			EmitMesh();
		}
	}
}
