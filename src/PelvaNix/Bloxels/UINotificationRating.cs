/*
 * Rating dialog whose submit and cancel buttons both run the registered dismiss callback. Before
 * that, submit records in PrefsManager that the app was reviewed, and cancel records the date of
 * this rating check. Clicks are handled only while the component is enabled.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using System;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
    public class UINotificationRating : MonoBehaviour
    {
        [SerializeField]
        private UIInteractable _submit;

        [SerializeField]
        private UIInteractable _cancel;

        [SerializeField]
        private RatingStarController _ratingController;

        System.Action _dismissHandler;

        #region Public API

        void OnEnable()
        {
            _submit.OnClick += HandleSubmit;
            _cancel.OnClick += HandleCancel;
        }

        void OnDisable()
        {
            _submit.OnClick -= HandleSubmit;
            _cancel.OnClick -= HandleCancel;
        }

        /// <summary>
        /// Only one handler is kept; a later call replaces the earlier one.
        /// </summary>
        public void RegisterHandler(Action dismiss)
        {
            _dismissHandler = dismiss;
        }

        void HandleSubmit()
        {
            // The reviewed flag is saved before dismissing, so it is stored even if no handler is
            // registered.
            PrefsManager.HasReviewedApp = true;
            _dismissHandler?.Invoke();
        }

        void HandleCancel()
        {
            // Cancel stores only the check date and leaves the reviewed flag unset.
            PrefsManager.SetLastRatingCheckDate();
            _dismissHandler?.Invoke();
        }

        #endregion Public API
    }
}
