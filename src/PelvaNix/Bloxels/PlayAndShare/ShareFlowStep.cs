/*
 * Lists the share flow stages in order, with implicit values from 0 for GameTitle through 7 for
 * Launched.
 */
namespace PelvaNix.Bloxels.PlayAndShare
{
    public enum ShareFlowStep
    {
        GameTitle,
        StartPoint,
        Endflag,
        Settings,
        Tags,
        Test,
        ReadyToLaunch,
        Launched
    }
}
