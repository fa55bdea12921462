/*
 * Builds a flat Unity mesh with one unit quad per nonzero byte of a block grid, textured from a
 * palette strip in which each color byte selects its own tile. BuildFromByteData clears the shared
 * lists, SetFaceData appends four vertices, two triangles and four UVs per block, and BuildMesh
 * copies the lists into a new Mesh. UV rectangles are computed once in the constructor and looked
 * up by color byte.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PelvaNix.Utilities;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Rendering
{
	/// <summary>
	/// Creates a mesh from a given Bloxels bit map.
	/// </summary>
	public class MeshBuilder2D {
		#region Instance
		private static MeshBuilder2D _instance;
		
		/// <summary>
		/// Created on first access; all callers share its lists.
		/// </summary>
		public static MeshBuilder2D Instance {
			get { return GetInstance(); }
		}

		private MeshBuilder2D() {
			_vertices = new List<Vector3>(VERTEX_BUFFER_STARTING_CAPACITY);
			_triangles = new List<int>(TRIANGLE_BUFFER_STARTING_CAPACITY);
			_uvs = new List<Vector2>(UVBUFFER_BUFFER_STARTING_CAPACITY);
			// Entry i holds the inset UV rectangle of palette tile i.
			_uvOffsetLUT = new UvRect[256*256];
			for (int i = 0; i < _uvOffsetLUT.Length; i++) {
				// Tiles sit side by side along u, each 1/256 wide and 1/256 tall at the bottom of
				// the texture, shrunk by 1.5/1024 on every side: for color 3, u runs from about
				// 0.01318 to 0.01416 and v from 0.00146 to 0.00244.
				_uvOffsetLUT[i] = new UvRect(i * TEX_TILE_SIZE + TEX_TILE_INSET, TEX_TILE_INSET, (i + 1) * TEX_TILE_SIZE - TEX_TILE_INSET, TEX_TILE_SIZE - TEX_TILE_INSET);
			}
		}
		
		private void InitializeReusableQuadMeshes() {
			UvRect uvOffsets = _uvOffsetLUT[0];
			SetFaceData(-0.5f, -0.5f, 0, ref uvOffsets);
			int lutLength = 256 * 256;
			_uvQuadMeshLUT = new Mesh[lutLength];
			for (int i = 0; i < lutLength; i++) {
				uvOffsets = _uvOffsetLUT[i];
				_uvs[0] = uvOffsets.bottomRight;
				_uvs[1] = uvOffsets.topRight;
				_uvs[2] = uvOffsets.topLeft;
				_uvs[3] = uvOffsets.bottomLeft;
				_uvQuadMeshLUT[i] = BuildMesh();
			}
			Clear();
		}

		private static MeshBuilder2D GetInstance() {
			if (_instance == null) {
				_instance = new MeshBuilder2D();
			}
			return _instance;
		}
		#endregion Instance
		
		#region Static vars
		private const int VERTEX_BUFFER_STARTING_CAPACITY = 676; //26x26 bloxels
		private const int TRIANGLE_BUFFER_STARTING_CAPACITY = 1014; //13x13 bloxels, 6 indices each
		private const int UVBUFFER_BUFFER_STARTING_CAPACITY = 676; //26x26 bloxels
		#endregion
		
		#region Types
		private struct UvRect
		{
			public Vector2 topLeft;
			public Vector2 topRight;
			public Vector2 bottomRight;
			public Vector2 bottomLeft;

			public UvRect(float xMin, float yMin, float xMax, float yMax)
			{
				this.topLeft = new Vector2(xMin, yMax);
				this.topRight = new Vector2(xMax, yMax);
				this.bottomRight = new Vector2(xMax, yMin);
				this.bottomLeft = new Vector2(xMin, yMin);
			}

			public override string ToString()
			{
				return $"{nameof(topLeft)}:{topLeft}, {nameof(topRight)}:{topRight}, {nameof(bottomRight)}:{bottomRight}, {nameof(bottomLeft)}:{bottomLeft}";
			}
		}
		#endregion

		#region Instance vars
		private readonly List<Vector3> _vertices;
		private readonly List<int> _triangles;
		private readonly List<Vector2> _uvs;
		private UvRect[] _uvOffsetLUT;
		private Mesh[] _uvQuadMeshLUT;

		/// <summary>
		/// Tracks the number of vertices added so SetFaceData can index the quad it just appended;
		/// reset only by Clear.
		/// </summary>
		private int _vertexCount;
		#endregion
		
		#region public functions
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public Mesh BuildFromByteData(byte[] data, int width, int height, Vector3 vertexOffset) {
			if (data == null) {
				throw new System.NullReferenceException("Can't generate mesh from null byte array.");
			}
			// The lists are shared across calls, so the previous mesh's data is dropped first.
			Clear();
			
			for (int i = 0, dataIndex = 0; i < height; i++) {
				for (int j = 0; j < width; j++, dataIndex++) {
					byte colorIndex = data[dataIndex];
					if (colorIndex != 0) {
						UvRect uvOffsets = _uvOffsetLUT[colorIndex];
						SetFaceData(j + vertexOffset.x, i + vertexOffset.y, vertexOffset.z, ref uvOffsets);
					}
				}
			}
			return BuildMesh();
		}
		#endregion

		#region private functions
		private const int PALETTE_TEXTURE_INDEX_SPAN = 256;
		private const float TEX_TILE_SIZE = 1f / PALETTE_TEXTURE_INDEX_SPAN;
		/// <summary>
		/// The inset keeps each tile's UVs away from its edges so samples stay off the neighboring
		/// tiles' texels.
		/// </summary>
		private const float TEX_TILE_INSET = 1.5f / 1024f;
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void SetFaceData(float xMin, float yMin, float z, ref UvRect uvOffsets) {
			// Corners go bottom-left, top-left, top-right, bottom-right.
			_vertices.Add(new Vector3(xMin, yMin, z));
			_vertices.Add(new Vector3(xMin, yMin + 1, z));
			_vertices.Add(new Vector3(xMin + 1, yMin + 1, z));
			_vertices.Add(new Vector3(xMin + 1, yMin, z));
			
			_vertexCount += 4;
			// Triangles (0,1,2) and (0,2,3) of this quad, offset past earlier quads; both wind
			// clockwise when seen from -z looking toward +z.
			_triangles.Add(_vertexCount - 4);
			_triangles.Add(_vertexCount - 3);
			_triangles.Add(_vertexCount - 2);
			_triangles.Add(_vertexCount - 4);
			_triangles.Add(_vertexCount - 2);
			_triangles.Add(_vertexCount - 1);
			
			// Corners at x-min take the rectangle's right side and corners at x-max its left, so u
			// runs opposite to x across the quad.
			_uvs.Add(uvOffsets.bottomRight);
			_uvs.Add(uvOffsets.topRight);
			_uvs.Add(uvOffsets.topLeft);
			_uvs.Add(uvOffsets.bottomLeft);
		}

		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		Mesh BuildMesh() {
			// A new Mesh every call; the list contents are copied into it, so clearing the lists
			// later leaves this mesh intact.
			Mesh generatedMesh = new Mesh {subMeshCount = 1};
			generatedMesh.SetVertices(_vertices);
			generatedMesh.SetTriangles(_triangles, 0);
			generatedMesh.SetUVs(0, _uvs);
			generatedMesh.RecalculateNormals();
			return generatedMesh;
		}
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		void Clear() {
			_vertexCount = 0;
			_vertices.Clear();
			_triangles.Clear();
			_uvs.Clear();
		}
		#endregion 
	}
}
