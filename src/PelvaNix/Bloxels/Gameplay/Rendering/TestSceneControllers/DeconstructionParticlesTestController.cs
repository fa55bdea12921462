/*
 * While enabled, this test loop spawns a decoration renderer at a random spot within 3 units of
 * the origin and shows it for one second. It then replaces the renderer with a particle burst
 * built from the decoration's first frame. The renderer object is destroyed at once, and the burst
 * object ten seconds later.
 */
using System.Collections;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

using PelvaNix.Utilities.Variables;

namespace PelvaNix.Bloxels.Gameplay.Rendering.TestSceneControllers
{
    public class DeconstructionParticlesTestController : MonoBehaviour
    {
        public FrameParticleSystem particlePrefab;
        public GameObject rendererPrefab;
        public ByteArray frameByteBuffer;

        private void OnEnable()
        {
            StartCoroutine(Spawn());
        }

        private IEnumerator Spawn()
        {
            // Checked only after each one-second wait, so disabling ends the loop once the current
            // spawn completes.
            while(enabled)
            {
                Vector3 position = Random.insideUnitSphere * 3;
                GameObject go = Instantiate(rendererPrefab, position, Quaternion.identity);

                var renderer = go.GetComponentInChildren<DecorationMeshRenderer>(true);

                Decoration decoration = DefaultAssets.Instance.DefaultCharacter[Character.AnimationStates.Jump];
                // Range is 0 to 8: 0 keeps the default character's jump decoration, and 1 to 8
                // pick from Decorations.
                int index = Random.Range(0, 9);
                if(index > 0)
                {
                    decoration = DefaultAssets.Instance.Decorations[index];
                }
                
                Frame frame = decoration.Frames[0];

                renderer.SetDecoration(
                        decoration: decoration,
                        rootAssetId: decoration.InternalId,
                        stateType: Character.AnimationStates.Idle,
                        sync: SyncAnimationPhase.ON,
                        play: true);

                yield return new WaitForSeconds(1);
                var particleEffect = Instantiate(particlePrefab, position, Quaternion.identity);

                // Fills the shared buffer with the frame's pixel bytes before Play reads it;
                // passing false makes Play skip zero bytes.
                frame.GetRawTextureData(frameByteBuffer);
                particleEffect.Play(frameByteBuffer, frame.width, frame.height, false);
                Destroy(go);
                Destroy(particleEffect.gameObject, 10);
            }
        }
    }
}
