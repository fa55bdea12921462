/*
 * Declares Execute and UnExecute, the two calls that each command type must implement.
 */
namespace PelvaNix.Bloxels.EditorTools
{
    /* the command interface */
    public interface ICommand
    {
        void Execute();
        void UnExecute();
    }
}
