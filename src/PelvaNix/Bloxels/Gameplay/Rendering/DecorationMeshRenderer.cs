/*
 * Plays a frame animation by swapping shared meshes from MeshCache into a MeshFilter. SetAsset and
 * SetDecoration wrap each frame, stamping its global ID, and then choose a starting frame. While
 * enabled, the component sits in the fixed-update group, and ManagedFixedUpdate advances one frame
 * per _frameDuration. UpdateDisplay fetches a frame's mesh on first use and keeps it in the
 * wrapper. It also moves this renderer's visible reference from the old mesh to the new one, so
 * MeshCache can tell which meshes are still shown. Disabling or destroying the component drops
 * that reference.
 */
using System;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using static PelvaNix.Bloxels.DataStructures.Character;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
	/// <summary>
	/// FrameWrapper is a value type, so changes to a copy taken from the list must be written back,
	/// as UpdateDisplay does.
	/// </summary>
	public struct FrameWrapper
	{
		public readonly Frame frame;
		public MeshCache.CachedMesh cachedMesh;

		public FrameWrapper(Frame frame, int rootAssetId, AnimationStates stateType, byte frameNumber)
		{
			this.frame = frame;

			//* The ID to reconstruct this particular frame from scratch (when not using the global frame cache)
			frame.globalId = new FrameID(rootAssetId, stateType, frameNumber);
			cachedMesh = null;
		}
	}

	[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
	public sealed class DecorationMeshRenderer : MonoBehaviour, IFixedUpdate
	{
		[Header("Dependencies")]
		[SerializeField] private HashSetIFixedUpdate _fixedUpdateGroup;

		private readonly List<FrameWrapper> _frames = new List<FrameWrapper>(4);
		private UnityTimeCache _unityTime;

		[SerializeField, HideInInspector] private MeshFilter _meshFilter;
		private float _fps;
		private float _frameDuration;
		private int _currentFrameIndex;
		private int _frameCount;
		private float _timeOfLastFrameChange;

		/// <summary>
		/// While frozen, the change time keeps following the clock, so after unfreezing the next
		/// frame comes a full duration later.
		/// </summary>
		public bool freeze;
		private SyncAnimationPhase _sync;


		public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;
		public Frame CurrentFrame => _frames[_currentFrameIndex].frame;
		public MeshCache.CachedMesh CurrentCachedMesh { get; private set; }

		public delegate void HandleMeshSet(MeshCache.CachedMesh cachedMesh);
		public event HandleMeshSet OnMeshSet;






		#region MonoBehaviour Stuff

		public void Reset()
		{
			this.GetComponentForced(ref _meshFilter);
			// Reset leaves the component disabled, so it only plays once it is enabled or
			// SetDecoration passes play.
			enabled = false;
		}

		private void Awake()
		{
			_unityTime = UnityTimeCache.Instance;
		}

		private void OnEnable()
		{
			// Enabling picks a frame for the current time and shows it before the first fixed
			// update.
			TrySyncAnimationPhase();
			UpdateDisplay();
			_fixedUpdateGroup.Values.Add(this);
		}

		private void OnDisable()
		{
			_fixedUpdateGroup.Values.Remove(this);
			// Passing the fixed time starts the mesh's expiry countdown if this renderer was its
			// last viewer.
			CurrentCachedMesh?.UnregisterVisibleRendererReference(GetInstanceID(), _unityTime.fixedTime);
		}

		//Remove this reference from the mesh if the decoration is destroyed while still enabled.
		private void OnDestroy()
		{
			CurrentCachedMesh?.UnregisterVisibleRendererReference(GetInstanceID(), _unityTime.fixedTime);
		}

		public void ManagedFixedUpdate()
		{
			if (freeze)
			{
				_timeOfLastFrameChange = _unityTime.fixedTime;
				return;
			}

			// The change time advances by one duration instead of jumping to now, so timing does
			// not drift. After a stall the animation advances one frame per fixed update until it
			// catches up.
			if (_unityTime.fixedTime >= _timeOfLastFrameChange + _frameDuration)
			{
				_timeOfLastFrameChange += _frameDuration;
				_currentFrameIndex = (_currentFrameIndex + 1) % _frameCount;
				UpdateDisplay();
			}
		}

		#endregion





		#region Public Functions

		public void SetAsset(Asset asset, SyncAnimationPhase sync, bool play = true)
		{
			if (asset == null)
			{
				Debug.LogError("DecorationMeshRenderer cannot be initialzed with a null asset.");
				// A null asset falls back to the first default decoration, after logging.
				asset = DefaultAssets.Instance.Decorations[0];
			}


			Decoration decoration = null;
			AnimationStates stateType = AnimationStates.Idle;
			switch (asset)
			{
				case Decoration d:
					decoration = d;
					break;

				case Character c:
					// A character shows its first non-empty state. If it has none, the renderer is
					// disabled and keeps its previous frames.
					if (c.GetFirstNonemptyState(out decoration, out stateType))
					{
						break;
					}
					else
					{
						enabled = false;
						return;
					}

				default:
					Debug.LogError("Asset type not supported by DecorationMeshRenderer: " + asset.GetType().Name);
					decoration = DefaultAssets.Instance.Decorations[0];
					break;
			}

			SetDecoration(decoration, asset.InternalId, stateType, sync, play);
		}

		public void SetDecoration(Decoration decoration, int rootAssetId, AnimationStates stateType, SyncAnimationPhase sync, bool play = true)
		{
			if (rootAssetId == 0)
			{
				// A zero ID is replaced with a random one from 10000 to 99999, since Random.Range
				// excludes the integer maximum.
				rootAssetId = UnityEngine.Random.Range(10000, 100000);
			}

			_sync = sync;
			_frameCount = decoration.Frames.Length;
			// A single-frame decoration gets 0.22222222 fps, which is a duration of about 4.5
			// seconds.
			_fps = _frameCount == 1 ? 0.22222222f : decoration.FPS;
			_frames.Clear();
			_frames.Capacity = _frameCount;

			for (int i = 0; i < _frameCount; i++)
			{
				_frames.Add(new FrameWrapper(decoration.Frames[i], rootAssetId, stateType, (byte)i));
			}

			_frameDuration = 1f / _fps;

			TrySyncAnimationPhase();
			UpdateDisplay();
			enabled = play;
		}

		private void TrySyncAnimationPhase()
		{
			if (_sync == SyncAnimationPhase.ON)
			{
				// The frame is derived from the global fixed time, so renderers with the same fps
				// share a phase. For example, a time of 10.3 at 8 fps gives a shift of 82, a last
				// change at 10.25, and frame 2 of 4.
				int syncedFrameShift = Mathf.FloorToInt(_unityTime.fixedTime * _fps);
				_timeOfLastFrameChange = syncedFrameShift * _frameDuration;
				_currentFrameIndex = syncedFrameShift % _frameCount;
			}
			else
			{
				// Without sync, the animation restarts at frame 0 from now.
				_timeOfLastFrameChange = _unityTime.fixedTime;
				_currentFrameIndex = 0;
			}
		}

		public void SetToFirstFrame()
		{
			_timeOfLastFrameChange = _unityTime.fixedTime;
			_currentFrameIndex = 0;
			UpdateDisplay();
		}

		public void SetToFirstFrameOnFixedUpdate()
		{
			//* Ensures a frame change on first fixed update
			_timeOfLastFrameChange = _unityTime.fixedTime - _frameDuration;
			// With the last frame selected, that forced change wraps to frame 0. The display
			// itself is not updated here.
			_currentFrameIndex = _frameCount - 1;
		}

		public void UpdateDisplay()
		{
			var frame = _frames[_currentFrameIndex];
			// A stored mesh is reused only while its Mesh still exists, because MeshCache destroys
			// meshes on expiry.
			bool hasCachedMesh = frame.cachedMesh != null && frame.cachedMesh.SharedMesh != null;

			if (!hasCachedMesh)
			{
				frame.cachedMesh = MeshCache.Instance.Get(frame.frame);
				_frames[_currentFrameIndex] = frame;
			}

			int instanceId = GetInstanceID();
			// The old mesh is unregistered before the new one is registered. If both are the same
			// mesh, the count drops to zero and goes back to one, and CheckIsExpired stays false
			// because it needs a zero count.
			CurrentCachedMesh?.UnregisterVisibleRendererReference(instanceId, _unityTime.fixedTime);
			frame.cachedMesh?.RegisterVisbleRendererReference(instanceId);

			CurrentCachedMesh = frame.cachedMesh;
			_meshFilter.sharedMesh = frame.cachedMesh.SharedMesh;

			OnMeshSet?.Invoke(frame.cachedMesh);
		}

		#endregion
	}
}
