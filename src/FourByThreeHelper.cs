using UnityEngine;

/// <summary>
/// When running the capture scene on a device with a 4:3 aspect ratio, we resize the UI and reposition it.
/// On wider screens this component disables itself.
/// </summary>
public class FourByThreeHelper : MonoBehaviour 
{
    private RectTransform _rect;

    [SerializeField] private Vector2 _newSize;
    [SerializeField] private Vector2 _newPosition;
    [SerializeField] private UIMoveable _uiMoveable;

	void Awake () 
    {
        _rect = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // 4:3 is about 1.333, and 1.34 leaves a little room for rounding. A 16:9 screen at about
        // 1.78 takes the else branch.
        if (Camera.main.aspect < 1.34f)
        {
            _rect.sizeDelta = _newSize;
            _rect.anchoredPosition = _newPosition;

            if (_uiMoveable != null)
            {
                // Updating the base position makes the moveable return to the new spot instead of
                // the old one.
                _uiMoveable.basePosition = _newPosition;
            }
        }
        else
        {
            // Once disabled, this only runs again if something enables the component again.
            enabled = false;
        }
    }
}
