/*
 * Holds thresholds for showing a rating prompt as constants; the check itself does not read them.
 */
using PelvaNix.Utilities;
using UnityEngine;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels
{
    public class RatingsManager : SingletonComponent<RatingsManager>
    {
        public const int GameEditThreshold = 5;
        public const int CharacterEditThreshold = 5;
        public const int StarRatingThreshold = 3;
        public const int GamesPlayedThreshold = 1;

        /// <summary>
        /// Returns false unconditionally, so callers never get a go-ahead to prompt.
        /// </summary>
        public static bool ShouldTryShowRatingPrompt()
        {
            return false;
        }
    }
}
