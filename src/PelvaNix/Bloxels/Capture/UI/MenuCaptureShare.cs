using System.Collections.Generic;
using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Capture.UI
{
    /// <summary>
    /// Share panel after the capture results (educators only): sends the captured board to the
    /// chosen students, or to the class library, through the capture station handler that opened
    /// the capture.
    /// </summary>
    public class MenuCaptureShare : UIMenuPanel
    {
        [SerializeField]
        private CapturePreviewDisplay _previewDisplay;
        [SerializeField]
        private CaptureUserSelectController _userSelectController;
        [SerializeField]
        private InputField _titleInput;
        [SerializeField]
        private UIButton _sendButton;
        [SerializeField]
        private UIButton _sendToLibraryButton;

        private BlockColor[,] _blockColors;

        void OnEnable()
        {
            _sendButton.OnClick += SendToStudents;
            _sendToLibraryButton.OnClick += SendToClassLibrary;
        }

        void OnDisable()
        {
            _sendButton.OnClick -= SendToStudents;
            _sendToLibraryButton.OnClick -= SendToClassLibrary;
        }

        public void SetPreview(BlockColor[,] blockColors)
        {
            _blockColors = blockColors;
            _previewDisplay.SetBlockColors(blockColors);
        }

        /// <summary>
        /// Lists the students of the educator's classroom; none is selected yet.
        /// </summary>
        public void LoadStudents()
        {
            // Unity fills serialized lists; a panel built in code starts with none.
            _userSelectController.userItems ??= new List<CaptureUserGridLayoutItem>();
            _userSelectController.selectedItems = new List<User>();
            _userSelectController.Init(UserSessionPrefs.Classroom);
            _sendButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sending to students needs at least one selected.
        /// </summary>
        public void EstablishSendButtonVisibility(CaptureUserGridLayoutItem item)
        {
            _sendButton.gameObject.SetActive(_userSelectController.selectedItems.Count > 0);
        }

        private void SendToStudents()
        {
            Bloxels2CaptureManager.instance.CaptureStation.OnPublishAssetToStudents(_userSelectController.selectedItems, _titleInput.text, _blockColors);
        }

        private void SendToClassLibrary()
        {
            Bloxels2CaptureManager.instance.CaptureStation.OnPublishAssetToClassLibrary(UserSessionPrefs.ClassCode, _titleInput.text, _blockColors);
        }
    }
}
