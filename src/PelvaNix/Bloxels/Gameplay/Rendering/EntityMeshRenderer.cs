/*
 * Drives one DecorationMeshRenderer per animation state, indexed by the state's byte value, and
 * plays only the renderer of the current state. SetAsset loads a decoration into every slot, or
 * each character state into its own slot. SetState disables the old state's renderer and restarts
 * the new one from its first frame. Frame and mesh queries are forwarded to the current state's
 * renderer.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using static PelvaNix.Bloxels.DataStructures.Character;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
	public class EntityMeshRenderer : MonoBehaviour
	{
		[SerializeField, HideInInspector] private DecorationMeshRenderer[] _stateRenderers;
		private AnimationStates _currentState;


		public DecorationMeshRenderer[] StateRenderers => _stateRenderers;
		/// <summary>
		/// The cast to byte used as an index assumes state values from 0 to 3.
		/// </summary>
		public Frame CurrentFrame => _stateRenderers[(byte)_currentState].CurrentFrame;
		public MeshCache.CachedMesh CurrentCachedMesh => _stateRenderers[(byte)_currentState].CurrentCachedMesh;

		private void Reset()
		{
			// Reset keeps exactly four renderers. It collects those already present, inactive
			// children included, and adds the missing ones to this GameObject or destroys any
			// beyond the fourth. For example, finding one renderer adds three. Each renderer is
			// then Reset, which disables it.
			_stateRenderers = GetComponentsInChildren<DecorationMeshRenderer>(true);
			int existingRendererCount = _stateRenderers.Length;

			if (existingRendererCount < 4)
			{
				Array.Resize(ref _stateRenderers, 4);
				for (int i = existingRendererCount; i < 4; i++)
				{
					_stateRenderers[i] = gameObject.AddComponent<DecorationMeshRenderer>();
				}
			}
			else if (existingRendererCount > 4)
			{
				for (int i = 4; i < existingRendererCount; i++)
				{
					DestroyImmediate(_stateRenderers[i]);
				}

				Array.Resize(ref _stateRenderers, 4);
			}

			foreach (var renderer in _stateRenderers)
			{
				renderer.Reset();
			}
		}

		public void SetAsset<TAsset>(TAsset asset, SyncAnimationPhase sync = SyncAnimationPhase.ON) where TAsset : Asset
		{
			//Handle if it's a decoration.
			if (asset is Decoration)
			{
				_currentState = AnimationStates.Idle;
				var decoration = asset as Decoration;
				for (int i = 0; i < _stateRenderers.Length; i++)
				{
					//Play and show the first state renderer, and then sync the rest to it.
					_stateRenderers[i].SetDecoration(decoration, asset.InternalId, AnimationStates.Idle, sync, (byte)_currentState == i);
				}

				return;
			}

			//Handle if it's a character.
			if (asset is Bloxels.DataStructures.Character character)
			{
				for (int i = 0; i < _stateRenderers.Length; i++)
				{
					// This branch keeps the current state rather than resetting it to Idle. A null
					// or empty state falls back to state 0's decoration but stays tagged with its
					// own state, so an empty state 2 plays States[0] as state 2. States needs at
					// least as many entries as there are renderers.
					var state = character.States[i];
					int defaultStateIndex = 0;

					if (state != null && !state.IsEmpty())
					{
						defaultStateIndex = i;
					}

					_stateRenderers[i].SetDecoration(character.States[defaultStateIndex], asset.InternalId, (AnimationStates)(byte)i, sync, (byte)_currentState == i);
				}

				return;
			}

			throw new NotImplementedException("Cannot set mesh renderer of type: " + asset.GetType().Name);
		}

		public void SetState(AnimationStates state)
		{
			// Returning early here keeps a repeated state from restarting its animation.
			if (_currentState == state)
			{
				return;
			}

			_stateRenderers[(byte)_currentState].enabled = false;
			var nextState = _stateRenderers[(byte)state];
			nextState.SetToFirstFrame();
			nextState.enabled = true;

			_currentState = state;
		}

		public void PauseAllDirections()
		{
			// Only the current state's renderer is reset and frozen, while PlayAllDirections
			// unfreezes all of them.
			var currentStateRenderer = _stateRenderers[(byte)_currentState];
			currentStateRenderer.SetToFirstFrame();
			currentStateRenderer.freeze = true;
		}

		public void PlayAllDirections()
		{
			for (int i = 0; i < _stateRenderers.Length; i++)
			{
				_stateRenderers[i].freeze = false;
			}
		}
	}
}
