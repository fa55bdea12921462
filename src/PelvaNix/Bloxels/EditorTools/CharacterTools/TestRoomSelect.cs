/*
 * Builds one option entry per test game listed in DefaultAssets and keeps the callback that those
 * entries call when one is picked.
 */
using System;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools.CharacterTools 
{
    public class TestRoomSelect : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _contentContainer;
        [SerializeField]
        private UITestRoomOption _prefab;
        public Action<GameMetaData> OnSelect;

        public void Initialize(Action<GameMetaData> onSelect)
        {
            OnSelect = onSelect;
            foreach(var gameInfo in DefaultAssets.Instance.TestGameInfos)
            {
                // Each new option gets a reference back to this panel so it can call OnSelect;
                // calling Initialize again adds a second set of entries.
                GameObject.Instantiate(_prefab, _contentContainer).Init(gameInfo, this);
            }
        }
    }
}
