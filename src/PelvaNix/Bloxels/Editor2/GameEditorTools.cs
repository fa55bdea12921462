/*
 * Defines undoable editor commands for block and midground selections, plus snapshots of block and
 * midground changes. Each selection command wraps a set-blocks or set-midgrounds command and a
 * callback that replaces the current selection. Execute runs the write and updates the selection,
 * and UnExecute undoes the wrapped write. The change-data structs clone their tiles, so a recorded
 * before-and-after pair does not change when the live objects are edited later.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.EditorTools;

namespace PelvaNix.Bloxels.Editor2
{
    public struct BlockChangeData
    {
        public readonly Block before;
        public readonly Block after;

        public BlockChangeData(Block before, Block after)
        {
            // Cloning freezes the state at construction, and a null block stays null instead of
            // failing.
            this.before = before?.Clone();
            this.after = after?.Clone();
        }
    }

    public struct MidgroundChangeData
    {
        public readonly MidgroundTile before;
        public readonly MidgroundTile after;

        public MidgroundChangeData(MidgroundTile before, MidgroundTile after)
        {
            // Applies the same snapshot rule as BlockChangeData to midground tiles.
            this.before = before?.Clone();
            this.after = after?.Clone();
        }
    }

    public sealed class SelectionStampCommand : ICommand
    {
        private SetBlocksCommand _setSelectedBlocksCommand;
        private SelectionCreateCommand _selectionCreateCommand;

        public SelectionStampCommand(
            SetBlocksCommand setSelectedBlocksCommand,
            SelectionCreateCommand selectionCreateCommand)
        {
            _setSelectedBlocksCommand = setSelectedBlocksCommand;
            _selectionCreateCommand = selectionCreateCommand;
        }

        public void Execute()
        {
            // Blocks are written first, and the selection is created afterwards over the state
            // that write left.
            _setSelectedBlocksCommand.Execute();
            _selectionCreateCommand.Execute();
        }

        public void UnExecute()
        {
            _selectionCreateCommand.Execute();
            _setSelectedBlocksCommand.UnExecute();
        }
    }

    public sealed class MidgroundSelectionStampCommand : ICommand
    {
        private SetMidgroundsCommand _setSelectedMidgroundsCommand;
        private MidgroundSelectionCreateCommand _selectionCreateCommand;

        public MidgroundSelectionStampCommand(
            SetMidgroundsCommand setSelectedMidgroundsCommand,
            MidgroundSelectionCreateCommand selectionCreateCommand)
        {
            _setSelectedMidgroundsCommand = setSelectedMidgroundsCommand;
            _selectionCreateCommand = selectionCreateCommand;
        }

        public void Execute()
        {
            _setSelectedMidgroundsCommand.Execute();
            _selectionCreateCommand.Execute();
        }

        public void UnExecute()
        {
            _selectionCreateCommand.Execute();
            _setSelectedMidgroundsCommand.UnExecute();
        }
    }

    public sealed class MidgroundSelectionDropCommand : ICommand
    {
        private SetMidgroundsCommand _setSelectedMidgroundsCommand;
        private System.Action<List<IntPoint2D>> _setSelectionAction;

        public MidgroundSelectionDropCommand(
            SetMidgroundsCommand setSelectedMidgroundsCommand,
            System.Action<List<IntPoint2D>> setSelectionAction)
        {
            _setSelectedMidgroundsCommand = setSelectedMidgroundsCommand;
            _setSelectionAction = setSelectionAction;
        }

        public void Execute()
        {
            _setSelectedMidgroundsCommand.Execute();
            // After the midgrounds are written, the selection is set to null.
            _setSelectionAction.Invoke(null);
        }

        public void UnExecute()
        {
            // Undo runs in reverse: the selection returns to the command's locations first, then
            // the midground write is undone.
            _setSelectionAction.Invoke(_setSelectedMidgroundsCommand.Locations);
            _setSelectedMidgroundsCommand.UnExecute();
        }
    }

    public sealed class SelectionDropCommand : ICommand
    {
        private SetBlocksCommand _setSelectedBlocksCommand;
        private System.Action<List<IntPoint2D>> _setSelectionAction;

        public SelectionDropCommand(
            SetBlocksCommand setSelectedBlocksCommand,
            System.Action<List<IntPoint2D>> setSelectionAction)
        {
            _setSelectedBlocksCommand = setSelectedBlocksCommand;
            _setSelectionAction = setSelectionAction;
        }

        public void Execute()
        {
            _setSelectedBlocksCommand.Execute();
            // Block version of the midground drop: write the blocks, then set the selection to
            // null.
            _setSelectionAction.Invoke(null);
        }

        public void UnExecute()
        {
            // Reverses Execute: restores the selection to the written locations, then undoes the
            // block write.
            _setSelectionAction.Invoke(_setSelectedBlocksCommand.Locations);
            _setSelectedBlocksCommand.UnExecute();
        }
    }

    public sealed class SelectionCreateCommand : ICommand
    {
        private SetBlocksCommand _clearSelectedLocationsCommand;
        private System.Action<List<IntPoint2D>> _setSelectionAction;

        public SelectionCreateCommand(
            SetBlocksCommand clearSelectedLocationsCommand,
            System.Action<List<IntPoint2D>> setSelectionAction)
        {
            _clearSelectedLocationsCommand = clearSelectedLocationsCommand;
            _setSelectionAction = setSelectionAction;
        }

        public void Execute()
        {
            // The selection is taken from the wrapped command's locations before that command runs
            // over them.
            _setSelectionAction.Invoke(_clearSelectedLocationsCommand.Locations);
            _clearSelectedLocationsCommand.Execute();
        }

        public void UnExecute()
        {
            // Undo sets the selection to null, then undoes the block command to restore what was
            // at those locations.
            _setSelectionAction.Invoke(null);
            _clearSelectedLocationsCommand.UnExecute();
        }
    }
}
