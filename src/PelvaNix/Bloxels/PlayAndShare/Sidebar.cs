/*
 * Turns a radio-button choice into a category filter and forwards it to the listener, and can park
 * and later restore the selected button. Init must run before any choice arrives, since the
 * handler uses the listener and filters it sets.
 */
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public sealed class Sidebar : MonoBehaviour
  {
    [SerializeField] private UIButtonPublish _publishButton;
    [SerializeField] private RadioButtonController _buttonController;

    private ISidebarListener _controller;
    private GameCategoryFilters _filters;
    private int _lastActiveButton;
    private GameCategoryFilters.Type _currentFilterType;

    public GameCategoryFilters.Type CurrentFilterType => _currentFilterType;

    public void Init(ISidebarListener listener, GameCategoryFilters filters)
    {
      _controller = listener;
      _filters = filters;
      _publishButton.Init(listener);
    }

    private void OnEnable()
    {
      _buttonController.OnChoiceSelected += HandleChoiceSelected;
    }

    private void OnDisable()
    {
      _buttonController.OnChoiceSelected -= HandleChoiceSelected;
    }

    public async void HandleChoiceSelected(int choice)
    {
      // The choice index is cast straight to the enum, so the button order must match the
      // GameCategoryFilters.Type values.
      _currentFilterType = (GameCategoryFilters.Type) choice;
      _controller.OnButtonToggle(_filters.GetFilterFromType(_currentFilterType));
      await _controller.OnFilter(_currentFilterType, null);
    }

    public void DisableFilters()
    {
      _lastActiveButton = _buttonController.Value;
      _buttonController.DeselectActiveButton();
    }

    public void ReSelectLastFilter()
    {
      // A stored value of -1 falls back to the first button, index 0.
      _buttonController.SetActiveButton(_lastActiveButton == -1 ? 0 : _lastActiveButton);
    }
  }
}
