/*
 * Shares built meshes among frames and frees them once no renderer has shown them for Lifetime
 * seconds. Get looks a frame up by global ID first. On a miss it compares raw texture data through
 * _renderDataMapping, so frames with identical pixels reuse one CachedMesh, and only then builds a
 * new mesh. Renderers register and unregister their instance IDs on a CachedMesh, and the last one
 * to leave sets an expiry time. ManagedFixedUpdate then drops expired entries from both
 * dictionaries and destroys their meshes.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using static PelvaNix.Bloxels.DataStructures.Character;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using PelvaNix.Utilities.Variables;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
	public sealed class MeshCache : SingletonComponent<MeshCache>, IFixedUpdate
	{
		[Header("Depencencies")]
		[SerializeField] private HashSetIFixedUpdate _fixedUpdateGroup;
		[SerializeField] private ByteArray _frameByteBuffer;

		private UnityTimeCache _unityTime;
		private const int initialSize = 128;
		private Dictionary<FrameID, CachedMesh> _primaryCache; //Maps frame IDs to their CachedMesh
		private Dictionary<Frame, CachedMesh> _renderDataMapping; //Maps frames with matching render data to a shared CachedMesh

		public HashSetIFixedUpdate FixedUpdateGroup => _fixedUpdateGroup;



		public sealed class CachedMesh
		{
			private float _expirationTime;
			private readonly HashSet<int> _visibleRendererInstanceIds = new HashSet<int>();
			public readonly Frame frame;
			public List<Vector2[]> colliderPaths;
			/// <summary>
			/// This mirrors the set's count and is read by CheckIsExpired.
			/// </summary>
			private int _visibleRendererCount;

			public Mesh SharedMesh { get; private set; }
			/// <summary>
			/// Lists every frame ID under which this mesh sits in the primary cache, so that expiry
			/// can remove all of them.
			/// </summary>
			public readonly List<FrameID> cachedReferences = new List<FrameID>(4);
			public const float Lifetime = 5f;

			public static CachedMesh GetOrAdd(Dictionary<FrameID, CachedMesh> primaryCache, Dictionary<Frame, CachedMesh> renderDataMapping, Frame frame, byte[] buffer)
			{
				//Check primary cache first
				if (primaryCache.TryGetValue(frame.globalId, out var cachedMesh))
				{
					return cachedMesh;
				}

				//Primary cache miss - need to cache the render data hash (or get the existing cached hash):
				frame.CacheRenderDataHashIfNeeded(buffer);

				//Check render mapping:
				if (renderDataMapping.TryGetValue(frame, out cachedMesh))
				{
					//Found existing CachedMesh with matching render data. Add To primary cache too
					primaryCache.Add(frame.globalId, cachedMesh);
					// A second frame ID now aliases the existing mesh.
					cachedMesh.cachedReferences.Add(frame.globalId);
				}
				else
				{
					//Render Data mapping miss (meaning it's not already cached, so we create and cache a new one
					cachedMesh = new CachedMesh(frame, buffer);
					renderDataMapping.Add(frame, cachedMesh);
					primaryCache.Add(frame.globalId, cachedMesh);
					cachedMesh.cachedReferences.Add(frame.globalId);
				}

				return cachedMesh;
			}

			private CachedMesh(Frame frame, byte[] _buffer)
			{
				this.frame = frame;
				frame.GetRawTextureData(_buffer);
				// The mesh origin is offset by the pivot. For example, a 16x16 frame with pivotX
				// 0.5 and pivotY 0 gives an offset of (-8, -16).
				SharedMesh = MeshBuilder2D.Instance.BuildFromByteData(_buffer, frame.width, frame.height, new Vector2(-frame.pivotX * frame.width, ((1f - frame.pivotY) * -frame.height)));
			}

			public void RegisterVisbleRendererReference(int instanceId)
			{
				_visibleRendererInstanceIds.Add(instanceId);
				_visibleRendererCount = _visibleRendererInstanceIds.Count;
			}

			public void UnregisterVisibleRendererReference(int instanceId, float currentTime)
			{
				// The expiry time is reset only when the ID was actually registered, so
				// unregistering twice, as OnDisable followed by OnDestroy does, does not extend
				// it.
				if (_visibleRendererInstanceIds.Remove(instanceId))
				{
					_visibleRendererCount = _visibleRendererInstanceIds.Count;
					if (_visibleRendererCount == 0)
					{
						// A later registration does not clear this time, but it does raise the
						// count, which blocks expiry.
						_expirationTime = currentTime + Lifetime;
					}
				}
			}

			public bool CheckIsExpired(float currentTime)
			{
				return _visibleRendererCount == 0 && currentTime > _expirationTime;
			}

			public void ReleaseResources()
			{
				Destroy(SharedMesh);
				colliderPaths = null;
				_visibleRendererInstanceIds.Clear();
				_visibleRendererCount = 0;
				// The frame's render-data hash is cleared, so a later lookup computes it again.
				frame.ClearRenderDataHash();
			}
		}





		protected override void AwakeInit()
		{
			_unityTime = UnityTimeCache.Instance;
			_primaryCache = new Dictionary<FrameID, CachedMesh>(initialSize);
			// Equality compares raw texture data. GetOrAdd caches the frame's render-data hash
			// before any lookup in this dictionary.
			_renderDataMapping = new Dictionary<Frame, CachedMesh>(initialSize, new FrameRenderComparer());
		}

		private sealed class FrameRenderComparer : IEqualityComparer<Frame>
		{
			public bool Equals(Frame f1, Frame f2) => f1.CompareRawTextureDataUnsafe(f2);
			public int GetHashCode(Frame frame) => frame.GetHashCode();
		}

		private void OnEnable()
		{
			_fixedUpdateGroup.Values.Add(this);
		}

		private void OnDisable()
		{
			_fixedUpdateGroup.Values.Remove(this);
		}

		/// <summary>
		/// Expired meshes are collected first because a dictionary cannot be changed while it is
		/// being enumerated.
		/// </summary>
		private readonly List<CachedMesh> _expiredMeshes = new List<CachedMesh>();
		public void ManagedFixedUpdate()
		{
			float curTime = _unityTime.fixedTime;
			// Each CachedMesh appears once here, whereas the primary cache may hold it under
			// several IDs.
			foreach (var cache in _renderDataMapping)
			{
				var cachedMesh = cache.Value;
				if (cachedMesh.CheckIsExpired(curTime))
					_expiredMeshes.Add(cachedMesh);
			}

			if (_expiredMeshes.Count > 0)
			{
				foreach (var cachedMesh in _expiredMeshes)
				{
					// The entry is removed while the frame's render-data hash is still set, and
					// ReleaseResources clears the hash afterwards.
					_renderDataMapping.Remove(cachedMesh.frame);
					foreach (var id in cachedMesh.cachedReferences)
					{
						_primaryCache.Remove(id);
					}

					cachedMesh.ReleaseResources();
				}
				_expiredMeshes.Clear();
			}
		}

		public CachedMesh Get(Frame frame) => CachedMesh.GetOrAdd(_primaryCache, _renderDataMapping, frame, _frameByteBuffer);

		private void OnDestroy()
		{
			// A MeshCache that is not the current singleton leaves its meshes and Instance
			// untouched.
			if (Instance != null && Instance.GetInstanceID() != GetInstanceID())
			{
				return;
			}

			DestroyAllMeshes();
			Instance = null;
		}

		public void DestroyAllMeshes()
		{
			foreach (var cache in _renderDataMapping)
			{
				Destroy(cache.Value.SharedMesh);
			}
			_primaryCache.Clear();
			_renderDataMapping.Clear();
			_expiredMeshes.Clear();
		}
	}
}
