/*
 * When the player touches a block whose trigger data is a weather change, starts or stops the
 * weather on GameState's current weather object. Player contact is detected the same way as by the
 * other triggers: a trigger collider that passes the base check and sits under a PlayerEntity, or
 * a collision with a collider tagged "Player". The stored weather value is cast to WeatherType,
 * and the matching method is called on the current weather.
 */
using UnityEngine;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Gameplay
{
    [DisallowMultipleComponent]
    public sealed class TriggerWeatherFx : Trigger
    {
        protected override EntityCollisionEventDispatcher.HandleTrigger2D TriggerEnterHandler
        {
            get { return TriggerWeatherFx_HandleTriggerEnter; }
        }

        protected override EntityCollisionEventDispatcher.HandleCollision2D CollisionEnterHandler
        {
            get { return TriggerWeatherFx_HandleCollisionEnter; }
        }

        private void TriggerWeatherFx_HandleTriggerEnter(Collider2D col2d)
        {
            if (!IsTouchingCorrectCollider()) return;

            if (col2d.GetComponentInParent<PlayerEntity>()) TriggerEvent();
        }

        private void TriggerWeatherFx_HandleCollisionEnter(Collision2D collision)
        {
            TriggerEvent(collision.collider.tag);
        }

        private void TriggerEvent(string colliderTag)
        {
            if (colliderTag == "Player") TriggerEvent();
        }

        private void TriggerEvent()
        {
            GameState state = GameState.Instance;
            Vector3 worldPos = attachedEntity.transform.localPosition;

            IBlockEntity blockEntitiy = attachedEntity as IBlockEntity;
            // Returns with no effect when the entity is not a block or its trigger data is not
            // WeatherFxTriggerData.
            if (blockEntitiy == null) return;

            WeatherFxTriggerData trigger = blockEntitiy.Data.block.triggerData as WeatherFxTriggerData;
            if (trigger == null) return;

            // An integer that matches none of the three cases falls to default and leaves the
            // weather unchanged.
            switch ((WeatherType)trigger.Params.weatherType)
            {
                default:
                    break;
                case WeatherType.None:
                    // The null-conditional calls do nothing when GameState has no current weather.
                    GameState.Instance.CurrentWeather?.StopWeather();
                    break;
                case WeatherType.Rain:
                    GameState.Instance.CurrentWeather?.StartRain();
                    break;
                case WeatherType.Snow:
                    GameState.Instance.CurrentWeather?.StartSnow();
                    break;
            }
        }
    }
}
