/*
 * Records grid edits as undoable steps for an UndoRedo history. Block and midground edits are
 * collected per cell in two buffers through the Register*Change methods. A TryRegister*Command
 * call then closes the step: it copies the buffer into one command and empties it. Each command
 * applies its edits through a setter delegate supplied by the caller: Execute writes every cell's
 * after value and UnExecute writes its before value. Selection commands pair a midground command
 * with a selection callback. Undo and Redo only reach commands already registered, so buffered
 * edits must be flushed first.
 */
using System;
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Utilities;
using PelvaNix.UI;


namespace PelvaNix.Bloxels.Editor2
{
	/// <summary>
	/// Turns a set of midground cells into a selection. Execute reports the command's cells as the
	/// selection, then applies the after tiles. UnExecute clears the selection, then restores the
	/// before tiles.
	/// </summary>
	public sealed class MidgroundSelectionCreateCommand : ICommand
	{
		SetMidgroundsCommand _clearSelectedLocationsCommand;
		Action<List<IntPoint2D>> _setSelectionAction;

		public MidgroundSelectionCreateCommand(
			SetMidgroundsCommand clearSelectedLocationsCommand,
			Action<List<IntPoint2D>> setSelectionAction)
		{
			_clearSelectedLocationsCommand = clearSelectedLocationsCommand;
			_setSelectionAction = setSelectionAction;
		}

		public void Execute()
		{
			// Locations builds a new list on each read, so the callback can keep or change it
			// without touching the command's diff.
			_setSelectionAction.Invoke(_clearSelectedLocationsCommand.Locations);
			_clearSelectedLocationsCommand.Execute();
		}

		public void UnExecute()
		{
			// Passes null rather than an empty list, so the callback must accept null as "no
			// selection".
			_setSelectionAction.Invoke(null);
			_clearSelectedLocationsCommand.UnExecute();
		}
	}

	/// <summary>
	/// A batch of block edits, keyed by cell, holding the value before and after each edit. It is
	/// replayed in either direction through the setter delegate.
	/// </summary>
	public sealed class SetBlocksCommand : ICommand
	{
		private readonly Dictionary<IntPoint2D, BlockChangeData> diff;
		private readonly Func<IntPoint2D, Block, bool> _command;

		public List<IntPoint2D> Locations
		{
			// A fresh copy on each read; the order follows the dictionary's enumeration.
			get { return new List<IntPoint2D>(diff.Keys); }
		}

		public SetBlocksCommand(Dictionary<IntPoint2D, BlockChangeData> diff, Func<IntPoint2D, Block, bool> command)
		{
			// Copies the dictionary because GameEditorUndoRedo clears its buffer right after
			// building the command.
			this.diff = new Dictionary<IntPoint2D, BlockChangeData>(diff);
			_command = command;
		}

		public void Execute()
		{
			foreach (var change in diff)
			{
				_command.Invoke(change.Key, change.Value.after);
			}
		}

		/// <summary>
		/// The buffer keeps each cell's first before value. So after a stroke empty→red→blue on one
		/// cell, undo writes empty, not red.
		/// </summary>
		public void UnExecute()
		{
			foreach (var change in diff)
			{
				_command.Invoke(change.Key, change.Value.before);
			}
		}
	}

	/// <summary>
	/// The midground-tile counterpart of SetBlocksCommand, with the same copy and replay rules.
	/// </summary>
	public sealed class SetMidgroundsCommand : ICommand
	{
		private readonly Dictionary<IntPoint2D, MidgroundChangeData> diff;
		private readonly Func<IntPoint2D, MidgroundTile, bool> _command;

		public List<IntPoint2D> Locations
		{
			get { return new List<IntPoint2D>(diff.Keys); }
		}

		public SetMidgroundsCommand(Dictionary<IntPoint2D, MidgroundChangeData> diff, Func<IntPoint2D, MidgroundTile, bool> command)
		{
			// Copied for the same reason as in SetBlocksCommand: the source buffer is cleared
			// after construction.
			this.diff = new Dictionary<IntPoint2D, MidgroundChangeData>(diff);
			_command = command;
		}

		public void Execute()
		{
			foreach (var change in diff)
			{
				_command.Invoke(change.Key, change.Value.after);
			}
		}

		public void UnExecute()
		{
			foreach (var change in diff)
			{
				_command.Invoke(change.Key, change.Value.before);
			}
		}
	}

	public class GameEditorUndoRedo
	{
		private UndoRedo _undoRedo = new UndoRedo();
		/// <summary>
		/// A later change at the same cell replaces the earlier buffer entry's after value, so each
		/// cell keeps its first before and its last after.
		/// </summary>
		private Dictionary<IntPoint2D, BlockChangeData> _blockChangeBuffer = new Dictionary<IntPoint2D, BlockChangeData>(169);
		/// <summary>
		/// Pending midground edits, merged per cell like _blockChangeBuffer. 169 is only the
		/// initial capacity; the dictionary grows past it.
		/// </summary>
		private Dictionary<IntPoint2D, MidgroundChangeData> _midgroundChangeBuffer = new Dictionary<IntPoint2D, MidgroundChangeData>(169);

		public void Clear ()
		{
			_undoRedo.Clear();
			_blockChangeBuffer.Clear();
		}

