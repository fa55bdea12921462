/*
 * Connects a button to an age gate. Awake hands the gate its destination address once, and while
 * the component is enabled, each click of the button toggles the gate.
 */
using UnityEngine;

public class CaptureStationLink : MonoBehaviour
{
    private const string CAPTURE_STATION_URL = "http://www.capture-station.example/capture/";

    [SerializeField] private EduAgeGate _captureStationAgeGate;
    [SerializeField] private UIInteractable _captureStationInfoButton;

    void Awake()
    {
        _captureStationAgeGate.url = CAPTURE_STATION_URL;
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means a disabled component ignores clicks
    /// and never holds a handler twice.
    /// </summary>
    void OnEnable()
    {
        _captureStationInfoButton.OnClick += HandleCaptureStationButtonPressed;
    }

    void OnDisable()
    {
        _captureStationInfoButton.OnClick -= HandleCaptureStationButtonPressed;
    }

    private void HandleCaptureStationButtonPressed()
    {
        _captureStationAgeGate.Toggle();
    }
}
