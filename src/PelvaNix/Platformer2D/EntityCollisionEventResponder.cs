/*
 * Subscribes a subclass's physics-event handlers to the EntityCollisionEventDispatcher on the same
 * object, and keeps each event's PhysicsEventDispatcher component in step with whether that event
 * has subscribers. Six inspector flags choose which events to hook. A subclass supplies a handler
 * by overriding one of the six handler properties, which otherwise return null. Awake caches the
 * dispatcher, OnEnable subscribes, Start adds or destroys dispatcher components, and OnDisable
 * unsubscribes using the same flags. Unity runs OnEnable before Start, so the check in Start
 * already sees the subscriptions made on enable.
 */
using UnityEngine;

namespace PelvaNix.Platformer2D
{
    [RequireComponent(typeof(EntityCollisionEventDispatcher))]
    public abstract class EntityCollisionEventResponder : MonoBehaviour
    {
        /// <summary>
        /// Backs AttachedEntity and is never assigned in this class, so it holds whatever the
        /// inspector or a subclass sets.
        /// </summary>
        public Entity attachedEntity;
        #region Members
            #region Serialized Fields
            [Header("Event Response Configuration")]
            [SerializeField] private bool _triggerEnter;
            [SerializeField] private bool _triggerStay;
            [SerializeField] private bool _triggerExit;

            [SerializeField] private bool _collisionEnter;
            [SerializeField] private bool _collisionStay;
            [SerializeField] private bool _collisionExit;
            #endregion
        #endregion

        public EntityCollisionEventDispatcher EntityCollisionController { get; protected set; }
        public Entity AttachedEntity { get { return attachedEntity; } protected set { attachedEntity = value; } }

        #region Delegates
            /// <summary>
            /// Adding a null delegate leaves an event unchanged, so a flag set without a matching
            /// override subscribes nothing. A method-group override builds a new delegate on every
            /// read, but it compares equal to the earlier one, so the later -= still removes it.
            /// </summary>
            protected virtual EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => null;
            protected virtual EntityCollisionEventDispatcher.HandleTrigger2D TriggerExitHandler => null;
            protected virtual EntityCollisionEventDispatcher.HandleTrigger2D TriggerStayHandler => null;
            protected virtual EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler => null;
            protected virtual EntityCollisionEventDispatcher.HandleCollision2D CollisionExitHandler => null;
            protected virtual EntityCollisionEventDispatcher.HandleCollision2D CollisionStayHandler => null;
        #endregion

        #region MonoBehaviour
            protected virtual void Awake()
            {
                // RequireComponent guarantees this component exists. It must be cached here
                // because OnEnable, which runs next, subscribes through it.
                EntityCollisionController = GetComponent<EntityCollisionEventDispatcher>();
            }

            protected virtual void Start()
            {
                // Runs after OnEnable has subscribed, so any event a flag and an override made
                // non-null gets its dispatcher component here.
                ValidateAllDispatchers();
            }

            protected virtual void OnEnable()
            {
                RegisterEventHandlers(_triggerEnter, _triggerStay, _triggerExit, _collisionEnter, _collisionStay, _collisionExit);
            }

            protected virtual void OnDisable()
            {
                UnregisterEventHandlers(_triggerEnter, _triggerStay, _triggerExit, _collisionEnter, _collisionStay, _collisionExit);
            }
        #endregion

        private void ValidateAllDispatchers()
        {
            // Pairs each dispatcher component type with the event whose subscribers it depends on.
            ValidateDispatcher<TriggerEnterDispatcher>(EntityCollisionController.onTriggerEnter2D);
            ValidateDispatcher<TriggerStayDispatcher>(EntityCollisionController.onTriggerStay2D);
            ValidateDispatcher<TriggerExitDispatcher>(EntityCollisionController.onTriggerExit2D);
            ValidateDispatcher<CollisionEnterDispatcher>(EntityCollisionController.onCollisionEnter2D);
            ValidateDispatcher<CollisionStayDispatcher>(EntityCollisionController.onCollisionStay2D);
            ValidateDispatcher<CollisionExitDispatcher>(EntityCollisionController.onCollisionExit2D);
        }

        /// <summary>
        /// The argument is the event's current delegate value. A subscribed event with no component
        /// of type T gets one added, and an empty event with a component of type T has it
        /// destroyed.
        /// </summary>
        private void ValidateDispatcher<T>(object physicsEventhandler) where T: PhysicsEventDispatcher
        {
            var dispatcher = GetComponent<T>();

            // A subscribed event with a component, or an empty event without one, is already
            // consistent.
            if ((physicsEventhandler == null && dispatcher == null) || (physicsEventhandler != null && dispatcher != null))
            {
                // do nothing - state is valid
                return;
            }

            if (physicsEventhandler == null && dispatcher != null)
            {
                // remove dispatcher
                Destroy(dispatcher);
            }

            if (physicsEventhandler != null && dispatcher == null)
            {
                // add dispatcher
                gameObject.AddComponent<T>();
            }
        }

        /// <summary>
        /// Subscribes only the events whose flag is true, each to the handler property read at this
        /// moment.
        /// </summary>
        private void RegisterEventHandlers(bool triggerEnter, bool triggerStay, bool triggerExit, bool collisionEnter, bool collisionStay, bool collisionExit)
        {
            // Register Events
            if(triggerEnter)
            {
                EntityCollisionController.onTriggerEnter2D += TriggerEnterHandler;
            }

            if(triggerStay)
            {
                EntityCollisionController.onTriggerStay2D += TriggerStayHandler;
            }

            if(triggerExit)
            {
                EntityCollisionController.onTriggerExit2D += TriggerExitHandler;
            }

            if(collisionEnter)
            {
                EntityCollisionController.onCollisionEnter2D += CollisionEnterHandler;
            }

            if(collisionStay)
            {
                EntityCollisionController.onCollisionStay2D += CollisionStayHandler;
            }

            if(collisionExit)
            {
                EntityCollisionController.onCollisionExit2D += CollisionExitHandler;
            }
        }

        /// <summary>
        /// Mirrors RegisterEventHandlers. Removing a handler that was never added leaves the event
        /// unchanged.
        /// </summary>
        private void UnregisterEventHandlers(bool triggerEnter, bool triggerStay, bool triggerExit, bool collisionEnter, bool collisionStay, bool collisionExit)
        {
            if(triggerEnter)
            {
                EntityCollisionController.onTriggerEnter2D -= TriggerEnterHandler;
            }

            if(triggerStay)
            {
                EntityCollisionController.onTriggerStay2D -= TriggerStayHandler;
            }

            if(triggerExit)
            {
                EntityCollisionController.onTriggerExit2D -= TriggerExitHandler;
            }

            if(collisionEnter)
            {
                EntityCollisionController.onCollisionEnter2D -= CollisionEnterHandler;
            }

            if(collisionStay)
            {
                EntityCollisionController.onCollisionStay2D -= CollisionStayHandler;
            }

            if(collisionExit)
            {
                EntityCollisionController.onCollisionExit2D -= CollisionExitHandler;
            }
        }
    }
}
