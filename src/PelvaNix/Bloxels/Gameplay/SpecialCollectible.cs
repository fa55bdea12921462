using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Collectible item (a key) whose item id comes from its block's SpecialCollectibleConfig; the
    /// block's art is kept with the item so the HUD can show it.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class SpecialCollectible : Collectible
    {
        private bool _collectible = true;

        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler => Item_HandleTriggerEnter;

        /// <summary>
        /// Like a coin: only the player collects it, once, and the tile unloads for good.
        /// </summary>
        public void Item_HandleTriggerEnter(Collider2D other)
        {
            if (!_collectible)
                return;
            if (other.gameObject.layer == LayerMask.NameToLayer("Player") && !other.gameObject.CompareTag("Player"))
                return;
            Entity entity = EntityCollisionController.entity;
            Block block = (entity as IBlockEntity)?.Data.block;
            string itemID = (block?.configData as SpecialCollectibleConfig)?.ItemID ?? Inventory.ItemID.Default.ToString();
            _inventory.AddItem(itemID, 1, block?.Asset);
            Vector3 pos = entity.transform.localPosition;
            GameState.Instance.RegisterCollectedItem(new IntPoint2D(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y)), itemID);
            SoundManager.Instance.PlaySound(SoundManager.Instance.specialItemKeySFX);
            entity.Unload(true);
        }

        public void SetCollectible(bool collectible)
        {
            _collectible = collectible;
        }
    }
}
