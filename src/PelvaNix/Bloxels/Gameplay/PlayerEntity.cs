/*
 * Player character entity: on initialization it takes the gameplay controller's player mesh
 * renderer, faces Down and registers with the aggro system, and it unregisters when uninitialized.
 * PauseAllDirections and PlayAllDirections forward to that renderer, so they need InitializeEntity
 * to have run first. InitWeather starts the weather effect with a horizontal span and a flag for
 * whether the current level is top-down.
 */
using DG.Tweening;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.ErrorReporting;
using PelvaNix.Bloxels.Gameplay.Rendering;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Gameplay
{
    public sealed class PlayerEntity : CharacterEntity
    {
        [SerializeField] private WeatherFX _weather;
        private EntityMeshRenderer _entityMeshRenderer;

        public override void InitializeEntity(GameplayController gameplayController)
        {
            this.gameplayController = gameplayController;
            _entityMeshRenderer = gameplayController.PlayerEntityMeshRenderer;
            CurrentFacingDirection = Direction.Down;
            gameplayController.AggroSystem.RegisterPlayerEntity(this);
        }

        public override void UninitializeEntity()
        {
            gameplayController.AggroSystem.UnregisterPlayerEntity(this);
        }

        protected override void PauseAllDirections()
        {
            _entityMeshRenderer.PauseAllDirections();
        }

        protected override void PlayAllDirections()
        {
            _entityMeshRenderer.PlayAllDirections();
        }

        public void InitWeather(int xSpan)
        {
            _weather.Initialize(
                xSpan,
                gameplayController.TileLoader.CurrentEngineType == GameSettings.Type.TopDown);
        }
    }
}
