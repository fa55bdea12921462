using PelvaNix.Utilities.Input;
using PelvaNix.Utilities.Time;
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace PelvaNix.Platformer2D
{
    /// <summary>
    /// Character driven by Controller2D, split into side-view and top-down modes chosen by
    /// controller.IsTopDown. Ticked by the update groups it joins in OnEnable rather than by
    /// Unity's own Update.
    /// </summary>
    [RequireComponent(typeof(Controller2D))]
    public class DynamicEntity : Entity, IUpdate, IFixedUpdate
    {
        [Header("Depencencies")]
        [SerializeField] protected HashSetIUpdate updateGroup;
        [SerializeField] protected HashSetIFixedUpdate fixedUpdateGroup;

        [Header("Dependencies")]
        [SerializeField] protected MovementConfig movement;
        protected UnityTimeCache unityTime;

        [SerializeField] private DirectionalInput _directionalInput;
        [SerializeField] protected ButtonInput _alternateInput;
        [SerializeField] protected ButtonInput _jumpInput;
        public HashSetIUpdate UpdateGroup => updateGroup;
        public HashSetIFixedUpdate FixedUpdateGroup => fixedUpdateGroup;
        public MovementConfig Movement => movement;
        public DirectionalInput directionalInput
        {
            get { return _directionalInput; }
            private set { _directionalInput = value; }
        }
        public ButtonInput alternateInput
        {
            get { return _alternateInput; }
            private set { _alternateInput = value; }
        }
        public ButtonInput jumpInput
        {
            get { return _jumpInput; }
            private set { _jumpInput = value; }
        }
        public bool jumpedThisFrame { get; private set; } = false;
        protected float normalizedHorizontalSpeed;
        protected bool isJumping = false;
        private bool _moving = true;
        [HideInInspector] public bool unlimitedJumping = false;
        [HideInInspector] public bool submerged = false;
        protected const float IGNORE_ONE_WAY_INTERVAL = 0.099999994f;
        protected float ignoreOnwWayStartTime = 0;
        protected const byte COYOTE_FRAME_INTERVAL = 3;
        protected uint framesSinceLeavingGround = 0;
        protected Vector3 lastGroundedPosition;
        public Vector3 LastGroundedPosition => lastGroundedPosition;
        [HideInInspector, SerializeField] protected Controller2D controller; public Controller2D Controller => controller;
        [SerializeField, HideInInspector] protected InterpolatedTransform2D interpolatedTransform;
        [SerializeField] protected CircleCollider2D waterDetector;
        protected Vector2 velocity; public Vector2 Velocity => velocity;
        protected MovementConfig currentMovement;
        public MovementFilterSet MovementFilters { get; protected set; }
        public MovementConfig CurrentFilteredMovement => currentMovement;
        public int VAxis { get; private set; }
        public int HAxis { get; private set; }
        public readonly UnityEvent OnAirJump = new UnityEvent();
        public readonly UnityEvent OnBecameGrounded = new UnityEvent();
        public readonly UnityEvent OnLeftGround = new UnityEvent();

        #region Top Down
        [Space]
        [Header("Top Down")]
        protected float normalizedVerticalSpeed;
        public Direction CurrentFacingDirection { get; protected set; }
        #endregion

        /* Jump Strategy
         * These actions allow for the jump experience to be modified at runtime
         * through state objects. References to the original jump functions are cached 
         * to allow the player to return to their initial abilities.
         * LIMITATION: The jump system is very strict in its ability to ascertain information due to the lack of flags
         * and state parameters. Therefore its recommended that these strategies be implemented with care.
         */

        private readonly Action _originalJumpPressedAction; //Don't change this!
        private Action _jumpPressedAction; //Can change this!
        private readonly Action _originalAirJumpPressedAction; //Don't change this!
        private Action _airJumpPressedAction; //Can change this!
        private readonly Action _originalJumpHeldAction; //Don't change this!
        private Action _jumpHeldAction; //Can change this!
        private readonly Func<float> _originalGravityCalculation; //Dont' change this!
        private Func<float> _gravityCalculation; //Can change this.

        public DynamicEntity() : base()
        {
            // Jumping from the ground or within the coyote window is the only default press
            // behaviour; air jumps and held-jump behaviour do nothing until a strategy is set.
            _originalJumpPressedAction = _jumpPressedAction = TryJumpOrCoyoteJump;
            _originalAirJumpPressedAction = _airJumpPressedAction = null;
            _originalJumpHeldAction = _jumpHeldAction = null;
            // The originals are readonly so the Reset and Set methods given null can always
            // restore the starting abilities.
            _originalGravityCalculation = _gravityCalculation = CalculateGravity;
        }

        protected override void OnValidate()
        {
            // Skipped in play mode so that editor validation never rewrites serialized references
            // while the game runs.
            if (Application.isPlaying) return;
            base.OnValidate();
            interpolatedTransform = GetExactlyOneChildReference<InterpolatedTransform2D>(gameObject);
        }

        protected virtual void Awake()
        {
            // The RequireComponent attribute guarantees this lookup finds a Controller2D.
            controller = GetComponent<Controller2D>();
            // Gets a fresh instance per entity, because the filters write into it every physics
            // step and a shared asset would leak changes between entities.
            currentMovement = ScriptableObject.CreateInstance<MovementConfig>();
            MovementFilters = new MovementFilterSet();
            unityTime = UnityTimeCache.Instance;
            /* Avoiding null references versus assigning to the dependencies */
            if (movement == null) movement = ScriptableObject.CreateInstance<MovementConfig>();
            // Substitutes empty input assets so polling never dereferences null. alternateInput
            // gets no substitute and may stay null.
            if (directionalInput == null) directionalInput = ScriptableObject.CreateInstance<DirectionalInput>();
            if (jumpInput == null) jumpInput = ScriptableObject.CreateInstance<ButtonInput>();
        }

        public virtual void ManagedUpdate()
        {
            // Input is read every frame while velocity is built in ManagedFixedUpdate, so a press
            // lasts until the next physics step reads it.
            if (controller.IsTopDown) PollForInput_TopDown();
            else
            {
                PollForHorizontalInput();
                PollForVerticalInput();
            }
        }

        public void ManagedFixedUpdate()
        {
            if (controller.IsTopDown)
            {
                ManagedFixedUpdate_TopDown();
                return;
            }
            // Filters are applied first so that every step below reads the filtered values in
            // currentMovement, never the raw config.
            MovementFilters.ApplyFilters(movement, currentMovement);
            CalculateHorizontalVelocity();
            CalculateVerticalVelocity();
            // Runs after both velocity passes because it moves the body and then updates the
            // grounded and ceiling state those passes read next step.
            ApplyMovement();
            // Runs last so that jumpedThisFrame stays true for the whole step, which keeps
            // HandleJumpPressed from also firing an air jump.
            ClearPerFrameState();
        }

        private void OnEnable()
        {
            updateGroup.Values.Add(this);
            // The fixed group is joined with a delayed add, while the update group is changed
            // directly.
            UpdateManager.Instance.AddListenerDelayed(fixedUpdateGroup, this);
            // Seeds the coyote height reference so that an early coyote jump does not use a stale
            // position.
            lastGroundedPosition = transform.localPosition;
            FinishOnEnable();
        }

        private void OnDisable()
        {
            updateGroup.Values.Remove(this);
            UpdateManager.Instance.RemoveListenerDelayed(fixedUpdateGroup, this);
            FinishOnDisable();
        }

        protected virtual void FinishOnDisable() { }

        protected virtual void FinishOnEnable() { }

        public void SetInputControllers(DirectionalInput directionalInput, ButtonInput jumpInput, ButtonInput alternateInput)
        {
            _directionalInput = directionalInput;
            _jumpInput = jumpInput;
            _alternateInput = alternateInput;
        }

        protected virtual void PollForHorizontalInput()
        {
            // Right wins when both directions are held, giving 1.
            if (_directionalInput.right) normalizedHorizontalSpeed = 1;
            else if (_directionalInput.left) normalizedHorizontalSpeed = -1;
            else normalizedHorizontalSpeed = 0;
        }

        protected virtual void PollForVerticalInput()
        {

        }

        #region Top Down
        protected virtual void PollForInput_TopDown()
        {
            // Cleared every frame, so releasing a key stops movement input at once.
            normalizedHorizontalSpeed = normalizedVerticalSpeed = 0;
            bool movedThisFrame = false;
            if (_directionalInput.left)
            {
                movedThisFrame = true;
                normalizedHorizontalSpeed = -1;
                CurrentFacingDirection = Direction.Left;
            }

            if (_directionalInput.right)
            {
                movedThisFrame = true;
                normalizedHorizontalSpeed = 1;
                CurrentFacingDirection = Direction.Right;
            }

            if (_directionalInput.up)
            {
                movedThisFrame = true;
                normalizedVerticalSpeed = 1;
                CurrentFacingDirection = Direction.Up;
                // Diagonals override the horizontal facing set just above, so up plus right gives
                // UpRight.
                if (_directionalInput.right) CurrentFacingDirection = Direction.UpRight;
                else if (_directionalInput.left) CurrentFacingDirection = Direction.UpLeft;
            }

            if (_directionalInput.down)
            {
                movedThisFrame = true;
                normalizedVerticalSpeed = -1;
                CurrentFacingDirection = Direction.Down;
                if (_directionalInput.right) CurrentFacingDirection = Direction.DownRight;
                else if (_directionalInput.left) CurrentFacingDirection = Direction.DownLeft;
            }

            HAxis = (int)normalizedHorizontalSpeed;
            VAxis = (int)normalizedVerticalSpeed;

            // The play or pause hooks fire only on a change between moving and stopped, not on
            // every frame.
            if (movedThisFrame != _moving)
            {
                _moving = movedThisFrame;
                if (_moving) PlayAllDirections();
                else PauseAllDirections();
            }

        }

        protected virtual void PauseAllDirections() { }

        protected virtual void PlayAllDirections() { }

        protected virtual void ManagedFixedUpdate_TopDown()
        {
            MovementFilters.ApplyFilters(movement, currentMovement);
            CalculateVelocity_TopDown();
            ApplyMovement_TopDown();
            ClearPerFrameState();
        }

        private void CalculateVelocity_TopDown()
        {
            var localScale = transform.localScale;
            // Flips the sprite by negating the x scale, and only when the sign disagrees with the
            // input, so held input does not flip it every step.
            if (normalizedHorizontalSpeed == 1 && localScale.x < 0)
            {
                transform.localScale = new Vector3(-localScale.x, localScale.y, localScale.z);
            }
            else if (normalizedHorizontalSpeed == -1 && localScale.x > 0)
            {
                transform.localScale = new Vector3(-localScale.x, localScale.y, localScale.z);
            }
            // Top-down has no ground, so the current position always counts as the last grounded
            // position.
            lastGroundedPosition = transform.localPosition;
            Vector2 desiredVelocity = new Vector2(normalizedHorizontalSpeed, normalizedVerticalSpeed);
            // Normalizing keeps diagonal speed equal to runSpeed. For example (1,1) becomes about
            // (0.707,0.707) times runSpeed.
            if (desiredVelocity.magnitude > 0)
            {
                desiredVelocity = desiredVelocity.normalized * currentMovement.runSpeed;
                // The lerp factor is dt times damping. With dt 0.02 and damping 20 it is 0.4, so
                // 40% of the gap closes each step, and any factor of 1 or more snaps straight to
                // the target.
                velocity = Vector2.Lerp(velocity, desiredVelocity, unityTime.fixedDeltaTime * currentMovement.groundDamping);
            }
            else
            {
                velocity = Vector2.Lerp(velocity, Vector2.zero, unityTime.fixedDeltaTime * currentMovement.groundDamping);
            }
        }

        private void ApplyMovement_TopDown()
        {
            // Velocity becomes whatever the controller returns, so collisions reduce the stored
            // velocity.
            velocity = controller.Move(velocity * unityTime.fixedDeltaTime, unityTime.fixedDeltaTime);
        }
        #endregion

        /// <summary> Use this to apply forces that are dependent on them being in the air or on the ground. 
        /// This adjusts vertical velocity accordingly and checks the terminal velocity.
        /// Note: Forces that are adjusted to keep the entity from moving when on the ground i.e land knockback, can use "overrideVelocity" 
        /// <para/>-This prevents jumping and air jumping until the force is applied. </summary>
        public void ApplyForce(Vector2 force, Vector2 maxVelocityMagnitudes)
        {
            // The clamp keeps the sign. For example, y of -30 with a limit of 20 becomes -20.
            ApplyForce(force, false, false);
            if (Mathf.Abs(velocity.y) > maxVelocityMagnitudes.y) velocity.y = maxVelocityMagnitudes.y * Mathf.Sign(velocity.y);
            if (Mathf.Abs(velocity.x) > maxVelocityMagnitudes.x) velocity.x = maxVelocityMagnitudes.x * Mathf.Sign(velocity.x);
        }

        /// <summary> The 'absolute', 'velocityOverrider'/'absoluteOverrider' functions work IN CONJUNCTION with regular ApplyForce.  </summary>
        public void ApplyForce(Vector2 force, bool overrideVelocityX = false, bool overrideVelocityY = false)
        {
            // An upward force while grounded counts as a jump, which blocks the air jump in the
            // same step.
            jumpedThisFrame = jumpedThisFrame || (force.y > 0 && controller.isGrounded);
            velocity += force;
            if (overrideVelocityX) velocity.x = force.x;
            if (overrideVelocityY) velocity.y = force.y;
            // Clears the below contact whenever the force leaves the entity rising, so it is not
            // treated as grounded on the next move.
            controller.collision.below &= velocity.y <= 0;
        }

        public void ApplyForceForTopDown(Vector2 force, bool overrideVelocityX = false, bool overrideVelocityY = false)
        {
            velocity += force;
            if (overrideVelocityX) velocity.x = force.x;
            if (overrideVelocityY) velocity.y = force.y;
        }

        public void ScaleVelocity(float scale)
        {
            velocity *= scale;
        }

        private void ApplyMovement()
        {
            // The result is used both for the displacement and for the velocity update below, so a
            // strategy is called only once per step.
            var frameGravity = _gravityCalculation();
            // Adds the half*g*dt² term so the displacement matches constant acceleration across
            // the step, not just v*dt.
            var deltaMovement = new Vector2(0, 0.5f * frameGravity * unityTime.fixedDeltaTime * unityTime.fixedDeltaTime);
            var theoreticalDeltaMovement = velocity * unityTime.fixedDeltaTime + deltaMovement;
            var actualVelocity = controller.Move(theoreticalDeltaMovement, unityTime.fixedDeltaTime);

            // Hitting a ceiling while rising zeroes the upward speed and skips gravity for this
            // step.
            if (controller.isTouchingCeiling && velocity.y > 0) velocity.y = 0;
            /* Don't put any more riding code in the if statement. Move it outside. The if is just for the ceiling. */
            else
            {
                /* NOTE: unity uses the term acceleration instead of gravity, but technically the force exerted is gravity, so that was used. */
                velocity.y += frameGravity * unityTime.fixedDeltaTime;

                //NOTE: velocity.y will decrease because velocity is negative, and we apply the gravity by adding velocity.y. 
                //We clamp the velocity with TerminalFallingVelocity so it doesn't get infinitely larger with gravity. 
                if (velocity.y <= movement.terminalFallingVelocity)
                {
                    velocity.y = movement.terminalFallingVelocity;
                }
            }
            // Takes x from the controller's resolved motion, so walls stop horizontal speed. The
            // value returned by Move is used as velocity here.
            velocity.x = actualVelocity.x;
            isJumping &= velocity.y > 0; //Set isJumping to false when the player starts descending
            if (controller.BecameGroundedThisFrame) HandleBecameGrounded();
            else if (controller.LeftGroundThisFrame) OnLeftGround?.Invoke();
        }

        private void ClearPerFrameState()
        {
            jumpedThisFrame = false;
        }

        private float CalculateGravity()
        {
            // Falling, or not jumping at all, always uses the base gravity. The jump and
            // short-jump values apply only while rising from a jump.
            var frameGravity = currentMovement.gravity;
            if (isJumping && velocity.y > 0) //only when moving up
            {
                // Releasing jump mid-rise switches to shortJumpGravity, which gives a variable
                // jump height.
                frameGravity = _jumpInput.held ?
                currentMovement.jumpGravity : currentMovement.shortJumpGravity;
            }
            return frameGravity;
        }

        private void CalculateHorizontalVelocity()
        {
            var localScale = transform.localScale;
            // Flips the x scale to face the input, and only when the sign disagrees with it.
            if (normalizedHorizontalSpeed == 1 && localScale.x < 0)
            {
                transform.localScale = new Vector3(-localScale.x, localScale.y, localScale.z);
            }
            else if (normalizedHorizontalSpeed == -1 && localScale.x > 0)
            {
                transform.localScale = new Vector3(-localScale.x, localScale.y, localScale.z);
            }

            var damping = (controller.isGrounded) ? currentMovement.groundDamping : currentMovement.inAirDamping;
            velocity.x = Mathf.Lerp(velocity.x, normalizedHorizontalSpeed * currentMovement.runSpeed, unityTime.fixedDeltaTime * damping);
        }

        private void CalculateVerticalVelocity()
        {
            if (controller.isGrounded) //The player can only jump when grounded
            {
                lastGroundedPosition = transform.localPosition;
                // Vertical speed is zeroed while grounded. A jump handled later in this method
                // then sets it anew.
                velocity.y = 0;
            }
            else if (controller.leftGroundThisFrame)
            {
                // The counter starts at zero on the step the entity leaves the ground, so the
                // coyote window is a count of airborne steps after that.
                framesSinceLeavingGround = 0;
            }
            else
            {
                framesSinceLeavingGround++;
            }
            // A press takes priority over held, so the held action never runs on the press step.
            if (_jumpInput.pressedThisFrame)
            {
                HandleJumpPressed();
            }
            else if (_jumpInput.held)
            {
                HandleJumpHeld();
            }
            HandleOneWayPlatforms();
        }

        public void AdjustSize(Vector2 unitColliderSize, float scaleFactor, int raysPerUnitSize)
        {
            // Places the offset so the collider bottom stays at -0.5 local. For example a height
            // of 1 gives offset 0, and a height of 2 gives 0.5.
            var localOffset = new Vector2(0.0f, unitColliderSize.y / 2.0f - 0.5f);
            var localSize = unitColliderSize * scaleFactor;
            var offset = localOffset * scaleFactor;
            rendererComponent.SetMeshScale(scaleFactor, EntityRenderer.DEFAULT_MESH_SCALE);
            controller.SetColliderSize(localSize, offset, raysPerUnitSize);
        }

        public override void SetPositionDelta(Vector3 deltaLocalPosition)
        {
            transform.localPosition += deltaLocalPosition;
            // Clears interpolation history so a teleport is not smoothed as if it were travel.
            interpolatedTransform.ForgetPreviousTransforms();
        }

        public override void SetPostion(Vector3 localPosition)
        {
            transform.localPosition = localPosition;
            interpolatedTransform.ForgetPreviousTransforms();
        }

        #region HELPERS

        public virtual void HandleBecameGrounded()
        {
            OnBecameGrounded?.Invoke();
        }

        /// <summary> Invokes the jump press action, if the jump was not already successful, runs an airjump action </summary>
        protected void HandleJumpPressed()
        {
            _jumpPressedAction?.Invoke();
            /* The jump action hasn't jumped yet and the player is not on the ground (a valid airjump condition) */
            if (!jumpedThisFrame && !controller.isGrounded) HandleAirJumpPressed();
        }

        /// <summary> Invokes air jump press action </summary>
        protected virtual void HandleAirJumpPressed()
        {
            _airJumpPressedAction?.Invoke();
            OnAirJump?.Invoke();
        }

        /// <summary> Invokes jump held action </summary>
        protected void HandleJumpHeld()
        {
            _jumpHeldAction?.Invoke();
        }

        /* Action Methods */
        /// <summary> If the player is on the ground, there are no limitations, or the player can 'coyote' jump, make the necessary adjustments to 
        /// the velocity before applying it next frame </summary>
        protected void TryJumpOrCoyoteJump()
        {
            /* When grounded, jump */
            if (controller.isGrounded || unlimitedJumping)
            {
                Jump();
            }
            /* Coyote Jump Condition 1: The window for coyote jumping is available */
            else if (!isJumping && framesSinceLeavingGround < COYOTE_FRAME_INTERVAL)
            {
                CoyoteJump();
            }
        }

        /// <summary> Jumps by calculating and applying velocity, sets flags for the next physics pass and calls other functions for extensibility </summary>
        public virtual void Jump()
        {
            // From v² = 2gh. jumpGravity must be negative. For example, height 2 and gravity -40
            // give sqrt(160), about 12.65.
            velocity.y = Mathf.Sqrt(2 * currentMovement.jumpHeight * -currentMovement.jumpGravity);
            isJumping = jumpedThisFrame = true;
            rendererComponent.PlayAnimation("Jump", 1);
        }

        /// <summary> Jumps by calculating and applying velocity, sets flags for the next physics pass and calls other functions for extensibility </summary>       
        protected virtual void CoyoteJump()
        {
            // Adds the height already dropped below the ledge so the peak matches a normal jump.
            // For example, 0.3 below with height 2 uses 2.3. Both lastGroundedPosition and the
            // current position are local.
            velocity.y = Mathf.Sqrt(2 * (currentMovement.jumpHeight + lastGroundedPosition.y - transform.localPosition.y) * -currentMovement.jumpGravity); /* Equation explainable with calculus */
            isJumping = jumpedThisFrame = true;
            rendererComponent.PlayAnimation("Jump", 1);
        }

        /// <summary> Ignores all one-way platforms while going down </summary>
        protected virtual void HandleOneWayPlatforms()
        {
            // Pressing down while grounded starts a drop-through window of about 0.1 s of fixed
            // time.
            if (controller.isGrounded && _directionalInput.down) ignoreOnwWayStartTime = unityTime.fixedTime;
            // Uses OR-assignment so it never clears a request set elsewhere this frame.
            controller.ignoreOneWayPlatformsThisFrame |= unityTime.fixedTime < ignoreOnwWayStartTime + IGNORE_ONE_WAY_INTERVAL;
        }

        /* Jump Strategy Mangement */
        public void SetJumpPressedAction(Action jumpPressedAction)
        {
            // Passing null restores the original action rather than disabling it.
            _jumpPressedAction = jumpPressedAction ?? _originalJumpPressedAction;
        }

        public void SetAirJumpPressedAction(Action airJumpPressedAction)
        {
            _airJumpPressedAction = airJumpPressedAction ?? _originalAirJumpPressedAction;
        }

        public void SetJumpHeldAction(Action jumpHeldAction)
        {
            _jumpHeldAction = jumpHeldAction ?? _originalJumpHeldAction;
        }

        public void SetGravityCalculation(Func<float> gravityCalculation)
        {
            _gravityCalculation = gravityCalculation ?? _originalGravityCalculation;
        }

        public void ResetJumpPressedAction()
        {
            _jumpPressedAction = _originalJumpPressedAction;
        }

        public void ResetAirJumpPressedAction()
        {
            _airJumpPressedAction = _originalAirJumpPressedAction;
        }

        public void ResetJumpHeldAction()
        {
            _jumpHeldAction = _originalJumpHeldAction;
        }

        public void ResetGravityCalculation()
        {
            _gravityCalculation = _originalGravityCalculation;
        }

        /// <summary>
        /// This call and its argument disappear unless DEBUG_CC2D_PLAYER is defined.
        /// </summary>
        [Conditional("DEBUG_CC2D_PLAYER")]
        private void Log(string s)
        {
            Debug.Log(s);
        }
        #endregion
    }
}
