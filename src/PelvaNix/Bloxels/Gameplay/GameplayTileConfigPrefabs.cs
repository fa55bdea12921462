/*
 * Designer-edited prefab lists for each tile category, gathered after each deserialization into
 * one jagged array indexed by category number. The jagged array refers to the same per-category
 * arrays rather than copies. It is rebuilt instead of serialized, because OnBeforeSerialize does
 * nothing and Unity does not serialize jagged arrays.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    [CreateAssetMenu(menuName = "PelvaNix/GameplayTileConfigPrefabs")]
	public class GameplayTileConfigPrefabs : ScriptableObject, ISerializationCallbackReceiver
    {
        public GameObject[] blankGameplayTilePrefabs;
        public GameObject[] terrainGameplayTilePrefabs;
        public GameObject[] coinGameplayTilePrefabs;
        public GameObject[] actionBlockGameplayTilePrefabs;
        public GameObject[] waterGameplayTilePrefabs;
        public GameObject[] hazardGameplayTilePrefabs;
        public GameObject[] powerupGameplayTilePrefabs;
        public GameObject[] enemyGameplayTilePrefabs;
        public GameObject[] storyGameplayTilePrefabs;

        public GameObject[][] gameplayTilePrefabs;

        public void OnAfterDeserialize()
        {
            // Callers pick a category by its position here, so the order of these assignments sets
            // the category numbers.
            gameplayTilePrefabs = new GameObject[9][];
            gameplayTilePrefabs[0] = terrainGameplayTilePrefabs;
            gameplayTilePrefabs[1] = hazardGameplayTilePrefabs;
            gameplayTilePrefabs[2] = actionBlockGameplayTilePrefabs;
            gameplayTilePrefabs[3] = coinGameplayTilePrefabs;
            gameplayTilePrefabs[4] = terrainGameplayTilePrefabs;
            gameplayTilePrefabs[5] = waterGameplayTilePrefabs;
            gameplayTilePrefabs[6] = enemyGameplayTilePrefabs;
            gameplayTilePrefabs[7] = powerupGameplayTilePrefabs;
            gameplayTilePrefabs[8] = storyGameplayTilePrefabs;
        }
        public void OnBeforeSerialize() { }
    }
}
