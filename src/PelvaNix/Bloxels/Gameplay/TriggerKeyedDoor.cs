/*
 * Lets the player open a door block by touching it while holding the key item its trigger data
 * names, and switches the blocks linked to the door between a locked state and a live state. Start
 * restores the door from GameState's record of unlocked doors. Each player contact records itself
 * in a cache and runs TriggerEvent. TriggerEvent checks and may consume the key, then OpenDoor
 * records the unlock. When the door has a decoration overlay, Update blinks that overlay for one
 * second before SetDoorOpen applies the open state. The cached contact lets a player already
 * touching the door interact with the newly enabled blocks at once.
 */
using UnityEngine;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Bloxels;

namespace PelvaNix.Bloxels.Gameplay
{
    [DisallowMultipleComponent]
    public sealed class TriggerKeyedDoor : Trigger
    {
        /// <summary>
        /// Inventory checked for the key item and charged when the trigger data has the door
        /// consume it.
        /// </summary>
        [SerializeField]
        private Inventory _playerInventory = null;

        [SerializeField]
        private EnemyEntity _attachedEnemy = null;

        [SerializeField]
        private TerrainEntity _attachedTerrain = null;

        [SerializeField]
        private StoryEntity _attachedStoryBlock = null;

        [SerializeField]
        private WaterEntity _attachedWater = null;

        [SerializeField]
        private Coin _attachedCoin = null;

        [SerializeField]
        private SpecialCollectible _attachedSpecialCollectible = null;

        [SerializeField]
        private HazardEntity _attachedHazard = null;

        [SerializeField]
        private PowerupEntity _attachedPowerup = null;

        [SerializeField]
        private ActionEntity _attachedStaticActionBlock = null;

        /// <summary>
        /// Tracks whether SetDoorOpen last applied the open state; TriggerEvent ignores contacts
        /// once it is true.
        /// </summary>
        private bool _open = false;

        /// <summary>
        /// Seconds of blinking left; Update does nothing while this is zero or below, and opens the
        /// door when it drops to zero.
        /// </summary>
        private float _flickerTotalTime = 0f;

        /// <summary>
        /// Countdown to the next overlay toggle, reloaded with 0.05 seconds after each toggle.
        /// </summary>
        private float _flickerTime = 0f;

        private bool _flickerOverlayVisible = true;

        /// <summary>
        /// Set while the player is in contact, so SetDoorOpen knows it should push an interaction
        /// on the linked blocks.
        /// </summary>
        private bool _activateBaseIteractionsOnOpen = false;

        /// <summary>
        /// Last trigger collider that entered, or null after it exits; passed to the linked blocks
        /// when the door opens.
        /// </summary>
        private Collider2D _cachedCollider2d = null;

        /// <summary>
        /// Last collision that started, or null after it ends; used by the hazard and the action
        /// block when the door opens.
        /// </summary>
        private Collision2D _cachedCollision2d = null;

        /// <summary>
        /// The base class takes these four delegates as the door's contact handlers; exit handlers
        /// clear what the enter handlers cached.
        /// </summary>
        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler
        {
            get { return TriggerKeyedDoor_HandleTriggerEnter; }
        }

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerExitHandler
        {
            get { return TriggerKeyedDoor_HandleTriggerExit; }
        }

        protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler
        {
            get { return TriggerKeyedDoor_HandleCollisionEnter; }
        }

        protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionExitHandler
        {
            get { return TriggerKeyedDoor_HandleCollisionExit; }
        }

        protected override void Start()
        {
            // Base setup runs first because TryGetTriggerData reads attachedEntity.
            base.Start();

            // Clears all contact state so the door never fires a forced interaction on its first
            // SetDoorOpen.
            _open = _activateBaseIteractionsOnOpen = false;
            _cachedCollider2d = null;
            _cachedCollision2d = null;

            KeyedDoorTriggerData trigger;
            if (TryGetTriggerData(out trigger))
            {
                // A door already unlocked opens here with no key check and no blinking. Otherwise
                // SetDoorOpen(false) sets the locked overlay and disables every linked block.
                SetDoorOpen(trigger, GameState.Instance.IsDoorUnlocked(trigger.Params.stateIndex));
            }
        }

        private bool TryGetTriggerData(out KeyedDoorTriggerData trigger)
        {
            // Returns false when the attached entity is not a block or its block carries some
            // other kind of trigger data. Every caller uses this as its guard.
            IBlockEntity blockEntity = attachedEntity as IBlockEntity;
            if (blockEntity == null)
            {
                trigger = null;
                return false;
            }

            Block block = blockEntity.Data.block;
            trigger = block.triggerData as KeyedDoorTriggerData;
            return trigger != null;
        }

