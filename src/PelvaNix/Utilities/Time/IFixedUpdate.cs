/*
 * Pairs a ManagedFixedUpdate callback with a read-only HashSetIFixedUpdate group property.
 */
namespace PelvaNix.Utilities.Time
{
    public interface IFixedUpdate
    {
        HashSetIFixedUpdate FixedUpdateGroup { get; }
        void ManagedFixedUpdate();
    }
}
