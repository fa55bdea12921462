using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.Editor2
{
	/// <summary>
	/// The end of a gesture, the selection's drop and stamp, triggers and capture: each change to
	/// the game goes through the undo buffer and is committed as one undo step.
	/// </summary>
	public sealed partial class GameEditorController
	{
		/// <summary>
		/// Ends the gesture begun in NotifyPointerDown: the cells painted since then become one
		/// undo step, a start-position drag sets the hero's start, a move adds its offset to the
		/// selection's total.
		/// </summary>
		public void NotifyPointerUp(PointerEventData eventData)
		{
			GetLocationInGameMap(eventData.position, out var localPos, out var location);

			switch (_state.interactionType)
			{
				case InteractionType.BlockColor:
				case InteractionType.Asset:
					_undoRedo.TryRegisterBlockCommand(SetBlockAndTile);
					break;

				case InteractionType.Midground:
					_undoRedo.TryRegisterMidgroundCommand(SetMidgroundAndTile);
					break;

				case InteractionType.StartPosition:
					_state.game.playerStartCoordinate = location;
					_startPosMover.HandlePointerUp(localPos, location);
					_state.interactionType = _state.previousInteractionType;
					break;

				case InteractionType.Move:
				case InteractionType.MidgroundMove:
					if (_state.SelectionActive)
					{
						_selectionMover.HandlePointerUp(localPos, location);
						_state.moveTotalDelta += location - _state.moveSelectionStartLocation;
						_startPosMover.RestoreTrackedParent();
						_startPosMover.gameObject.SetActive(true);
						_selectionContextTools.HandleSelectionPointerUp();
					}
					break;

				case InteractionType.Marquee:
				case InteractionType.MidgroundMarquee:
					if (_state.SelectionActive)
					{
						_selectionContextTools.HandleSelectionPointerUp();
					}
					break;
			}

			_state.locationsTouchedByCurrentGesture.Clear();
		}

		/// <summary>
		/// Puts the selection down where it was moved to (one undo step) and ends it. A selection
		/// that was not moved goes back to the map as it was.
		/// </summary>
		private void DropAndClearSelection()
		{
			if (!_state.SelectionActive)
			{
				return;
			}

			if (_state.moveTotalDelta == new IntPoint2D(0, 0))
			{
				foreach (var selected in _state.selectedBlocks)
				{
					_tileLoader.UpdateTileDataAtLocation(selected.Key, selected.Value);
				}
				foreach (var selected in _state.selectedMidgrounds)
				{
					_tileLoader.UpdateMidgroundTileDataAtLocation(selected.Key, selected.Value);
				}
			}
			else
			{
				var blocks = new Dictionary<IntPoint2D, Block>();
				foreach (var location in _state.selectedBlocks.Keys) { blocks[location] = null; }
				PlaceSelectedBlocks(blocks);
				CommitBlocks(blocks);

				var midgrounds = new Dictionary<IntPoint2D, MidgroundTile>();
				foreach (var location in _state.selectedMidgrounds.Keys) { midgrounds[location] = null; }
				PlaceSelectedMidgrounds(midgrounds);
				CommitMidgrounds(midgrounds);
			}

			_state.moveTotalDelta = new IntPoint2D(0, 0);
			SetSelection(null);
			_miniMap.UpdateMapVisuals(_state.game, SpriteProvider.Instance.SpawnGameMapSprite);
		}

		/// <summary>
		/// Copies the selected blocks onto the map where the selection now is (one undo step); the
		/// selection stays, to be moved and stamped again.
		/// </summary>
		private void StampBlocksFromSelection()
		{
			var blocks = new Dictionary<IntPoint2D, Block>();
			PlaceSelectedBlocks(blocks);
			CommitBlocks(blocks);
			_miniMap.UpdateMapVisuals(_state.game, SpriteProvider.Instance.SpawnGameMapSprite);
		}

		private void StampMidgroundsFromSelection()
		{
			var midgrounds = new Dictionary<IntPoint2D, MidgroundTile>();
			PlaceSelectedMidgrounds(midgrounds);
			CommitMidgrounds(midgrounds);
		}

		/// <summary>
		/// Gives the block under the cell the active trigger tool's trigger (or opens the one it
		/// has) in its popup; saving the popup commits the block as one undo step.
		/// </summary>
		private void SetTriggerAtLocationWithCurrentTool(IntPoint2D location)
		{
			if (_state.activeTriggerTool == null || !_state.game.Blocks.TryGetValue(location, out var block))
			{
				return;
			}

			var clonedBlock = block.Clone();
			if (clonedBlock.triggerData == null || clonedBlock.triggerData.triggerType != _state.activeTriggerTool.TriggerType)
			{
				clonedBlock.triggerData = _state.activeTriggerTool.DefaultData?.Clone();
			}

			_configPopupController.TryOpenPopupForTrigger(_state,
				new ConfigPopupTransitionData(clonedBlock, location, _camera),
				new ConfigTransitionListener(null, null),
				() =>
				{
					CommitBlocks(new Dictionary<IntPoint2D, Block> { { location, clonedBlock } });
					if (clonedBlock.triggerData is ChangeMusicTriggerData musicTrigger)
					{
						UpdateMusicListAndDownload(musicTrigger.Params.musicChoice);
					}
				});
		}

		/// <summary>
		/// The captured board becomes the room under the camera (one undo step): each colour a
		/// block as the hot bar's colour tool would paint it, blank cells cleared.
		/// </summary>
		public void OnCaptureComplete()
		{
			var colors = new byte[169];
			CaptureManager.CopyLatestColors(colors);

			var roomOrigin = CameraTransform.localPosition.FloorToPoint().ClampInclusiveMax(0, 0, 168, 168).SnapToGridBottomLeft(13);
			var blocks = new Dictionary<IntPoint2D, Block>();
			for (int y = 0; y < 13; y++)
			{
				for (int x = 0; x < 13; x++)
				{
					var color = (BlockColor)colors[y * 13 + x];
					Block block = null;
					if (color != BlockColor.Blank)
					{
						var configType = _hotBar.ColorTools.Colors.TryGetValue(color, out var tool) ? tool.ConfigType : ConfigData.Type.None;
						var configData = configType != ConfigData.Type.None
							? ConfigData.Create(color, configType, color == BlockColor.Pink ? _state.game.AssetData.character : null)
							: null;
						block = new Block((byte)color, DefaultAssets.Instance.Decorations[(byte)color], configData, null);
					}
					blocks[roomOrigin + new IntPoint2D(x, y)] = block;
				}
			}

			CommitBlocks(blocks);
			_miniMap.UpdateMapVisuals(_state.game, SpriteProvider.Instance.SpawnGameMapSprite);
		}

		private void PlaceSelectedBlocks(Dictionary<IntPoint2D, Block> blocks)
		{
			foreach (var selected in _state.selectedBlocks)
			{
				var target = selected.Key + _state.moveTotalDelta;
				if (target.x >= 0 && target.y >= 0 && target.x <= 168 && target.y <= 168)
				{
					blocks[target] = selected.Value.Clone();
				}
			}
		}

		private void PlaceSelectedMidgrounds(Dictionary<IntPoint2D, MidgroundTile> midgrounds)
		{
			foreach (var selected in _state.selectedMidgrounds)
			{
				var target = selected.Key + _state.moveTotalDelta;
				if (target.x >= 0 && target.y >= 0 && target.x <= 168 && target.y <= 168)
				{
					midgrounds[target] = selected.Value.Clone();
				}
			}
		}

		/// <summary>
		/// Sets every cell to its new block (null clears it) and registers the changes as one undo
		/// step; the before of each cell is read before any is changed.
		/// </summary>
		private void CommitBlocks(Dictionary<IntPoint2D, Block> blocks)
		{
			foreach (var change in blocks)
			{
				_state.game.Blocks.TryGetValue(change.Key, out var before);
				_undoRedo.RegisterBlockChange(change.Key, before, change.Value);
			}
			foreach (var change in blocks)
			{
				SetBlockAndTile(change.Key, change.Value);
			}
			_undoRedo.TryRegisterBlockCommand(SetBlockAndTile);
		}

		private void CommitMidgrounds(Dictionary<IntPoint2D, MidgroundTile> midgrounds)
		{
			foreach (var change in midgrounds)
			{
				_state.game.Midground.TryGetValue(change.Key, out var before);
				_undoRedo.RegisterMidgroundChange(change.Key, before, change.Value);
			}
			foreach (var change in midgrounds)
			{
				SetMidgroundAndTile(change.Key, change.Value);
			}
			_undoRedo.TryRegisterMidgroundCommand(SetMidgroundAndTile);
		}

		/// <summary>
		/// The undo steps' action: the game's cell and, when it changed, its tile take the block
		/// (null clears both).
		/// </summary>
		private bool SetBlockAndTile(IntPoint2D location, Block block)
		{
			bool changed = _state.game.SetBlockAtLocation(location, block);
			if (changed)
			{
				_tileLoader.UpdateTileDataAtLocation(location, block);
			}
			return changed;
		}

		private bool SetMidgroundAndTile(IntPoint2D location, MidgroundTile tile)
		{
			bool changed = _state.game.SetMidgroundAtLocation(location, tile);
			if (changed)
			{
				_tileLoader.UpdateMidgroundTileDataAtLocation(location, tile);
			}
			return changed;
		}
	}
}