        private void TriggerKeyedDoor_HandleTriggerEnter(Collider2D col2d)
        {
            // The cache and flag are set for any collider that passes the base check, but only a
            // collider under a PlayerEntity can start the unlock.
            if (!IsTouchingCorrectCollider()) return;

            _activateBaseIteractionsOnOpen = true;
            _cachedCollider2d = col2d;

            if (col2d.GetComponentInParent<PlayerEntity>()) TriggerEvent();
        }

        private void TriggerKeyedDoor_HandleCollisionEnter(Collision2D collision)
        {
            // Caches the collision before the tag test, so a collision from any collider sets the
            // flag.
            _activateBaseIteractionsOnOpen = true;
            _cachedCollision2d = collision;

            TriggerEvent(collision.collider.tag);
        }

        private void TriggerKeyedDoor_HandleTriggerExit(Collider2D col2d)
        {
            _activateBaseIteractionsOnOpen = false;
            _cachedCollider2d = null;
        }

        private void TriggerKeyedDoor_HandleCollisionExit(Collision2D collision)
        {
            _activateBaseIteractionsOnOpen = false;
            _cachedCollision2d = null;
        }

        private void TriggerEvent(string colliderTag)
        {
            // Only the "Player" tag counts; any other collider leaves the door alone.
            if (colliderTag == "Player") TriggerEvent();
        }

        private void TriggerEvent()
        {
            KeyedDoorTriggerData trigger;

            // The door opens only if it is still closed, it has keyed-door data, and the inventory
            // holds at least one key item with the required id.
            if (!_open &&
                TryGetTriggerData(out trigger) &&
                _playerInventory.CheckInventory(trigger.Params.keyItemID) > 0)
            {
                // The unlock sound plays only when a key is spent. GameState also records the
                // spent key.
                if (trigger.Params.consumesKey)
                {
                    SoundManager.Instance.PlaySound(SoundManager.Instance.doorUnlockSFX);
                    _playerInventory.RemoveItem(trigger.Params.keyItemID, 1);
                    GameState.Instance.RegisterConsumedItem(trigger.Params.keyItemID);
                }

                OpenDoor(trigger);
            }
        }

        public void Update()
        {
            if (_flickerTotalTime > 0f)
            {
                _flickerTotalTime -= Time.deltaTime;

                if (_flickerTotalTime <= 0f)
                {
                    KeyedDoorTriggerData trigger;
                    if (TryGetTriggerData(out trigger))
                        SetDoorOpen(trigger, true);
                }
                else
                {
                    _flickerTime -= Time.deltaTime;

                    if (_flickerTime <= 0f)
                    {
                        _flickerOverlayVisible = !_flickerOverlayVisible;

                        if (_flickerOverlayVisible)
                        {
                            ((IBlockEntity)attachedEntity).Data.ShowOverlay();
                        }
                        else
                        {
                            ((IBlockEntity)attachedEntity).Data.HideOverlay();
                        }

                        _flickerTime = 0.05f;
                    }
                }
            }
        }

        /// <summary>
        /// _open is set before the GameState call, so a refused registration still blocks further
        /// attempts for this door's lifetime without changing any linked block.
        /// </summary>
        private void OpenDoor(KeyedDoorTriggerData trigger)
        {
            _open = true;

            if (GameState.Instance.RegisterUnlockedDoor(trigger.Params.stateIndex))
            {
                bool needsToFlickerOverlay = false;

                // A decoration id of 0 or below, an id missing from the lookup, or a null entry
                // all open the door at once. Only a present, non-null decoration starts the blink.
                if (trigger.Params.internalId > 0)
                {
                    if (GameState.Instance.CurrentMetaData.asset.AssetData.DecorationLookup.Assets.ContainsKey(trigger.Params.internalId))
                    {
                        needsToFlickerOverlay =
                            GameState.Instance.CurrentMetaData.asset.AssetData.DecorationLookup[trigger.Params.internalId] != null;

                        if (!needsToFlickerOverlay) SetDoorOpen(trigger, true);
                    }
                    else
                    {
                        SetDoorOpen(trigger, true);
                    }
                }
                else SetDoorOpen(trigger, true);

                if(needsToFlickerOverlay)
                {
                    // Starting with _flickerTime at 0 makes the first Update toggle right away.
                    // The overlay starts visible, so that first toggle hides it, and the overlay
                    // blinks every 0.05 s for 1 s.
                    _flickerTotalTime = 1f;
                    _flickerTime = 0f;
                }
            }
        }