		/// <summary>
		/// Discards pending block edits by writing each cell's before value through the delegate.
		/// No command is recorded, so the reverted stroke leaves no undo step.
		/// </summary>
		public void ClearAndUnexecuteBuffer(Func<IntPoint2D, Block, bool> command)
		{
			foreach (var change in _blockChangeBuffer) command.Invoke(change.Key, change.Value.before);
			_blockChangeBuffer.Clear();
		}

		public void RegisterBlockChange(IntPoint2D coordinate, Block before, Block after)
		{
			// Skips no-op edits: both values null, or equal by Equals. Such an edit does not touch
			// an entry already buffered for that cell.
			if (before == null && after == null
				|| before != null && after != null && before.Equals(after))
			{
				return;
			}
			BlockChangeData existingBlockChange;
			// If the cell already has an entry, its first before is kept. Example: (null, red)
			// then red→blue stores (null, blue). An edit A→B→A leaves (A, A), which replays as a
			// no-op.
			if (_blockChangeBuffer.TryGetValue(coordinate, out existingBlockChange)) before = existingBlockChange.before;
			_blockChangeBuffer[coordinate] = new BlockChangeData(before, after);
		}

		public void RegisterMidgroundChange(IntPoint2D coordinate, MidgroundTile before, MidgroundTile after)
		{
			if (before == null && after == null
				|| before != null && after != null && before.Equals(after))
			{
				return;
			}
			MidgroundChangeData existingMidgroundChange;
			if (_midgroundChangeBuffer.TryGetValue(coordinate, out existingMidgroundChange)) before = existingMidgroundChange.before;
			_midgroundChangeBuffer[coordinate] = new MidgroundChangeData(before, after);
		}

		public void TryRegisterBlockCommand(SetBlocksCommand command)
		{
			_undoRedo.Register(command);
		}

		public bool TryRegisterBlockCommand(Func<IntPoint2D, Block, bool> action)
		{
			// An empty buffer means no real change, so nothing is registered and the caller gets
			// false.
			if (_blockChangeBuffer.Count == 0) return false;
			// The command holds its own copy, so the Clear on the next line starts the next step
			// empty without affecting it.
			_undoRedo.Register(new SetBlocksCommand(_blockChangeBuffer, action));
			_blockChangeBuffer.Clear();
			return true;
		}

		public bool TryRegisterMidgroundCommand(Func<IntPoint2D, MidgroundTile, bool> action)
		{
			if (_midgroundChangeBuffer.Count == 0) return false;
			_undoRedo.Register(new SetMidgroundsCommand(_midgroundChangeBuffer, action));
			_midgroundChangeBuffer.Clear();
			return true;
		}

		/// <summary>
		/// Returns the command so the caller can later pass it to TryRegisterSelectionStampCommand.
		/// </summary>
		public SelectionCreateCommand TryRegisterSelectionCommand(SetBlocksCommand clearSelectedLocationsCommand, Action<List<IntPoint2D>> setSelectionAction)
		{
			var command = new SelectionCreateCommand(clearSelectedLocationsCommand, setSelectionAction);
			_undoRedo.Register(command);
			return command;
		}

		public MidgroundSelectionCreateCommand TryRegisterSelectionCommand(SetMidgroundsCommand clearSelectedLocationsCommand, Action<List<IntPoint2D>> setSelectionAction)
		{
			var command = new MidgroundSelectionCreateCommand(clearSelectedLocationsCommand, setSelectionAction);
			_undoRedo.Register(command);
			return command;
		}

		public SelectionDropCommand TryRegisterSelectionDropCommand(SetBlocksCommand clearSelectedLocationsCommand, Action<List<IntPoint2D>> setSelectionAction)
		{
			var command = new SelectionDropCommand(clearSelectedLocationsCommand, setSelectionAction);
			_undoRedo.Register(command);
			return command;
		}

		public MidgroundSelectionDropCommand TryRegisterSelectionDropCommand(SetMidgroundsCommand clearSelectedLocationsCommand, Action<List<IntPoint2D>> setSelectionAction)
		{
			var command = new MidgroundSelectionDropCommand(clearSelectedLocationsCommand, setSelectionAction);
			_undoRedo.Register(command);
			return command;
		}

		/// <summary>
		/// Registers a stamp as one step that combines the block-setting command with the earlier
		/// selection-create command.
		/// </summary>
		public SelectionStampCommand TryRegisterSelectionStampCommand(SetBlocksCommand setSelectedBlocksCommand, SelectionCreateCommand selectionCreateCommand)
		{
			var command = new SelectionStampCommand(setSelectedBlocksCommand, selectionCreateCommand);
			_undoRedo.Register(command);
			return command;
		}

		public MidgroundSelectionStampCommand TryRegisterSelectionStampCommand(SetMidgroundsCommand setSelectedMidgroundsCommand, MidgroundSelectionCreateCommand selectionCreateCommand)
		{
			var command = new MidgroundSelectionStampCommand(setSelectedMidgroundsCommand, selectionCreateCommand);
			_undoRedo.Register(command);
			return command;
		}

		/// <summary>
		/// Acts only on registered commands. Edits still in the buffers are untouched until a
		/// TryRegister call flushes them.
		/// </summary>
		public bool Undo ()
		{
			return _undoRedo.Undo();
		}

		public bool Redo ()
		{
			return _undoRedo.Redo();
		}

	}
}
