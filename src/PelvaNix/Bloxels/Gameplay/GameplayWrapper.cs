/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
  public class GameplayWrapper : MonoBehaviour
  {

  }
}
