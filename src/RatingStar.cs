/*
 * One clickable star in a rating row. It forwards clicks, with its index, to its
 * RatingStarController and switches between active and inactive colors when told to.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatingStar : MonoBehaviour
{
    [SerializeField]
    private UIInteractable _interactable;

    [SerializeField]
    private Image _image;

    [SerializeField]
    private Color _activeColor;

    [SerializeField]
    private Color _inActiveColor;

    private int _index;
    public int Index
    {
        get { return _index; }
    }

    private RatingStarController _controller;

    /// <summary>
    /// Has to run before any click arrives, because the click handler calls through _controller.
    /// Every star starts out inactive.
    /// </summary>
    public void Init(RatingStarController controller, int index)
    {
        _controller = controller;
        _index = index;
        _image.color = _inActiveColor;
    }

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable stops a disabled star from reacting to
        // clicks.
        _interactable.OnClick += RatingStar_HandleClick;
    }

    private void OnDisable()
    {
        _interactable.OnClick -= RatingStar_HandleClick;
    }

    private void RatingStar_HandleClick()
    {
        _controller.OnStarClicked(Index);
    }

    public void Activate()
    {
        _image.color = _activeColor;
    }

    public void DeActivate()
    {
        _image.color = _inActiveColor;
    }
}
