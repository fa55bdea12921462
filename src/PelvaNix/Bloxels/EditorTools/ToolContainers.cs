/*
 * Bundles the editor's UI container transforms that are assigned in the inspector and exposes them
 * as read-only properties. The Static group holds containers that stay as they are, and the
 * Clearable group holds those collected into Entries by BuildList. Entries is null until BuildList
 * runs, and each call replaces it with a new list. Because this is a struct, BuildList must be
 * called on the stored field itself: calling it on a copy, such as one returned by a property or a
 * local variable, sets Entries only on that copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    /// <summary>
    /// Serializable so Unity shows and saves it as a nested group of fields on whichever component
    /// holds it.
    /// </summary>
    [Serializable]
    public struct ToolContainers
    {
        /// <summary>
        /// Containers in this group are not added to Entries, so anything that walks Entries leaves
        /// them untouched.
        /// </summary>
        [Space]
        [Header("Static")]
        [SerializeField] private RectTransform _canvasRoot;
        [SerializeField] private RectTransform _headerContainer;
        [SerializeField] private RectTransform _modeContainer;
        [SerializeField] private RectTransform _navMenuButtonContainer;
        [SerializeField] private RectTransform _modeButtonsContainer;
        [SerializeField] private RectTransform _userMenuButtonContainer;
        [SerializeField] private RectTransform _editorToolsContainer;
        [SerializeField] private RectTransform _primaryBody;
        [SerializeField] private RectTransform _secondaryBody;
        [SerializeField] private RectTransform _primaryFooter;
        [SerializeField] private RectTransform _secondaryFooter;
        [SerializeField] private RectTransform _gameEditorMapContainer;


        /// <summary>
        /// Every container in this group is gathered into Entries by BuildList.
        /// </summary>
        [Header("Clearable")]
        [Space]
        [SerializeField] private RectTransform _backgroundContainer;
        [SerializeField] private RectTransform _previewContainer;
        [SerializeField] private RectTransform _timelineContainer;
        [SerializeField] private RectTransform _testButtonContainer;
        [SerializeField] private RectTransform _paintBoardContainer;
        [SerializeField] private RectTransform _leftSideContainer;
        [SerializeField] private RectTransform _rightSideContainer;
        [SerializeField] private RectTransform _titleContainer;
        [SerializeField] private RectTransform _labTitleContainer;
        [SerializeField] private RectTransform _labOptionsPanelContainer;
        [SerializeField] private RectTransform _labStageContainer;
        [SerializeField] private RectTransform _labBackButtonContainer;
        [SerializeField] private RectTransform _labTestButtonContainer;
        /// <summary>
        /// Typed as Transform rather than RectTransform, which is why Entries is a list of
        /// Transform: it has to hold this one alongside the RectTransforms.
        /// </summary>
        [SerializeField] private Transform _gameBuilderContainer;



        #region ACCESSORS

        public RectTransform CanvasRoot { get { return _canvasRoot; } }
        public RectTransform HeaderContainer { get { return _headerContainer; } }
        public RectTransform ModeContainer { get { return _modeContainer; } }
        public RectTransform NavMenuButtonContainer { get { return _navMenuButtonContainer; } }
        public RectTransform ModeButtonsContainer { get { return _modeButtonsContainer; } }
        public RectTransform UserMenuButtonContainer { get { return _userMenuButtonContainer; } }
        public RectTransform EditorToolsContainer { get { return _editorToolsContainer; } }
        public RectTransform PrimaryBody { get { return _primaryBody; } }
        public RectTransform SecondaryBody { get { return _secondaryBody; } }
        public RectTransform PrimaryFooter { get { return _primaryFooter; } }
        public RectTransform SecondaryFooter { get { return _secondaryFooter; } }
        public RectTransform GameEditorMapContainer { get { return _gameEditorMapContainer; } }
        public RectTransform BackgroundContainer { get { return _backgroundContainer; } }
        public RectTransform PreviewContainer { get { return _previewContainer; } }
        public RectTransform TimelineContainer { get { return _timelineContainer; } }
        public RectTransform TestButtonContainer { get { return _testButtonContainer; } }
        public RectTransform PaintBoardContainer { get { return _paintBoardContainer; } }
        public RectTransform LeftSideContainer { get { return _leftSideContainer; } }
        public RectTransform RightSideContainer { get { return _rightSideContainer; } }
        public RectTransform TitleContainer { get { return _titleContainer; } }
        public RectTransform LabTitleContainer { get { return _labTitleContainer; } }
        public RectTransform LabOptionsPanelContainer { get { return _labOptionsPanelContainer; } }
        public RectTransform LabStageContainer { get { return _labStageContainer; } }
        public RectTransform LabBackButtonContainer { get { return _labBackButtonContainer; } }
        public RectTransform LabTestButtonContainer { get { return _labTestButtonContainer; } }
        public Transform GameBuilderContainer { get { return _gameBuilderContainer; } }
        /// <summary>
        /// Null until BuildList is first called; the private setter means only BuildList can
        /// replace it.
        /// </summary>
        public List<Transform> Entries { get; private set; }
        #endregion

        /// <summary>
        /// Builds a new list of all fourteen Clearable containers, replacing any earlier one. The
        /// order mostly follows the field order, but LabTitleContainer comes after
        /// LabStageContainer. A field left unassigned in the inspector still gets a slot, so the
        /// list always holds fourteen items.
        /// </summary>
        public void BuildList() => Entries = new List<Transform>
        {
            BackgroundContainer,
            PreviewContainer,
            TimelineContainer,
            TestButtonContainer,
            PaintBoardContainer,
            LeftSideContainer,
            RightSideContainer,
            TitleContainer,
            LabOptionsPanelContainer,
            LabStageContainer,
            LabTitleContainer,
            LabBackButtonContainer,
            LabTestButtonContainer,
            GameBuilderContainer
        };
    }

}
