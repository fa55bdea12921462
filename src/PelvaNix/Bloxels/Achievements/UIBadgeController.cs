using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Achievements
{
    /// <summary>
    /// The user menu's badge shelf: one image per classroom badge that the active user has earned.
    /// </summary>
    public class UIBadgeController : MonoBehaviour
    {
        [SerializeField] private RectTransform _badgeContainer;
        [SerializeField] private Image _badgePrefab;

        private readonly List<Image> _shownBadges = new List<Image>();

        /// <summary>
        /// Shows nothing without a user's earned badges and the classroom's badge list, which
        /// carries the art.
        /// </summary>
        public void TryActivateBadges()
        {
            Reset();

            var user = UserSessionPrefs.ActiveUser;
            if (user == null || user.badgeLookup == null || UserSessionPrefs.BadgesForClassroom == null)
            {
                return;
            }

            foreach (var badge in UserSessionPrefs.BadgesForClassroom.Values)
            {
                if (!user.badgeLookup.ContainsKey(badge.fileName))
                {
                    continue;
                }

                var image = Instantiate(_badgePrefab, _badgeContainer);
                image.sprite = badge.sprite;
                _shownBadges.Add(image);
            }
        }

        public void Reset()
        {
            foreach (var image in _shownBadges)
            {
                Destroy(image.gameObject);
            }

            _shownBadges.Clear();
        }
    }
}
