/*
 * Keeps at most one state button active and reports the selected animation state through
 * OnStateChange. Clicks and SwitchState take the same path: deactivate the previous button,
 * activate the new one, then raise the event.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
  [RequireComponent(typeof(UIMoveable))]
  public class UICharacterStateController : MonoBehaviour
  {
    [HideInInspector] public RectTransform rect;
    [HideInInspector] public UICharacterStateSelect activeState;

    [SerializeField] UICharacterStateSelect[] _states;
    public UICharacterStateSelect[] States { get { return _states; } }
    [SerializeField] UIMoveable _uiMovable;

    public delegate void HandleDecorationState(Character.AnimationStates state);
    public event HandleDecorationState OnStateChange;

    void OnEnable()
    {
      foreach (var stateSelect in _states)
        stateSelect.OnSelect += HandleSelect;
    }

    void OnDisable()
    {
      foreach (var stateSelect in _states)
        stateSelect.OnSelect -= HandleSelect;
    }


    public void Show()
    {
      _uiMovable.Show();
    }

    public void Hide()
    {
      _uiMovable.Hide();
    }

    public void SwitchState(Character.AnimationStates state)
    {
      // The enum value cast to byte indexes _states, so the array order must match the enum.
      HandleSelect(_states[(byte)state]);
    }

    void HandleSelect(UICharacterStateSelect state)
    {
      if (activeState != null) activeState.DeActivate();
      activeState = state;
      activeState.Activate();
      // Raised even when the already active state is chosen again.
      OnStateChange?.Invoke(state.animationState);
    }
  }
}
