using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels.Achievements
{
    /// <summary>
    /// Gives the classroom's badges their art. The server sends a badge's file name only; the
    /// sprite of that name ships with the app under Resources/Badges.
    /// </summary>
    public static class AchievementsManager
    {
        public const string BADGE_SPRITE_FOLDER = "Badges/";

        /// <summary>
        /// A badge whose art is not in the app keeps a null sprite.
        /// </summary>
        public static void SetupBadgeSprites(Dictionary<string, Badge> badges)
        {
            foreach (var badge in badges.Values)
            {
                badge.sprite = Resources.Load<Sprite>(BADGE_SPRITE_FOLDER + badge.fileName);
            }
        }
    }
}
