/*
 * Builds a hot bar of trigger tool buttons, one from the prefab per entry in the options'
 * AvailableTriggers, and moves a selection indicator onto whichever tool is chosen. Initialize
 * must run first, since it creates Triggers and hands each tool the listener.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
    public sealed class HotBarTriggerTools : MonoBehaviour
    {
        ITriggerToolsListener _controller;
        [SerializeField] RectTransform _selectionIndicator = default;
        [SerializeField] Transform _toolContainer = default;
        [SerializeField] GameObject _toolPrefab = default;
        [SerializeField] TriggerOptions _options = default;
        
        // Properties
        public List<EditorTriggerTool> Triggers { get; private set; }
        
        /// <summary>
        /// First tool in options order, or null when no triggers are configured.
        /// </summary>
        public EditorTriggerTool DefaultTriggerTool => Triggers.Count > 0 ? Triggers[0] : null;
        
        // State
        bool _toolsInitialized = false;
        
        // Public methods

        public void Initialize (ITriggerToolsListener controller)
        {
            _controller = controller;
            
            InitializeTools ();
        }

        void InitializeTools ()
        {
            // Repeat calls return here without duplicating tools; a second Initialize still
            // replaces _controller, but existing tools keep the listener they first received.
            if (_toolsInitialized)
                return;
            
            _toolsInitialized = true;
            
            Triggers = new List <EditorTriggerTool> ();
            
            foreach (EditorTriggerOptions option in _options.AvailableTriggers)
            {
                EditorTriggerTool trigger = Instantiate (_toolPrefab, _toolContainer).GetComponent <EditorTriggerTool> ();
                
                trigger.Initialize (_controller, option, 0);
                
                if (!Triggers.Contains (trigger))
                {
                    Triggers.Add (trigger);
                }
            }
        }
        
        public void HandleSelection (EditorTriggerTool tool)
        {
            // The tool's transform must be a RectTransform, because the as-cast yields null
            // otherwise.
            _selectionIndicator.anchoredPosition = (tool.transform as RectTransform).anchoredPosition;
            
            // Activated here so the indicator appears once any tool is selected.
            _selectionIndicator.gameObject.SetActive (true);
        }

        public void Show ()
        {
            gameObject.SetActive (true);
        }
        
        public void Hide ()
        {
            gameObject.SetActive (false);
        }
    }
}
