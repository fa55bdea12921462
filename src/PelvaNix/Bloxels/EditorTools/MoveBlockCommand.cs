/*
 * Undoable block move: the picked-up block is cloned when the command is made, and one callback
 * runs with destination then origin to execute and with them swapped to undo, reusing that clone
 * both times.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using System;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class MoveBlockCommand : ICommand
    {
        private IntPoint2D _destination;
        private IntPoint2D _origin;
        private Block _pickupBlock;
        private Action<IntPoint2D, IntPoint2D, Block> _action;

        public MoveBlockCommand(Action<IntPoint2D, IntPoint2D, Block> action, IntPoint2D destination, IntPoint2D origin, Block pickupBlock)
        {
            _action = action;
            _destination = destination;
            _origin = origin;
            _pickupBlock = pickupBlock.Clone();
        }

        public void Execute()
        {
            _action.Invoke(_destination, _origin, _pickupBlock);
        }

        public void UnExecute()
        {
            _action.Invoke(_origin, _destination, _pickupBlock);
        }
    }
}
