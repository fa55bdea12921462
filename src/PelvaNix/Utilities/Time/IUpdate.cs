/*
 * Pairs a ManagedUpdate callback with a read-only HashSetIUpdate group property.
 */
namespace PelvaNix.Utilities.Time
{
    public interface IUpdate
    {
        HashSetIUpdate UpdateGroup { get; }
        void ManagedUpdate();
    }
}