        /// <summary>
        /// Applies one state to every linked block that is assigned; unassigned fields are skipped.
        /// Open clears the overlay, hides the terrain and makes the hazard, enemy, story, water,
        /// coin, collectible, powerup and action blocks live. Closed reverses each change and shows
        /// the decoration overlay.
        /// </summary>
        private void SetDoorOpen(KeyedDoorTriggerData trigger, bool open)
        {
            _open = open;

            if (open)
            {
                ((IBlockEntity)attachedEntity).Data.SetOverlay(null);

                // Terrain is the one linked block that is hidden by deactivating its GameObject
                // rather than by a flag.
                if (_attachedTerrain) _attachedTerrain.gameObject.SetActive(false);
                if (_attachedHazard) 
                {
                    _attachedHazard.SetCanDamage(true);
                    // The hazard regains damage and its collision layer only when the door opens.
                    // While the door is locked it sits on the Terrain layer and acts as solid
                    // ground.
                    _attachedHazard.SetCollisionLayer(LayerMask.NameToLayer("Hazard"));

                    // Hazard and action block take the cached collision (the hazard falls back to the
                    // cached trigger collider), the others the cached trigger collider; each cache is
                    // only filled by its own kind of contact.
                    if (_activateBaseIteractionsOnOpen) _attachedHazard.ForceInteraction(_cachedCollision2d != null ? _cachedCollision2d.collider : _cachedCollider2d);
                }
                if (_attachedEnemy) _attachedEnemy.SetAwake(true);

                if (_attachedStoryBlock) 
                {
                    _attachedStoryBlock.SetInteractable(true);

                    if (_activateBaseIteractionsOnOpen) _attachedStoryBlock.ForceInteraction(_cachedCollider2d);
                }
                if (_attachedWater) _attachedWater.SetCollisionLayer(LayerMask.NameToLayer("Water"));

                if (_attachedCoin) 
                {
                    _attachedCoin.SetCollectible(true);

                    if (_activateBaseIteractionsOnOpen) _attachedCoin.Coin_HandleTriggerEnter(_cachedCollider2d);
                }
                if (_attachedSpecialCollectible) 
                {
                    _attachedSpecialCollectible.SetCollectible(true);


                    if (_activateBaseIteractionsOnOpen) _attachedSpecialCollectible.Item_HandleTriggerEnter(_cachedCollider2d);
                }

                if (_attachedPowerup) 
                {
                    _attachedPowerup.SetCollectible(true);

                    if (_activateBaseIteractionsOnOpen) _attachedPowerup.ForceInteraction(_cachedCollider2d);
                }
                if (_attachedStaticActionBlock)
                {
                    _attachedStaticActionBlock.SetInteractable(true);

                    // The action block takes only a Collision2D, so a player who reached the door
                    // through a trigger contact gets no forced action interaction.
                    if (_activateBaseIteractionsOnOpen && _cachedCollision2d != null) _attachedStaticActionBlock.ForceInteraction(_cachedCollision2d);
                }
            }
            else
            {
                Asset asset;

                // The closed overlay is the decoration whose id is trigger.Params.internalId; with
                // no match, the overlay is left as it was.
                if (trigger.Params.internalId > 0 &&
                    GameState.Instance.CurrentMetaData.asset.AssetData.DecorationLookup.Assets.TryGetValue(trigger.Params.internalId, out asset))
                {
                    ((IBlockEntity)attachedEntity).Data.SetOverlay(asset);
                }

                if (_attachedTerrain) _attachedTerrain.gameObject.SetActive(true);
                if (_attachedHazard) 
                {
                    _attachedHazard.SetCanDamage(false);
                    // Water also moves to the Terrain layer below, so locked hazard and water
                    // blocks both behave as plain ground.
                    _attachedHazard.SetCollisionLayer(LayerMask.NameToLayer("Terrain"));
                }
                if (_attachedEnemy) _attachedEnemy.SetAwake(false);

                if (_attachedStoryBlock) _attachedStoryBlock.SetInteractable(false);
                if (_attachedWater) _attachedWater.SetCollisionLayer(LayerMask.NameToLayer("Terrain"));

                if (_attachedCoin) _attachedCoin.SetCollectible(false);
                if (_attachedSpecialCollectible) _attachedSpecialCollectible.SetCollectible(false);

                if (_attachedPowerup) _attachedPowerup.SetCollectible(false);

                if (_attachedStaticActionBlock) _attachedStaticActionBlock.SetInteractable(false);
            }
        }
    }
}
