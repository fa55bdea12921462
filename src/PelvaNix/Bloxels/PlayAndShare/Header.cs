/*
 * Hands one header listener to the nav button, search field and user avatar, so all three report
 * to the same controller; the avatar is exposed for callers that update it.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public sealed class Header : MonoBehaviour
    {
        [SerializeField] private UIButtonNav _navButton;
        [SerializeField] private UISearchField _searchField;
        [SerializeField] private UIUserAvatar _userAvatar;

        public UIUserAvatar UserAvatar { get { return _userAvatar; } }

        private IHeaderListener _controller;

        public void Init(IHeaderListener listener)
        {
            _controller = listener;
            _navButton.Init(listener);
            _searchField.Init(listener);
            _userAvatar.Init(listener);
        }
    }
}
