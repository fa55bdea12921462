/*
 * Each factory method creates a new GameObject named after its part, parents it under the entity's
 * object, then adds the component the part needs. The passive jetpack variants differ only in what
 * is handed to SetEffect: a smoke ParticleSystem on the same object, no effect at all, or
 * callbacks for thrust start and end. Nothing is cached, so every call adds one more child to the
 * entity.
 */
using System;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    /// <summary>
    /// Builds the objects that are attached to characters at runtime: jetpacks and their effects,
    /// each as a child object of the character.
    /// </summary>
    public static class PrefabFactory
    {
        public static Jetpack CreateJetpack(DynamicEntity entity)
        {
            return CreateChild("Jetpack", entity).AddComponent<Jetpack>();
        }

        /// <summary>
        /// Only the look of a jetpack, for enemies: its smoke, no thrust.
        /// </summary>
        public static GameObject CreateJetpackFXOnly(CharacterEntity entity)
        {
            GameObject fx = CreateChild("JetpackFX", entity);
            fx.AddComponent<ParticleSystem>();
            return fx;
        }

        public static PassiveJetpack CreatePassiveJetpackNoFX(CharacterEntity entity)
        {
            return CreatePassiveJetpack(entity, null, null, null);
        }

        public static PassiveJetpack CreatePassiveJetpackSmoke(CharacterEntity entity)
        {
            GameObject go = CreateChild("PassiveJetpack", entity);
            ParticleSystem smoke = go.AddComponent<ParticleSystem>();
            PassiveJetpack jetpack = go.AddComponent<PassiveJetpack>();
            // The smoke is a component on the jetpack's own object, so it moves with the jetpack.
            jetpack.SetEffect(smoke, null, null);
            return jetpack;
        }

        /// <summary>
        /// Smoke stays null here, so any trail comes only from what the two callbacks do.
        /// </summary>
        public static PassiveJetpack CreatePassiveJetpackGhostTrail(CharacterEntity entity, Action onThrustStart, Action onThrustEnd)
        {
            return CreatePassiveJetpack(entity, null, onThrustStart, onThrustEnd);
        }

        private static PassiveJetpack CreatePassiveJetpack(CharacterEntity entity, ParticleSystem smoke, Action onThrustStart, Action onThrustEnd)
        {
            PassiveJetpack jetpack = CreateChild("PassiveJetpack", entity).AddComponent<PassiveJetpack>();
            jetpack.SetEffect(smoke, onThrustStart, onThrustEnd);
            return jetpack;
        }

        private static GameObject CreateChild(string name, Entity entity)
        {
            var go = new GameObject(name);
            // With worldPositionStays false the child keeps its zero local position, identity
            // rotation and unit scale, so it sits at the entity's origin.
            go.transform.SetParent(entity.gameObject.transform, false);
            return go;
        }
    }
}
