/*
 * Loading panel component made single-instance by SingletonComponent; it adds no members of its
 * own.
 */
namespace PelvaNix.Utilities
{
    public class UniversalLoadingPanel : SingletonComponent<UniversalLoadingPanel>
    {
        
    }
}
