/*
 * A carried block that, on each managed fixed update, checks whether the carrier's alternate input
 * was pressed and, if so, throws or drops the block. Initialize must run first, because the update
 * and drop paths read the carrier and tracker it stores. Drop spawns the thrown-block prefab next
 * to the carrier and applies recoil to the carrier. It then clears the tracker's carrying flag and
 * the game state's carry block, and destroys this object. Registration with the update manager
 * follows the component's enabled state.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class CarryBlock : MonoBehaviour, IBlockEntity, IFixedUpdate
    {
        /// <summary>
        /// This public field hides the inherited Component.transform. Reset fills it, and Unity
        /// calls Reset when the component is added or reset in the editor.
        /// </summary>
        [HideInInspector]
        public Transform transform;

        [Header("Dependencies")]
        [SerializeField]
        private DynamicActionEntity _thrownBlockPrefab;
        [SerializeField]
        private HashSetIFixedUpdate _fixedUpdateGroup;
        public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;
        [SerializeField]
        private BlockEntityData _data;
        public BlockEntityData Data => _data;

        private DynamicEntity _carrier;
        private ActionEntityTracker _tracker;

        [SerializeField]
        private FloatReference _throwForceX;
        [SerializeField]
        private FloatReference _throwForceY;
        [SerializeField]
        private FloatReference _recoilForceAirX;
        [SerializeField]
        private FloatReference _recoilForceGroundedX;
        [SerializeField]
        private FloatReference _recoilForceY;

        [SerializeField]
        private AudioClip _throwSfx;

        public void Initialize(DynamicEntity carrier, ActionEntityTracker tracker, Block block)
        {
            _carrier = carrier;
            _tracker = tracker;
            _data.Initialize(block, carrier);
        }

        private void Reset()
        {
            transform = gameObject.transform;
        }

        private void OnEnable()
        {
            SingletonComponent<UpdateManager>.Instance.AddListenerDelayed(_fixedUpdateGroup, this);
        }

        private void OnDisable()
        {
            SingletonComponent<UpdateManager>.Instance.RemoveListenerDelayed(_fixedUpdateGroup, this);
        }

        public void ManagedFixedUpdate()
        {
            if (_carrier.alternateInput.pressedThisFrame)
            {
                // Clearing the flag consumes the press, so the same press does not start a second
                // throw on the next fixed step.
                _carrier.alternateInput.pressedThisFrame = false;
                DetermineThrowProcedure();
            }
        }

        private void DetermineThrowProcedure()
        {
            // Top-down controllers return here, so the block stays carried.
            if (_carrier.Controller.IsTopDown)
                return;

            PlatformerReleaseCarryBlock();
        }

        private void PlatformerReleaseCarryBlock()
        {
            // There are three cases. With horizontal input, the block is thrown toward the facing
            // side, which is the sign of the carrier's x scale: a scale.x of -2 gives (-throwX,
            // throwY). When airborne with no horizontal input, the block goes straight up with
            // throwY + throwX. When grounded and still, the block is set down one unit to the side
            // with zero force.
            if (_carrier.directionalInput.left || _carrier.directionalInput.right)
            {
                Drop(transform.localPosition, new Vector2(Mathf.Sign(_carrier.transform.localScale.x) * _throwForceX, _throwForceY));
            }
            else if (!_carrier.Controller.isGrounded)
            {
                Drop(transform.localPosition, new Vector2(0, _throwForceY + _throwForceX));
            }
            else
            {
                Drop(new Vector3(Mathf.Sign(_carrier.transform.localScale.x), 0f, 0f), Vector2.zero);
            }
        }

        private void Drop(Vector3 offset, Vector2 force)
        {
            SoundManager.PlayOneShot(_throwSfx);
            DynamicActionEntity entity = Instantiate(_thrownBlockPrefab, _carrier.transform.position + offset, Quaternion.identity, _carrier.transform.parent);
            entity.Throw(_carrier, _carrier.Controller.BoxCollider, _data, force);

            // Recoil magnitude depends on being grounded, and it takes the sign of the throw's x.
            // For example, force.x = -5 with a grounded recoil of 3 gives -3. Zero-x throws get no
            // horizontal recoil but still get _recoilForceY.
            float recoilForce = _carrier.Controller.isGrounded ? _recoilForceGroundedX : _recoilForceAirX;
            recoilForce = Math.ApproximatelyEqual(force.x, 0f) ? 0f : (recoilForce * Mathf.Sign(force.x));

            _carrier.ApplyForce(new Vector2(recoilForce, _recoilForceY), true, true);

            // Carry state is cleared before Destroy, so nothing still treats the carrier as
            // holding this block.
            _tracker.isCarrying = false;
            GameState.Instance.SetCarryBlock(null);
            Destroy(gameObject);
        }
    }
}
