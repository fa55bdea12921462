/*
 * Watches a dynamic action block in side-view play and, once it has rested, replaces it with a
 * static ActionEntity. Each FixedUpdate counts consecutive frames in which the block is grounded
 * and has moved less than MOVEMENT_PRECISION. When the count reaches the threshold, the dynamic
 * object is destroyed and the static one is spawned.
 */
using PelvaNix.Bloxels.Gameplay.Collision;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
	[RequireComponent(typeof(DynamicActionEntity))]
	public sealed class DynamicActionEntityTracker : MonoBehaviour
	{
		private const float MOVEMENT_PRECISION = 0.0001f;

		[SerializeField]
		private EntityTracker _entityTracker;

		[SerializeField]
		private ActionEntity _staticEntityPrefab;

		[SerializeField]
		private Transform _meshTransform;

		[SerializeField]
		[HideInInspector]
		private DynamicActionEntity _attachedEntity;

		private int _staticFrameCount;
		[SerializeField]
		private int _staticFrameThreshold;
		private Vector3 _previousPosition;

		private void Reset()
		{
			// Unity editor callback that fills the serialized reference from this object or its
			// children.
			_attachedEntity = GetComponentInChildren<DynamicActionEntity>(true);
		}

		private void FixedUpdate()
		{
			// Top-down levels never convert blocks here.
			if (_attachedEntity.Controller.IsTopDown)
			{
				return;
			}
			bool _isStatic = _attachedEntity.Controller.isGrounded && _previousPosition.ApproximatelyEqual(_attachedEntity.transform.localPosition, MOVEMENT_PRECISION);
			// Any frame with movement or without ground contact resets the count. With a threshold
			// of 10, ten still frames in a row are needed; a threshold of 0 or less converts on
			// the first frame checked.
			_staticFrameCount = _isStatic ? (_staticFrameCount + 1) : 0;
			if (_staticFrameCount >= _staticFrameThreshold)
			{
				// Disabled so that no further FixedUpdate runs before the deferred destroy
				// completes.
				enabled = false;
				Destroy(_attachedEntity.gameObject);
				LoadStaticEntity();
				return;
			}
			_previousPosition = _attachedEntity.transform.localPosition;
		}

		public void LoadStaticEntity()
		{
			// The mesh's local x offset is added back to the entity position, at the same parent.
			ActionEntity _staticEntity = Instantiate(_staticEntityPrefab, _attachedEntity.transform.localPosition + new Vector3(_meshTransform.localPosition.x, 0f, 0f), Quaternion.identity, _attachedEntity.transform.parent);
			// The static entity carries the same block, and listeners of OnActionBlockMoved
			// receive it before its collider is activated.
			_staticEntity.Data.Initialize(_attachedEntity.Data.block, _staticEntity);
			_entityTracker.OnActionBlockMoved?.Invoke(_staticEntity);
			_staticEntity.GetComponentInChildren<DynamicColliderController>().Activate();
		}
	}
}
