/*
 * Polls a data service for the signed-in user's new messages at a fixed interval and hands them to
 * NotificationCenter. Initialize must run first: it stores the service once and, if a user is
 * signed in, fetches old messages; only their successful arrival turns the component on and starts
 * polling. Pause and UnPause toggle polling but keep the service, while Shutdown clears it so
 * Initialize can run again.
 */
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.EduWebservice
{
    public sealed class MessageService : SingletonComponent<MessageService>
    {
        [Space, Header("Settings"), SerializeField]
        float _frequencySeconds = 5f;

        private float _lastPoll;
        private IDataInterface _dataService;

        bool _initialized;
        bool _isActive;

        public void Pause()
        {
            Debug.Log("<color=magenta>Message Service PAUSE</color>");
            _isActive = false;
        }

        public void UnPause()
        {
            Debug.Log("<color=magenta>Message Service UNPAUSE</color>");
            _isActive = true;
        }

        public void Initialize(IDataInterface dataService)
        {
            // Repeat calls are ignored until Shutdown resets the flag, so the first data service
            // stays in use.
            if (_initialized == true)
                return;

            _initialized = true;
            _dataService = dataService;

            if(UserSessionPrefs.ActiveUser != null) {

                _dataService.GetOldMessages(UserSessionPrefs.ActiveUser._id,
                    (UserMessage[] messages) => {
                        // Polling starts only after old messages load; if that request fails,
                        // neither flag is set here.
                        _isActive = enabled = true;
                        NotificationCenter.Instance.ProcessOldMessages(messages);
                    },
                    (ServerError error) => {
                        NotificationCenter.Instance.DefaultServerErrorHandlerWithMessage(error, error.message);
                    });
            }
        }

        public void Shutdown()
        {
            _dataService = null;
            _initialized = _isActive = enabled = false;
        }

        public void MarkRead(string messageId)
        {
            _dataService.MarkMessageRead(
                messageId,
                () => {

                },
                (ServerError error) => {
                    NotificationCenter.Instance.DefaultServerErrorHandlerWithMessage(error, error.message);
                });
        }

        public void Update()
        {
            if (_initialized == false || _isActive == false)
                return;
            
            // With the 5 second default, a poll at time 10 allows the next one only after time 15;
            // the stamp is set before the request so the following frames don't send another while
            // this one is pending.
            if (UserSessionPrefs.ActiveUser != null && Time.time - _lastPoll > _frequencySeconds)
            {
                _lastPoll = Time.time;
                _dataService.GetNewMessages(UserSessionPrefs.ActiveUser._id,
                    (UserMessage[] messages) => {
                        // Restamping on the reply, in both the success and the error callback,
                        // makes the next wait count from when the reply arrives.
                        _lastPoll = Time.time;
                        NotificationCenter.Instance.ProcessMessageBundle(messages);

                    },
                    (ServerError error) => {
                        NotificationCenter.Instance.DefaultServerErrorHandlerWithMessage(error, error.message);
                        _lastPoll = Time.time;
                    });
            }
        }
    }
}
