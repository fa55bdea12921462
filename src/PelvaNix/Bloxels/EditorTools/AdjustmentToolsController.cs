/*
 * Owns the editor tool buttons, keeps at most one ClickToSelect tool selected, and passes
 * single-use actions on through OnAction. Awake builds a lookup by tool type. OnEnable subscribes
 * to colour-register picks and tool-mode changes and hands itself to each tool. Picking the eraser
 * sets tool colour 0 and eraser mode. Any other mode change, or a colour register pick, clears the
 * selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class AdjustmentToolsController : MonoBehaviour, IAdjustmentToolsController
    {
        public AdjustmentTool[] tools => _tools;
        public delegate void HandleAction(AdjustmentTool tool);
        public event HandleAction OnAction;

        /// <summary>
        /// When two tools share a Type, the later one in _tools replaces the earlier.
        /// </summary>
        private readonly Dictionary<AdjustmentTool.Type, AdjustmentTool> toolLookup =
            new Dictionary<AdjustmentTool.Type, AdjustmentTool>(16);

        [SerializeField] private AdjustmentTool[] _tools;
        [SerializeField] private ColorToolsController _colorTools;

        [HideInInspector]
        public AdjustmentTool currentTool;

        private EditorState _editorState;

        private void Awake()
        {
            // Cached in Awake so it is ready when OnEnable subscribes to it.
            _editorState = EditorState.Instance;

            for (int i = 0; i < _tools.Length; i++)
            {
                this.toolLookup[_tools[i].type] = _tools[i];
            }
        }

        private void OnEnable()
        {
            _colorTools.register.OnRegisterSelected += HandleColorRegister;
            _editorState.OnToolModeChanged += HandleToolMode;

            for (int i = 0; i < _tools.Length; i++)
            {
                // Tools are given this controller again on every enable.
                _tools[i].Initialize(this);
            }
        }

        private void OnDisable()
        {
            _colorTools.register.OnRegisterSelected -= HandleColorRegister;
            _editorState.OnToolModeChanged -= HandleToolMode;
        }

        private void HandleToolMode(EditorState.ToolMode mode)
        {
            // Every mode other than Eraser clears the selection. Because the eraser case is
            // skipped, the eraser stays selected when its own mode change is reported.
            if (mode != EditorState.ToolMode.Eraser)
            {
                DeSelectAll();
            }
        }

        public void SetToolByType(AdjustmentTool.Type type)
        {
            if (toolLookup.TryGetValue(type, out AdjustmentTool tool))
            {
                if (tool.InteractionMode != AdjustmentTool.InteractionType.ClickToSelect)
                {
                    // Types that are not selectable throw. Types that are not in the lookup are
                    // ignored.
                    throw new ArgumentException($"Tool of type {type} is not selectable.");
                }

                OnInteractionClickToSelect(tool);
            }
        }

        public void OnInteractionClickToSelect(AdjustmentTool tool)
        {
            // The previous tool is dimmed first, so only one tool stays highlighted.
            currentTool?.DeActivate();

            currentTool = tool;
            currentTool.Activate();

            if (currentTool.type == AdjustmentTool.Type.Eraser)
            {
                // The colour is set to 0 before the mode is switched to Eraser.
                _editorState.SetToolColor(0);
                _editorState.SetToolMode(EditorState.ToolMode.Eraser);
            }
        }

        public void OnInteractionClickSingleUse(AdjustmentTool tool)
        {
            OnAction?.Invoke(tool);
        }

        public void OnInteractionPressAndHold(AdjustmentTool tool)
        {
            tool.Activate();
        }

        /// <summary>
        /// Releasing only dims the tool. No action is raised.
        /// </summary>
        public void OnInteractionRelease(AdjustmentTool tool)
        {
            tool.DeActivate();
        }

        private void DeSelectAll()
        {
            for (int i = 0; i < _tools.Length; i++)
            {
                _tools[i].DeActivate();
            }

            // After this no tool is current, so the next selection has nothing to deactivate.
            currentTool = null;
        }

        private void HandleColorRegister(ColorRegisterBay bay)
        {
            DeSelectAll();
        }
    }
}
