/*
 * Example that renders a random character on the first EntityMeshRenderer of this object and picks
 * its animation state from the arrow keys every frame. Up is checked before the horizontal keys,
 * so Jump wins when both are held; with neither held, Idle plays. The defaults give a 13 by 13
 * character with 2 frames at 6 frames per second.
 */
using UnityEngine;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Gameplay.Rendering;
using SC = PelvaNix.Bloxels.DataStructures.Character;
using DS = PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Gameplay.Examples
{
	[RequireComponent(typeof(EntityMeshRenderer))]
	public class TestCharacterRenderer : MonoBehaviour
	{
		#region Variables
		[SerializeField] private int _width = 13;
		[SerializeField] private int _height = 13;
		[SerializeField] private int _frameCount = 2;
		[SerializeField] private byte _fps = 6;
		
		EntityMeshRenderer _renderer;
		#endregion

		#region Event Handling
		void Start()
		{
			var character = DS.Utilities.CreateRandomCharacter(_width, _height, _frameCount, _fps);

			EntityMeshRenderer[] renderers = GetComponents<EntityMeshRenderer>();
			_renderer = renderers[0];

			_renderer.SetAsset(character, SyncAnimationPhase.OFF);
		}

		void Update()
		{
			if(Input.GetKey(KeyCode.UpArrow))
			{
				_renderer.SetState(SC.AnimationStates.Jump);
			}
			else if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.RightArrow))
			{
				_renderer.SetState(SC.AnimationStates.Walk);
			}
			else
			{
				_renderer.SetState(SC.AnimationStates.Idle);
			}
		}
		#endregion
	}
}
