/*
 * Example that builds a random decoration, 13 by 13 with 2 frames at 6 frames per second by
 * default, and hands it to the first DecorationMeshRenderer with its own internal ID, the Idle
 * state and a synced animation phase, then enables that renderer.
 */
using UnityEngine;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Gameplay.Rendering;
using SC = PelvaNix.Bloxels.DataStructures.Character;
using DS = PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Gameplay.Examples
{
	[RequireComponent(typeof(DecorationMeshRenderer))]
	public class TestDecorationRenderer : MonoBehaviour
	{
		[SerializeField] private int _width = 13;
		[SerializeField] private int _height = 13;
		[SerializeField] private int _frameCount = 2;
		[SerializeField] private byte _fps = 6;

		void Start()
		{
			var deco = DS.Utilities.CreateRandomDecoration(_width, _height, _frameCount, _fps);
			DecorationMeshRenderer[] renderers = GetComponents<DecorationMeshRenderer>();
			renderers[0].SetDecoration(deco, deco.InternalId, SC.AnimationStates.Idle, SyncAnimationPhase.ON);
			renderers[0].enabled = true;
		}
	}
}
