/*
 * At scene start, fills the scene's BasicTileLoader with the blocks of a randomly generated game,
 * then enables the loader once its data is set.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public sealed class TestBasicTileLoader : MonoBehaviour
  {
    void Start()
    {
      Game game = DataStructures.Utilities.CreateRandomGame(0.5f, 0, 169, 1, 1, 10);
      BasicTileLoader bl = FindObjectOfType<BasicTileLoader>();
      bl.InitializeBackingData(game.Blocks);
      bl.enabled = true;
    }
  }
}
