/*
 * Shows a Character's animation states on a UIDecoration. Init takes States 0, 1 and 2 as idle,
 * walk and jump, and starts idle. The Play methods switch which state the decoration holds, while
 * Animate and Stop start and stop its playback.
 */
using PelvaNix.Bloxels.DataStructures;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
  [RequireComponent(typeof(UIDecoration))]
  public class UICharacterVisualizer : MonoBehaviour
  {
    [SerializeField] private UIDecoration _uiDecoration;

    private Character _character;

    private Decoration _idleState;
    private Decoration _walkState;
    private Decoration _jumpState;

    public void Init(Character character)
    {
      // A null or empty States array throws, since idle at index 0 is required.
      if (character.States == null || character.States.Length == 0)
      {
        throw new ArgumentException("Character visualizer initialized without a valid character");
      }

      _character = character;

      _idleState = _character.States[0];
      // States missing from a short array stay null, and PlayWalk and PlayJump then do nothing.
      _walkState = (_character.States.Length > 1) ? _character.States[1] : null;
      _jumpState = (_character.States.Length > 2) ? _character.States[2] : null;

      PlayIdle();
    }

    public void PlayIdle()
    {
      _uiDecoration.Initialize(_idleState, true);
    }

    public void PlayWalk()
    {
      if (_walkState != null) _uiDecoration.Initialize(_walkState, true);
    }

    public void PlayJump()
    {
      if (_jumpState != null) _uiDecoration.Initialize(_jumpState, true);
    }

    public void Animate()
    {
      _uiDecoration.Play();
    }

    public void Stop()
    {
      _uiDecoration.Stop();
    }
  }
}
