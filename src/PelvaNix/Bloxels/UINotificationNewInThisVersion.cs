/*
 * Shows a notice whose OK button runs a registered dismiss callback; the click is handled only
 * while the component is enabled.
 */
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using System;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
    public class UINotificationNewInThisVersion : MonoBehaviour
    {
        [SerializeField]
        private UIInteractable _ok;

        System.Action _dismissHandler;

        #region Public API

        void OnEnable()
        {
            _ok.OnClick += HandleSubmit;
        }

        void OnDisable()
        {
            _ok.OnClick -= HandleSubmit;
        }

        /// <summary>
        /// Replaces any earlier handler. With none registered, clicking OK does nothing.
        /// </summary>
        public void RegisterHandler(Action dismiss)
        {
            _dismissHandler = dismiss;
        }

        void HandleSubmit()
        {
            _dismissHandler?.Invoke();
        }

        #endregion Public API
    }
}
