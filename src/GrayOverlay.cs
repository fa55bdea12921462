/*
 * Declares an empty singleton component whose behaviour comes entirely from SingletonComponent.
 */
using PelvaNix.Utilities;

public class GrayOverlay : SingletonComponent<GrayOverlay>
{
}
