/*
 * A static entity that adds nothing to StaticEntity and is told apart only by its type.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Platformer2D;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
	public sealed class DeathBorderEntity : StaticEntity
	{

	}
}
