/*
 * Declares parameterless delegate types for tween start and completion, and an interface that
 * exposes one event of each type.
 */
namespace PelvaNix.Utilities.Tweening
{
    public delegate void HandleTweenStart();
    public delegate void HandleTweenComplete();

    public interface ITweenable
    {
        event HandleTweenStart OnStart;
        event HandleTweenComplete OnComplete;
    }
}
