using PelvaNix.Bloxels.Capture.Bloxels2;
using PelvaNix.Bloxels.Capture.Events;

namespace PelvaNix.Bloxels.Capture.UI
{
    /// <summary>
    /// The capture popup: the live camera panel, then the results panel (and, for educators, the
    /// share panel). Bloxels2CaptureManager opens it and hands it the capture controller.
    /// </summary>
    public class UIPopupCapture : UIPopupMenu
    {
        public MenuCaptureViewport menuCaptureViewport;
        public MenuCaptureResults menuCaptureResults;

        public Bloxels2CaptureController CaptureController { get; set; }

        /// <summary>
        /// The user retakes: board finding starts again and the next find classifies afresh.
        /// </summary>
        public void CaptureRepeat()
        {
            UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.CaptureRepeat);
            Bloxels2CaptureManager.instance.ResumeBoardFinding();
        }

        /// <summary>
        /// The user keeps the capture: its listeners read latest, then the popup closes.
        /// </summary>
        public void CaptureComplete()
        {
            UnityCaptureEventManager.instance.TriggerEvent(CaptureEvent.CaptureConfirm);
            Bloxels2CaptureManager.instance.DismissPopup();
        }
    }
}
