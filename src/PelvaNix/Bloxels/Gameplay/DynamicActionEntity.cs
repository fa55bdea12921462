/*
 * The thrown or pushed form of an action block. Throw sets up the block data, stops collisions
 * between the carrier's damage collider and the block's damage collider, and applies the force.
 * The collisions resume when the timer ends or the thrower unloads. Push tweens the block to a
 * target position and then replaces it with the static entity through DynamicActionEntityTracker.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [RequireComponent(typeof(FixedUpdateTimer))]
    public sealed class DynamicActionEntity : DynamicEntity
	{
		public DynamicActionBlockEntityData Data => _data;

		[SerializeField]
		private DynamicActionBlockEntityData _data;
		[SerializeField]
		private FixedUpdateTimer _timer;

		private Collider2D _carrierDamageCollider;
		private DynamicEntity _thrower;

		private bool _ignoringCollision = false;

		public void Throw(DynamicEntity carrier, Collider2D carrierDamageCollider, BlockEntityData actionBlockData, Vector2 throwForce)
		{
			// The block is taken from the carrier's action block data and applied to this entity
			// before any force is applied.
			_data.Initialize(actionBlockData.block, this);
			_carrierDamageCollider = carrierDamageCollider;

			_thrower = carrier;

			IgnoreCarrierCollider();

			ApplyForce(throwForce, true, true);
		}

		public void Push(BlockEntityData actionBlockData, Vector3 moveTo)
		{
			_data.Initialize(actionBlockData.block, this);

			// Moves over 0.3 seconds in local space.
			transform.DOLocalMove(moveTo, 0.3f).SetEase(Ease.InOutExpo).OnComplete(() =>
			{
				// The tracker is fetched before Destroy. Unity defers destruction to the end of
				// the frame, so LoadStaticEntity can still read this entity's transform.
				DynamicActionEntityTracker _tracker = GetComponent<DynamicActionEntityTracker>();
				Destroy(gameObject);
				_tracker.LoadStaticEntity();
			});
		}

		private void DynamicActionEntity_HandleThrowerUnloaded(Entity entity, IntPoint2D loadedCoordinate, IntPoint2D currentCoordinate, bool permanent)
		{
			// Unload events are matched by instance ID, so only the thrower's unload ends the
			// ignore.
			if (!entity.GetInstanceID().Equals(_thrower.GetInstanceID()))
			{
				return;
			}
			UnignoreCarrierCollider();
		}

		private void IgnoreCarrierCollider()
		{
			if (_ignoringCollision)
			{
				return;
			}
			// The flag guards against subscribing twice. It is set even when a collider is
			// missing, so that the matching unignore call clears it.
			_ignoringCollision = true;
			if (_carrierDamageCollider == null || _data.damageCollider == null)
			{
				return;
			}
			Physics2D.IgnoreCollision(_carrierDamageCollider, _data.damageCollider, true);
			// Both exits, timer end and thrower unload, lead to UnignoreCarrierCollider, which
			// unsubscribes from both.
			_thrower.OnUnload += DynamicActionEntity_HandleThrowerUnloaded;
			_timer.onTimerEnded += UnignoreCarrierCollider;
			_timer.Restart(-1f);
		}

		private void UnignoreCarrierCollider()
		{
			if (!_ignoringCollision)
			{
				return;
			}
			_ignoringCollision = false;
			if (_carrierDamageCollider == null || _data.damageCollider == null)
			{
				return;
			}
			Physics2D.IgnoreCollision(_carrierDamageCollider, _data.damageCollider, false);
			_thrower.OnUnload -= DynamicActionEntity_HandleThrowerUnloaded;
			_timer.onTimerEnded -= UnignoreCarrierCollider;
			_timer.Stop();
		}
	}
}
