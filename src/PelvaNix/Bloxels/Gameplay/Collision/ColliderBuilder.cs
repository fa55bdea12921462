/*
 * Turns a grid of block color bytes into closed outlines, one Vector2 array per island of nonzero
 * blocks. Generate copies the bytes into an occupancy grid padded with an empty one-cell border.
 * FindNextIsland then scans that grid, and for each unclaimed solid cell FindVertexPath walks the
 * island's boundary corner to corner, testing each step with NextVertexIsValid. During the walk,
 * vertical edge steps flag the leftmost and rightmost cell of each row, and the scan fills between
 * those flags so the rest of the island is skipped. Every grid and the path buffer are instance
 * state reused by each call on the one shared instance.
 */
using System;
using System.Collections.Generic;
using PelvaNix.Utilities;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay.Collision
{
	public sealed class ColliderBuilder
	{
		#region Singleton
		private static ColliderBuilder _Instance;

		/// <summary>
		/// Created on first access; every caller then shares the same buffers.
		/// </summary>
		public static ColliderBuilder Instance {
			get {
				if (_Instance == null) {
					_Instance = new ColliderBuilder();
				}
				return _Instance;
			}
		}

		private ColliderBuilder() {
			Debug.LogWarning("TODO: MDA: max size shouldn't be a 'magic number'. " +
			                 "Also, could pass frame bounds to this on Generate to reduce iterations.");
			_maxGridSize = MAX_SIZE;
			// Two extra cells per axis make an empty border, so the tracer can read one cell past
			// any edge block without leaving the arrays; 13 blocks become a 15x15 grid.
			_maxPaddedGridSize = _maxGridSize + 2;
			_currentCheckedSpaces = new bool[_maxPaddedGridSize, _maxPaddedGridSize];
			_currentOccupiedSpaces = new bool[_maxPaddedGridSize, _maxPaddedGridSize];
			_checkedRowStartPoints = new bool[_maxPaddedGridSize, _maxPaddedGridSize];
			_checkedRowEndPoints = new bool[_maxPaddedGridSize, _maxPaddedGridSize];
			// Holds one outline's corners before they are copied out, sized for every vertex of
			// the padded grid, 15x15 = 225.
			_pathBuffer = new Vector2[_maxPaddedGridSize * _maxPaddedGridSize];
		}
		#endregion
		
		#region Consts
		private const int MAX_SIZE = 13;
		/// <summary>
		/// Maps grid units so a 13-block span is one unit: one block side is 1/13, about 0.077.
		/// </summary>
		private const float _TileScaleMultiplier = 1f / MAX_SIZE;
		#endregion
		
		#region Vars
		private int _maxGridSize;
		private int _maxPaddedGridSize;
		private int _currentWidth;
		private int _currentHeight;
		private int _currentPaddedWidth;
		private int _currentPaddedHeight;
		
		private bool[,] _currentCheckedSpaces;
		private bool[,] _currentOccupiedSpaces;
		
		//for edge tracing - used/reused per island
		private bool[,] _checkedRowStartPoints;
		private bool[,] _checkedRowEndPoints;
		private List<Vector2[]> _pathList;
		private Vector2[] _pathBuffer;
		private int _pathVertexCount;
		//For tracing & iterative store...
		private IntPoint2D _startingVertex;
		private IntPoint2D _currentVertex;
		private IntPoint2D _nextVertex;
		private int _originalDirection;
		private int _currentDirection;
		
		//Magic values for tracing
		private IntPoint2D[] _vertexOffsetsForDirection = new IntPoint2D[] {
			new IntPoint2D(-1,0),
			new IntPoint2D(0,1),
			new IntPoint2D(1,0),
			new IntPoint2D(0,-1)
		};
		/// <summary>
		/// Cell on the walker's left for a step in each direction; vertex (x,y) is the lower-left
		/// corner of cell (x,y), so stepping up from it the left cell is (x-1,y).
		/// </summary>
		private IntPoint2D[] _leftBlockOffsetsForDirection = new IntPoint2D[] {
			new IntPoint2D(-1, -1),
			new IntPoint2D(-1, 0),
			new IntPoint2D(0, 0),
			new IntPoint2D(0, -1)
		};
		/// <summary>
		/// Cell on the walker's right; stepping up from (x,y) that is cell (x,y) itself.
		/// </summary>
		private IntPoint2D[] _rightBlockOffsetsForDirection = new IntPoint2D[] {
			new IntPoint2D(-1, 0),
			new IntPoint2D(0, 0),
			new IntPoint2D(0, -1),
			new IntPoint2D(-1, -1)
		};
		#endregion
		
		#region public functions
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		public List<Vector2[]> Generate(byte[] blockColors, int width, int height) {
			if (blockColors == null) {
				throw new NullReferenceException("Can't generate collider shape with null block colors array.");
			}
			// A new list each call, so lists returned earlier are not changed by later calls.
			_pathList = new List<Vector2[]>(1);
			_currentWidth = width;
			_currentHeight = height;
			_currentPaddedWidth = _currentWidth + 2;
			_currentPaddedHeight = _currentHeight + 2;
			
			// The whole grid is cleared, not just width*height, so border cells and cells left
			// from a larger earlier grid read as empty.
			Array.Clear(_currentOccupiedSpaces, 0, _currentOccupiedSpaces.Length);
			for (int i = 0, blockIndex = 0; i < _currentHeight; i++) {
				for (int j = 0; j < _currentWidth; j++) {
					// Shifted by one into the padded grid: block (0,0) lands at [1,1].
					_currentOccupiedSpaces[j + 1, i + 1] = blockColors[blockIndex] != 0;
					blockIndex++;
				}
			}
			
			FindNextIsland();
			return _pathList;
		}
		#endregion
		
		#region private functions
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		private void FindNextIsland() {
			int numElements = _maxPaddedGridSize * _maxPaddedGridSize;
			Array.Clear(_currentCheckedSpaces, 0, numElements);
			Array.Clear(_checkedRowStartPoints, 0, numElements);
			Array.Clear(_checkedRowEndPoints, 0, numElements);
			
            // Bottom row first, left to right, so the first unclaimed solid cell of an island is
            // found before any other of its cells, and its lower-left corner starts the trace.
            for (int i = 1; i < _currentPaddedHeight - 1; i++) {
                for (int j = 1; j < _currentPaddedWidth - 1; j++) {
                    if (_currentOccupiedSpaces[j, i] && !_currentCheckedSpaces[j, i]) {
                        _startingVertex.x = j; _startingVertex.y = i;
                        if (FindVertexPath()) {
                        	Vector2[] path = new Vector2[_pathVertexCount];
                        	// Copied out because the next island overwrites the shared buffer.
                        	Array.Copy(_pathBuffer, path, _pathVertexCount);
                            _pathList.Add(path);
                            // Each row with a start flag is marked checked from that cell
                            // rightward through the next end flag, e.g. start at x=2 and end at
                            // x=5 marks 2 to 5; x advances inside the while, so the scan resumes
                            // after the end cell.
                            for (int y = 1; y < _currentPaddedHeight - 1; y++) {
                                for (int x = 1; x < _currentPaddedWidth - 1; x++) {
                                    if (_checkedRowStartPoints[x, y]) {
	                                    while(!_checkedRowEndPoints[x, y]) {
	                                    	_currentCheckedSpaces[x, y] = true;
	                                    	x++;
	                                    }
										_currentCheckedSpaces[x, y] = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
		}
	    
	    [Il2CppSetOption(Option.NullChecks, false)]
	    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
	    private bool FindVertexPath() {
	    	_pathVertexCount = 0;
	    	_currentVertex.x = _startingVertex.x; 
	    	_currentVertex.y = _startingVertex.y;
	    	// Starting at direction 0 means the first step, up the start cell's left edge, counts
	    	// as a turn, so the start corner is recorded.
	    	_originalDirection = 0;
	    	_currentDirection = 0;
	    	
	    	do {
	    		// Each step tries a left turn, then straight, then a right turn; turning back is
	    		// never tried.
	    		_currentDirection = (_originalDirection + 3) % 4; //backtrack 90* CCW
		    	for (int i = 0; i < 3; i++) { //trace around vertices CW or bail out
		    		if(NextVertexIsValid()) {
		    			// Only corners are kept: a vertex is recorded when the step leaving it
		    			// changes direction, so a straight run of edges adds no points between its
		    			// ends.
		    			if (_currentDirection != _originalDirection) {
							_pathBuffer[_pathVertexCount++] = 
								new Vector2((_currentVertex.x - 1.5f) * _TileScaleMultiplier,
									(_currentVertex.y - 1.5f) * _TileScaleMultiplier);
				    		_originalDirection = _currentDirection;
						}
		    			_currentVertex.x = _nextVertex.x;
						_currentVertex.y = _nextVertex.y;
		    			break;
		    		}
		    		else {
		    			_currentDirection = (_currentDirection + 1) % 4; //rotate 90* CW
		    		}
				}
	    	} while(_startingVertex.x != _currentVertex.x || _startingVertex.y != _currentVertex.y);
	    	return true;
	    }
		
		[Il2CppSetOption(Option.NullChecks, false)]
		[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
		private bool NextVertexIsValid() {
			IntPoint2D leftBlockOffset = _leftBlockOffsetsForDirection[_currentDirection];
			IntPoint2D leftBlock = _currentVertex + leftBlockOffset;
			IntPoint2D rightBlockOffset = _rightBlockOffsetsForDirection[_currentDirection];
			IntPoint2D rightBlock = _currentVertex + rightBlockOffset;
			
			// A step is an outline edge only when its right cell is solid and its left cell empty.
			if(!_currentOccupiedSpaces[leftBlock.x, leftBlock.y]
			   && _currentOccupiedSpaces[rightBlock.x, rightBlock.y]) {
				// An upward edge (1) has its solid cell to the right, the leftmost cell of a run
				// in that row; a downward edge (3) has it to the left, the rightmost. These flags
				// bound the fill in FindNextIsland.
				_checkedRowStartPoints[rightBlock.x, rightBlock.y] |= _currentDirection == 1;
				_checkedRowEndPoints[rightBlock.x, rightBlock.y] |= _currentDirection == 3;
				_nextVertex = _currentVertex + _vertexOffsetsForDirection[_currentDirection];
				return true;
			}
			
			return false;
		}
		#endregion
	}
}
