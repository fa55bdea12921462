/*
 * Turns clicks, holds and releases on AdjustmentTool buttons into the events that GameEditorTools
 * subscribes to. Click-to-select tools are exclusive: selecting one deactivates the previous one
 * before raising an event by tool type. Press-and-hold tools activate while held, and XRay raises
 * events on press and on release. Switching the editor to BlockColor or Asset mode clears the
 * selection.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
	public class UIGameEditorTools : MonoBehaviour, IAdjustmentToolsController
    {
        [Space(1)]
        [Header("Primary Tools")]
        [SerializeField] private AdjustmentTool[] _tools; public AdjustmentTool[] tools { get { return _tools; } }
        /// <summary>
        /// The selected click-to-select tool, or null when none is selected.
        /// </summary>
        [HideInInspector] public AdjustmentTool currentTool = null;

        // Event Delegates
        public delegate void Handle8BitPressed();
        public delegate void Handle8BitReleased();
        public delegate void HandleSingleUseAction(AdjustmentTool tool);
        public delegate void HandleEraserPressed();
        public delegate void HandleMovePressed();
        public delegate void HandleConfigPressed();

        // Event Handlers
        public event HandleEraserPressed OnEraserPressed;
        public event Handle8BitPressed OnXRayPressed;
        public event Handle8BitReleased On8BitRelease;
        public event HandleMovePressed OnMovePressed;
        public event HandleConfigPressed OnConfigPressed;
        public event HandleSingleUseAction OnSingleUseAction;

        #region Init and Cleanup
        private void OnEnable()
        {
            EditorState.Instance.OnToolModeChanged += HandleToolMode;

            // Every enable hands each tool this controller, so interaction callbacks come back
            // here.
            foreach (AdjustmentTool tool in _tools)
            {
                tool.Initialize(this);
            }
        }

        private void OnDisable()
        {
            EditorState.Instance.OnToolModeChanged -= HandleToolMode;
        }
        #endregion

        #region Interaction Handlers
        /// <summary>
        /// Returns early when the tool is already selected or active; otherwise it deactivates the
        /// previous tool and activates the new one. Only Eraser, MoveTool and ConfigTool raise
        /// events; other types just change the selection.
        /// </summary>
        public void OnInteractionClickToSelect(AdjustmentTool tool)
        {
            if (currentTool != null)
            {
                if (currentTool == tool || tool.IsActive)
                {
                    return;
                }

                currentTool.DeActivate();
            }

            currentTool = tool;
            currentTool.Activate();

            switch (currentTool.type)
            {
                case AdjustmentTool.Type.Eraser:
                    OnEraserPressed?.Invoke();
                    break;
                case AdjustmentTool.Type.MoveTool:
                    OnMovePressed?.Invoke();
                    break;
                case AdjustmentTool.Type.ConfigTool:
                    OnConfigPressed?.Invoke();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// One-shot tools are passed through unchanged; GameEditorTools decides what each type
        /// does.
        /// </summary>
        public void OnInteractionClickSingleUse(AdjustmentTool tool)
        {
            OnSingleUseAction?.Invoke(tool);
        }

        /// <summary>
        /// The IsActive guard keeps a repeated press without a release from raising the XRay event
        /// twice.
        /// </summary>
        public void OnInteractionPressAndHold(AdjustmentTool tool)
        {
            if (tool.IsActive)
            {
                return;
            }

            if (tool.type == AdjustmentTool.Type.XRay)
            {
                OnXRayPressed?.Invoke();
            }

            tool.Activate();
        }

        /// <summary>
        /// Only an active tool reacts, so each XRay press raises at most one release event.
        /// </summary>
        public void OnInteractionRelease(AdjustmentTool tool)
        {
            if (!tool.IsActive)
            {
                return;
            }

            if (tool.type == AdjustmentTool.Type.XRay)
            {
                On8BitRelease?.Invoke();
            }

            tool.DeActivate();
        }

        /// <summary>
        /// Choosing a colour or an asset clears tool selection so no tool button stays highlighted.
        /// </summary>
        private void HandleToolMode(EditorState.ToolMode mode)
        {
            if (mode == EditorState.ToolMode.BlockColor || mode == EditorState.ToolMode.Asset)
            {
                DeSelectAll();
            }
        }

        public void DeSelectAll()
        {
            currentTool = null;
            foreach (var tool in _tools)
            {
                tool.DeActivate();
            }
        }
        #endregion
    }
}
