using System;
using System.Collections.Generic;

namespace PelvaNix.Bloxels.Capture.Events
{
    /// <summary>
    /// Raises the capture events to whoever listens: the capture screens, the editors and the kiosk.
    /// Listeners run on the thread that triggers, which is the main thread (the classifiers queue
    /// their events through Bloxels2DoOnMainThread).
    /// </summary>
    public class UnityCaptureEventManager
    {
        private static UnityCaptureEventManager _instance;

        private readonly Dictionary<CaptureEvent, Action> _listeners = new Dictionary<CaptureEvent, Action>();

        public static UnityCaptureEventManager instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UnityCaptureEventManager();
                }
                return _instance;
            }
        }

        public void StartListening(CaptureEvent captureEvent, Action listener)
        {
            _listeners.TryGetValue(captureEvent, out Action listeners);
            _listeners[captureEvent] = listeners + listener;
        }

        public void StopListening(CaptureEvent captureEvent, Action listener)
        {
            if (_listeners.TryGetValue(captureEvent, out Action listeners))
            {
                _listeners[captureEvent] = listeners - listener;
            }
        }

        public void TriggerEvent(CaptureEvent captureEvent)
        {
            if (_listeners.TryGetValue(captureEvent, out Action listeners))
            {
                listeners?.Invoke();
            }
        }
    }
}
