/*
 * Keeps per-item counts, an optional Asset per item, and at most one change listener per item
 * inside a ScriptableObject, so everything that references the same asset shares one inventory.
 * Every operation has a string overload that parses the ID first; unknown names fall back to Coin.
 * AddItem, RemoveItem and ClearItem report the new count to the item's listener, while
 * SetItemCount and ClearAllItems change state without notifying. All state exists only at runtime
 * and is wiped whenever the object is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Platformer2D
{
    [CreateAssetMenu(menuName = "PelvaNix/Platformer2D/Inventory")]
    public class Inventory : ScriptableObject
    {
        /// <summary>
        /// Receives the item's count after the change and the asset passed to that change, which
        /// may be null.
        /// </summary>
        public delegate void HandleValueChanged(int newCount, Asset asset);
        public enum ItemID
        {
            Coin = 0,
            KeyA,
            KeyB,
            KeyC,
            KeyD,

            /// <summary>
            /// An alias for Coin's value 0, not a separate item.
            /// </summary>
            Default = Coin,
        }

        public static ItemID ItemIDFromString(string s)
        {
            ItemID id;
            // Enum.TryParse is case-sensitive and also accepts numeric strings, so "2" parses to
            // KeyB. Null or unknown text returns Coin, so a misspelled ID acts on coins.
            if (Enum.TryParse(s, out id))
            {
                return id;
            }
            return ItemID.Coin;
        }

        #region Members
            #region Internal Fields
                /// <summary>
                /// Unity does not serialize these private dictionaries, so their contents last only
                /// for the session.
                /// </summary>
                private Dictionary<ItemID, HandleValueChanged> _listeners = new Dictionary<ItemID, HandleValueChanged>(8);
                private Dictionary<ItemID, Asset> _itemAssets = new Dictionary<ItemID, Asset>(8);
                private Dictionary<ItemID, int> _inventory = new Dictionary<ItemID, int>();
            #endregion
        #endregion
        private void OnEnable()
        {
            // Reset on enable means the asset starts empty each time it is loaded.
            Reset();
        }
        private void OnDiable()
        {
            Reset();
        }

        public void Reset()
        {
            ClearAllItems();
            // Unlike ClearAllItems, Reset also drops every listener.
            _listeners.Clear();
        }

        public void RegisterListener(string itemID, HandleValueChanged listener)
        {
            RegisterListener(ItemIDFromString(itemID), listener);
        }

        public void RegisterListener(ItemID itemID, HandleValueChanged listener)
        {
            HandleValueChanged existingListener;
            // The first listener for an item wins. Later registrations are ignored until
            // UnregisterListener removes the first one.
            if (!_listeners.TryGetValue(itemID, out existingListener))
            {
                _listeners[itemID] = listener;
            }
        }

        public void UnregisterListener(string itemID)
        {
            UnregisterListener(ItemIDFromString(itemID));
        }

        public void UnregisterListener(ItemID itemID)
        {
            _listeners.Remove(itemID);
        }

        public int AddItem(string itemID, int numToAdd = 1)
        {
            return AddItem(ItemIDFromString(itemID), numToAdd, null);
        }

        public int AddItem(string itemID, int numToAdd, Asset asset)
        {
            return AddItem(ItemIDFromString(itemID), numToAdd, asset);
        }

        /// <summary>
        /// An absent item starts at numToAdd; a present one adds to its count. For example, 2 plus
        /// 3 gives 5. numToAdd is not checked, so a negative value lowers the count and can take it
        /// below zero.
        /// </summary>
        public int AddItem(ItemID itemID, int numToAdd, Asset asset)
        {
            var count = 0;
            if (!_inventory.TryGetValue(itemID, out count))
            {
                count = numToAdd;
                _inventory.Add(itemID, count);
            }
            else
            {
                count += numToAdd;
                _inventory[itemID] = count;
            }

            // A null asset keeps any asset stored earlier for the item.
            if (asset != null)
            {
                if (_itemAssets.ContainsKey(itemID))
                {
                    _itemAssets[itemID] = asset;
                }
                else
                {
                    _itemAssets.Add(itemID, asset);
                }
            }

            HandleValueChanged listener;
            if (_listeners.TryGetValue(itemID, out listener) && listener != null)
            {
                // The listener gets the asset passed to this call, which is null for the first
                // string overload even when an asset is stored.
                listener(count, asset);
            }
            return count;
        }

        public int RemoveItem(string itemID, int numToRemove = 1)
        {
            return RemoveItem(ItemIDFromString(itemID), numToRemove);
        }

        public int RemoveItem(ItemID itemID, int numToRemove = 1)
        {
            var count = 0;
            if (_inventory.TryGetValue(itemID, out count))
            {
                // A count of 3 minus 5 gives -2, so the entry is removed and 0 is reported and
                // returned.
                count -= numToRemove;
                if (count <= 0)
                {
                    // remove the item from our inventory
                    _inventory.Remove(itemID);
                    count = 0;
                }
                else
                {
                    _inventory[itemID] = count;
                }
                HandleValueChanged listener;
                if (_listeners.TryGetValue(itemID, out listener) && listener != null)
                {
                    listener(count, null);
                }
            }
            // For an item not held, no listener is called and 0 is returned.
            return count;
        }

        public void SetItemCount(string itemID, int count)
        {
            SetItemCount(ItemIDFromString(itemID), count);
        }

        public void SetItemCount(ItemID itemID, int count)
        {
            // Negative counts clamp to 0. A zero entry is kept rather than removed, but
            // CheckInventory reports 0 either way. No listener is notified.
            count = Mathf.Max(0, count);

            if (_inventory.ContainsKey(itemID))
            {
                _inventory[itemID] = count;
            }
            else
            {
                _inventory.Add(itemID, count);
            }
        }

        public int ClearItem(string itemID)
        {
            return ClearItem(ItemIDFromString(itemID));
        }

        public int ClearItem(ItemID itemID)
        {
            var count = 0;
            // Returns the count from before clearing, or 0 if the item was absent. The listener
            // hears 0 in both cases.
            _inventory.TryGetValue(itemID, out count);
            _inventory.Remove(itemID);
            _itemAssets.Remove(itemID);

            HandleValueChanged listener;
            if (_listeners.TryGetValue(itemID, out listener) && listener != null)
            {
                listener(0, null);
            }
            return count;
        }

        /// <summary>
        /// Notifies no listener and keeps all registered listeners.
        /// </summary>
        public void ClearAllItems()
        {
            _inventory.Clear();
            _itemAssets.Clear();
        }

        public int CheckInventory(string itemID)
        {
            return CheckInventory(ItemIDFromString(itemID));
        }

        public int CheckInventory(ItemID itemID)
        {
            var numItems = 0;
            _inventory.TryGetValue(itemID, out numItems);

            return numItems;
        }

        public Asset GetItemAsset(string itemID)
        {
            return GetItemAsset(ItemIDFromString(itemID));
        }

        public Asset GetItemAsset(ItemID itemID)
        {
            // Returns null when no non-null asset was ever stored for the item or after ClearItem.
            if (_itemAssets.ContainsKey(itemID))
            {
                return _itemAssets[itemID];
            }
            return null;
        }
    }
}
