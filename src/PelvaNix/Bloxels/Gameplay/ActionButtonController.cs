/*
 * Shows either the read button or the throw button, one at a time, following GameState events: the
 * first registered story entity switches to read and the last unregistered one switches back to
 * throw. Enabling always starts from throw, and the handlers stay subscribed only while the
 * component is enabled.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.Gameplay
{
    public class ActionButtonController : MonoBehaviour
    {
        private GameState _gameState;

        [SerializeField]
        private GameObject _readButtonObject = default;

        [SerializeField]
        private GameObject _throwButtonObject = default;

        private void Awake()
        {
            // Cached in Awake, which Unity runs before OnEnable, so the subscriptions below have a
            // target.
            _gameState = GameState.Instance;
        }

        private void OnEnable()
        {
            SetActionToThrow();
            _gameState.OnFirstStoryEntityRegistered += SetActionToRead;
            _gameState.OnLastStoryEntityUnregistered += SetActionToThrow;
        }

        private void OnDisable()
        {
            _gameState.OnFirstStoryEntityRegistered -= SetActionToRead;
            _gameState.OnLastStoryEntityUnregistered -= SetActionToThrow;
        }

        public void SetActionToRead()
        {
            _throwButtonObject.SetActive(false);
            _readButtonObject.SetActive(true);
        }

        public void SetActionToThrow()
        {
            _readButtonObject.SetActive(false);
            _throwButtonObject.SetActive(true);
        }
    }
}
