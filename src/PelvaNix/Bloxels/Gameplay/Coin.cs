/*
 * A collectible coin. When something enters its trigger and _collectible is set, it adds one
 * "Coin" to the inventory and records the entity's floored tile position in the game state. It
 * then spawns particles, destroyed after their duration, plays the coin sound and unloads the
 * entity. SetCollectible switches collection on or off.
 */
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [DisallowMultipleComponent]
    public sealed class Coin : Collectible
    {
        [SerializeField]
        private ParticleSystem _particles;
        [SerializeField]
        private ByteArray _frameByteBuffer;

        private bool _collectible = true;

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => Coin_HandleTriggerEnter;

        public void Coin_HandleTriggerEnter(Collider2D other)
        {
            if (!_collectible)
                return;
            // Only colliders on the Player layer that lack the Player tag are rejected; colliders
            // on any other layer pass through and collect the coin.
            if (other.gameObject.layer == LayerMask.NameToLayer("Player") && !other.gameObject.CompareTag("Player"))
                return;
            _inventory.AddItem("Coin", 1);
            Entity entity = EntityCollisionController.entity;
            Vector3 pos = entity.transform.localPosition;
            // Flooring maps the position to its tile: (3.7, -0.2) becomes (3, -1).
            var coinPosition = new IntPoint2D(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
            GameState.Instance.RegisterCollectedCoin(coinPosition);
            var particle = Instantiate(_particles, entity.transform.position, Quaternion.identity, entity.transform.parent);
            Destroy(particle.gameObject, particle.main.duration);
            SoundManager.Instance.PlaySound(SoundManager.Instance.coinSFX);
            entity.Unload(true);
        }

        public void SetCollectible(bool collectible)
        {
            _collectible = collectible;
        }
    }
}
