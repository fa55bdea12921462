/*
 * Holds per-character lookup tables keyed by CharacterConfig enums: effect prefabs for death,
 * jump, projectiles and damage, plus projectile firing settings, speed scalars and attack damage.
 * Each table is an empty subclass that closes the generic serializable dictionary over concrete
 * key and value types, so the Inspector can store it. OnEnable wraps each serialized dictionary in
 * a ReadOnlyDictionary. Callers can then read entries but not add or remove them through the
 * public properties. The wrappers are views, not copies, so changes to the backing dictionaries
 * show through. Until OnEnable has run, every property is null.
 */
using PelvaNix.Bloxels.DataStructures;
using RotaryHeart.Lib.SerializableDictionary;
using System.Collections.ObjectModel;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/Gameplay/CharacterConfigAssets")]
    public sealed class CharacterConfigAssets : ScriptableObject
    {
        /// <summary>
        /// These bodies are empty on purpose: each class exists only to give the generic base a
        /// concrete, serializable type.
        /// </summary>
        [System.Serializable]
        public class SpeedToScalarDictionary : SerializableDictionaryBase<CharacterConfig.Speed, SpeedScalarGroup> { }
        [System.Serializable]
        public class FXDictionary : SerializableDictionaryBase<CharacterConfig.DeathFX, GameObject> { }
        [System.Serializable]
        public class JumpFXDictionary : SerializableDictionaryBase<CharacterConfig.JumpFX, GameObject> { }
        [System.Serializable]
        public class AttackFXDictionary : SerializableDictionaryBase<CharacterConfig.AttackFX, GameObject> { }
        /// <summary>
        /// This table uses the same AttackFX key as the projectile prefabs, so a prefab and its
        /// firing settings are looked up with one key.
        /// </summary>
        [System.Serializable]
        public class ProjectileConfigDictionary : SerializableDictionaryBase<CharacterConfig.AttackFX, ProjectileConfigGroup> { }
        [System.Serializable]
        public class AttackDamageConfigDictionary : SerializableDictionaryBase<CharacterConfig.AttackStyle, AttackDamageConfigGroup> { }

        [System.Serializable]
        public struct SpeedScalarGroup
        {
            public float runSpeedScale;
            public float groundDampingScale;
            public float airDampingScale;
        }
        [System.Serializable]
        public struct ProjectileConfigGroup
        {
            public int maxSimultaneous;
            public float fireDelay;
            public bool replacesOldest;
            public float lifetime;
        }
        [System.Serializable]
        public struct AttackDamageConfigGroup
        {
            public int damage;
        }

        [SerializeField]
        private FXDictionary _deathFX;
        [SerializeField]
        private JumpFXDictionary _jumpFX;
        /// <summary>
        /// _projectiles and _damageFX share the AttackFXDictionary type, so both are keyed by
        /// AttackFX.
        /// </summary>
        [SerializeField]
        private AttackFXDictionary _projectiles;
        [SerializeField]
        private ProjectileConfigDictionary _projectileConfigs;
        [SerializeField]
        private AttackFXDictionary _damageFX;
        [SerializeField]
        private SpeedToScalarDictionary _speedScalars;
        [SerializeField]
        private AttackDamageConfigDictionary _attackDamageConfigs;

        /// <summary>
        /// The setters are private and are assigned only in OnEnable.
        /// </summary>
        public ReadOnlyDictionary<CharacterConfig.DeathFX, GameObject> DeathFX { get; private set; }
        public ReadOnlyDictionary<CharacterConfig.JumpFX, GameObject> JumpFX { get; private set; }
        public ReadOnlyDictionary<CharacterConfig.AttackFX, GameObject> Projectiles { get; private set; }
        public ReadOnlyDictionary<CharacterConfig.AttackFX, ProjectileConfigGroup> ProjectileConfigs { get; private set; }
        public ReadOnlyDictionary<CharacterConfig.AttackFX, GameObject> DamageFX { get; private set; }
        public ReadOnlyDictionary<CharacterConfig.Speed, SpeedScalarGroup> SpeedScalars { get; private set; }
        public ReadOnlyDictionary<CharacterConfig.AttackStyle, AttackDamageConfigGroup> DamageConfigs { get; private set; }

        /// <summary>
        /// ReadOnlyDictionary wraps the given dictionary without copying it, so Inspector edits to
        /// a loaded asset stay visible through these properties.
        /// </summary>
        private void OnEnable()
        {
            DeathFX = new ReadOnlyDictionary<CharacterConfig.DeathFX, GameObject>(_deathFX);
            JumpFX = new ReadOnlyDictionary<CharacterConfig.JumpFX, GameObject>(_jumpFX);
            Projectiles = new ReadOnlyDictionary<CharacterConfig.AttackFX, GameObject>(_projectiles);
            ProjectileConfigs = new ReadOnlyDictionary<CharacterConfig.AttackFX, ProjectileConfigGroup>(_projectileConfigs);
            DamageFX = new ReadOnlyDictionary<CharacterConfig.AttackFX, GameObject>(_damageFX);
            SpeedScalars = new ReadOnlyDictionary<CharacterConfig.Speed, SpeedScalarGroup>(_speedScalars);
            DamageConfigs = new ReadOnlyDictionary<CharacterConfig.AttackStyle, AttackDamageConfigGroup>(_attackDamageConfigs);
        }
    }
}
