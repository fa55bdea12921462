/*
 * Runs the share-flow step where the player drags the game's start position, with a minimap and a
 * fade-in cover. OnEnable wires up the movement controller, the minimap and the cover, and
 * OnDisable removes the same hookups, so each listener is added once per enable.
 */
using DG.Tweening;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public sealed class StartPointMenu : StepMenu
  {
    [SerializeField] private StartPositionMovementController _movementController;
    [SerializeField] private Minimap _minimap;
    [SerializeField] private Button _minimapZoomToggle;
    [SerializeField] private SpriteRenderer _transitionCover;
    [SerializeField] private float _transitionDuration;
    [SerializeField] private DG.Tweening.Ease _transitionEase;
    [SerializeField] private Color _transitionCoverColor;

    protected override void OnEnable()
    {
      base.OnEnable();

      _movementController.gameObject.SetActive(true);
      _movementController.Initialize(gameMetaData.asset);
      // The complete button is hidden while the pointer is down and shown again on release, so the
      // step cannot be completed in the middle of a drag.
      _movementController.OnPointerDown.AddListener(HandleMovementPointerDown);
      _movementController.OnPointerUp.AddListener(HandleMovementPointerUp);
      // Each reported position is written into the asset and saved at once, so every drag update
      // triggers a save.
      _movementController.OnStartPositionUpdated += HandleStartPositionUpdated;

      _minimap.Initialize(
        gameMetaData.asset,
        _movementController.GetNormalizedCameraPositionInWrapper,
        SpriteProvider.Instance.SpawnGameMapSprite);
      _minimapZoomToggle.onClick.AddListener(_minimap.ToggleTargetScale);

      // The cover starts at the configured colour, fades its alpha to 0 and deactivates itself
      // when the fade completes.
      _transitionCover.color = _transitionCoverColor;
      _transitionCover.gameObject.SetActive(true);
      _transitionCover.DOFade(0, _transitionDuration)
        .OnComplete(() => _transitionCover.gameObject.SetActive(false))
        .SetEase(_transitionEase);
    }

    protected override void OnDisable()
    {
      base.OnDisable();

      // Kills a fade that is still running so its OnComplete does not fire after the menu closes;
      // the null checks guard against objects already destroyed during teardown.
      if (_transitionCover != null && _transitionCover.gameObject.activeSelf)
      {
        _transitionCover.DOKill();
        _transitionCover.gameObject.SetActive(false);
      }

      if (_movementController == null) return;

      _movementController.gameObject.SetActive(false);
      _movementController.OnPointerDown.RemoveListener(HandleMovementPointerDown);
      _movementController.OnPointerUp.RemoveListener(HandleMovementPointerUp);
      _movementController.OnStartPositionUpdated -= HandleStartPositionUpdated;

      _minimapZoomToggle.onClick.RemoveListener(_minimap.ToggleTargetScale);
    }

    void HandleStartPositionUpdated(IntPoint2D newPosition)
    {
      gameMetaData.asset.playerStartCoordinate = newPosition;
      AssetManager.Instance.Save(gameMetaData);
    }

    void HandleMovementPointerDown()
    {
      completeButton.gameObject.SetActive(false);
    }

    void HandleMovementPointerUp()
    {
      completeButton.gameObject.SetActive(true);
    }
  }
}
