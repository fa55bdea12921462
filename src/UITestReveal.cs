/*
 * Moves this RectTransform between a visible and a hidden anchored position. Show and Hide do this
 * directly, and so does pressing showKey or hideKey while holdKey is held.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITestReveal : MonoBehaviour
{
    private RectTransform _rect;

    public KeyCode holdKey;
    public KeyCode showKey;
    public KeyCode hideKey;

    public Vector2 visiblePosition;
    public Vector2 hiddenPosition;

    public bool hideOnStart;

    private void Awake()
    {
        _rect = transform as RectTransform;

        if (hideOnStart)
        {
            _rect.anchoredPosition = hiddenPosition;
        }
    }

    private void Update()
    {
        // Show is checked first, so if both keys go down in the same frame, only Show runs.
        if (Input.GetKey(holdKey) && Input.GetKeyDown(showKey))
        {
            Show();
        }
        else if (Input.GetKey(holdKey) && Input.GetKeyDown(hideKey))
        {
            Hide();
        }
    }

    public void Hide()
    {
        _rect.anchoredPosition = hiddenPosition;
    }

    public void Show()
    {
        _rect.anchoredPosition = visiblePosition;
    }
}
