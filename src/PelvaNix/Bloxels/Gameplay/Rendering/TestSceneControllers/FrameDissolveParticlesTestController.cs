/*
 * This test loop matches the deconstruction one but uses the dissolve variant. After a
 * configurable delay, it swaps a randomly placed decoration renderer for a
 * FrameDissolveParticleSystem fed with the decoration's first frame. The particle object is
 * destroyed once its particle system's main duration has passed, rather than after a fixed time.
 */
using System.Collections;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.Gameplay.Rendering.TestSceneControllers
{
    public class FrameDissolveParticlesTestController : MonoBehaviour
    {
        public FrameDissolveParticleSystem particlePrefab;
        public GameObject rendererPrefab;
        public ByteArray frameByteBuffer;
        /// <summary>
        /// Seconds the decoration stays visible before it dissolves.
        /// </summary>
        [SerializeField] private float _delay = 2;

        private void OnEnable()
        {
            StartCoroutine(Spawn());
        }

        private IEnumerator Spawn()
        {
            while(enabled)
            {
                Vector3 position = Random.insideUnitSphere * 3;
                GameObject dummyGO = Instantiate(rendererPrefab, position, Quaternion.identity);

                DecorationMeshRenderer dummyMeshRenderer = dummyGO.GetComponentInChildren<DecorationMeshRenderer>(true);

                Decoration decoration = DefaultAssets.Instance.DefaultCharacter[Character.AnimationStates.Jump];
                // 0 keeps the default character's jump decoration, and 1 to 8 index Decorations.
                int index = Random.Range(0, 9);
                if(index > 0)
                {
                    decoration = DefaultAssets.Instance.Decorations[index];
                }

                Frame frame = decoration.Frames[0];

                dummyMeshRenderer.SetDecoration(
                        decoration: decoration,
                        rootAssetId: decoration.InternalId,
                        stateType: Character.AnimationStates.Idle,
                        sync: SyncAnimationPhase.ON,
                        play: true);


                // The loop condition is re-checked only after this wait, so disabling takes effect
                // after the current spawn.
                yield return new WaitForSeconds(_delay);

                FrameDissolveParticleSystem particleEffect = Instantiate(particlePrefab, position, Quaternion.identity);

                Destroy(dummyGO);

                // Only non-zero bytes become particles, because false is passed as includeBlank;
                // the dissolve then reveals columns starting from the last particle.
                frame.GetRawTextureData(frameByteBuffer);
                particleEffect.Play(frameByteBuffer, frame.width, frame.height, false);
                // The lifetime follows main.duration, the same value the dissolve coroutine uses
                // to keep unrevealed particles alive.
                Destroy(particleEffect.gameObject, particleEffect.GetComponent<ParticleSystem>().main.duration);
            }
        }

    }
}
