/*
 * Subscribes handlers to the press events of four on-screen buttons while the component is
 * enabled; each handler only writes a log message.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels;

public class Gamepad : MonoBehaviour
{

    [SerializeField] private UIButton _leftArrowButton;
    [SerializeField] private UIButton _rightArrowButton;
    [SerializeField] private UIButton _rOneButton;
    [SerializeField] private UIButton _rTwoButton;

    private void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so toggling the object never
        // stacks duplicate handlers or leaves callbacks on a disabled component.
        _leftArrowButton.OnDown += HandleLeftArrowPressed;
        _rightArrowButton.OnDown += HandleRightArrowPressed;
        _rOneButton.OnDown += HandleROneButtonPressed;
        _rTwoButton.OnDown += HandleRTwoButtonPressed;
    }

    private void OnDisable()
    {
        _leftArrowButton.OnDown -= HandleLeftArrowPressed;
        _rightArrowButton.OnDown -= HandleRightArrowPressed;
        _rOneButton.OnDown -= HandleROneButtonPressed;
        _rTwoButton.OnDown -= HandleRTwoButtonPressed;
    }

    private void HandleLeftArrowPressed()
    {
        Debug.Log("Move Character Left");
    }

    private void HandleRightArrowPressed()
    {
        Debug.Log("Move Character Right");
    }

    private void HandleROneButtonPressed()
    {
        Debug.Log("Initiate R1 Button action");
    }

    private void HandleRTwoButtonPressed()
    {
        Debug.Log("Initiate R2 Button action");
    }
}
