/*
 * Undoable switch of the selected register bay: Execute passes the stored after-bay to the
 * supplied callback and UnExecute passes the before-bay, so one callback serves both directions.
 */
using static PelvaNix.Bloxels.EditorTools.ColorRegister;
using System;

namespace PelvaNix.Bloxels.EditorTools
{
    public sealed class ChangeColorRegisterCommand : ICommand
    {
        private ColorRegisterBay _bayBefore;
        private ColorRegisterBay _bayAfter;
        private Action<ColorRegisterBay> _action;

        /// <summary>
        /// Either bay may be null; whatever is stored is handed to the callback unchanged.
        /// </summary>
        public ChangeColorRegisterCommand(Action<ColorRegisterBay> action, ColorRegisterBay bayBefore, ColorRegisterBay bayAfter)
        {
            _action = action;
            _bayBefore = bayBefore;
            _bayAfter = bayAfter;
        }

        public void Execute()
        {
            _action.Invoke(_bayAfter);
        }

        public void UnExecute()
        {
            _action.Invoke(_bayBefore);
        }
    }
}
