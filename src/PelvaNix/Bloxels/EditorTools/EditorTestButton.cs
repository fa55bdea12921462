/*
 * Forwards clicks on its UIInteractable to the ITestListener given to Initialize, listening only
 * while enabled.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
  public class EditorTestButton : MonoBehaviour
  {
    [SerializeField] UIInteractable _interactable;
    ITestListener _controller;

    void OnEnable()
    {
      _interactable.OnClick += HandleClick;
    }

    void OnDisable()
    {
      _interactable.OnClick -= HandleClick;
    }

    public void Initialize(ITestListener listener)
    {
      _controller = listener;
    }

    void HandleClick()
    {
      // Initialize must run before the first click.
      _controller.OnTestPressed();
    }
  }
}
