/*
 * Drawer button for one trigger type. Initialize stores the listener and options, sets the drawer
 * icon sprites and names the object after the type. Each click passes the tool itself to the
 * listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PelvaNix.Utilities;
using PelvaNix.UI;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class EditorTriggerTool : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private UISimpleSpriteAnimator _animator;
        public TriggerData.TriggerType TriggerType { get { return _editorTriggerOptions.type; } }
        public TriggerData DefaultData {
            get {
                TriggerData data;
                // TryGetValue leaves data null for a type with no lookup entry; entries are single
                // instances, so every read returns the same object.
                _lookup.TryGetValue(_editorTriggerOptions.type, out data);
                return data;
            }
        }
        private ITriggerToolsListener _controller;
        private EditorTriggerOptions _editorTriggerOptions;
        /// <summary>
        /// Default data per trigger type, read through DefaultData.
        /// </summary>
        private Dictionary<TriggerData.TriggerType, TriggerData> _lookup = new Dictionary<TriggerData.TriggerType, TriggerData>() {
            { TriggerData.TriggerType.ChangeMusic, new ChangeMusicTriggerData(0, false) },
            { TriggerData.TriggerType.WeatherFx, new WeatherFxTriggerData(0) },
            { TriggerData.TriggerType.KeyedDoor, new KeyedDoorTriggerData(string.Empty, false, 0) },
        };

        private void OnEnable()
        {
            // The listener is added on enable and removed on disable, so a disabled tool ignores
            // clicks and is never subscribed twice.
            _button.onClick.AddListener(HandleToolClick);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(HandleToolClick);
        }

        public void Initialize(ITriggerToolsListener controller, EditorTriggerOptions configData, int defaultIndex = 0)
        {
            _controller = controller;
            _editorTriggerOptions = configData;
            _animator.SetSprites(_editorTriggerOptions.drawerIcons);
            gameObject.name = $"Editor Tool - {configData.type}";
        }

        private void HandleToolClick()
        {
            _controller.NotifyTriggerToolSelected(this);
        }
    }
}
