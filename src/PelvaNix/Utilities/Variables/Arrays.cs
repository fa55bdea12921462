/*
 * Gives the generic array base one concrete asset type per element type, because Unity creates
 * ScriptableObject assets only from non-generic classes. Each CreateAssetMenu entry adds its type
 * to the Create menu under the path given.
 */
using UnityEngine;

namespace PelvaNix.Utilities.Variables
{
    [CreateAssetMenu(menuName = "PelvaNix/Variables/ByteArray")]
    public sealed class ByteArray : ArrayReference<byte> { }

    [CreateAssetMenu(menuName = "PelvaNix/Variables/FloatArray")]
    public sealed class FloatArray : ArrayReference<float> { }

    [CreateAssetMenu(menuName = "PelvaNix/Variables/ColorArray")]
    public sealed class ColorArray : ArrayReference<Color> { }

    [CreateAssetMenu(menuName = "PelvaNix/Variables/SpriteArray")]
    public sealed class SpriteArray : ArrayReference<Sprite> { }

    [CreateAssetMenu(menuName = "PelvaNix/Variables/Collider2DArray")]
    public sealed class Collider2DArray : ArrayReference<Collider2D> { }

    /// <summary>
    /// Particles are structs, so writing through the base indexer replaces the particle stored in
    /// the shared array.
    /// </summary>
    [CreateAssetMenu(menuName = "PelvaNix/Variables/ParticleArray")]
    public sealed class ParticleArray : ArrayReference<ParticleSystem.Particle> { }
}
