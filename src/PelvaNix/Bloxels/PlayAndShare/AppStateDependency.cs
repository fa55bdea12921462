/*
 * Shows, hides or blocks a UI object depending on the user's session and the platform. Awake
 * caches every child Graphic, picks a matching pair of deactivate and activate actions from the
 * serialized mode, and then deactivates if any requirement fails. TryAdjustForLogin can be called
 * afterwards to rerun either action. The actions toggle the whole GameObject, toggle raycast
 * targets on the cached graphics, or also fade those graphics.
 */
namespace PelvaNix.Bloxels.PlayAndShare
{
    using System;
    using UI;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Events;
    using TMPro;

    public class AppStateDependency : MonoBehaviour
    {
        /// <summary>
        /// Unity stores the chosen mode as its integer value, so renumbering these values changes
        /// what existing objects use.
        /// </summary>
        public enum DeActivationType
        {
            DeActivateObject = 0,
            DisableRaycastsOnly = 1,
            VisuallyFadedAndDisabled = 2,
        }

        [SerializeField]
        private DeActivationType _type;
        [SerializeField]
        private bool _requiresLogin = false;
        [SerializeField]
        private bool _requiresEduLogin = false;
        [SerializeField]
        private bool _requiresDeviceBuild = false;
        private Action _deactivateAction;
        private Action _activateAction;
        private Graphic[] _graphics;
        /// <summary>
        /// FadeAndDisable uses this alpha, while UnFadeAndEnable sets alpha to 1 rather than
        /// restoring any earlier value.
        /// </summary>
        private float _alphaDown = 0.5f;

        void Awake()
        {
            // Graphics and both actions are set even when every requirement is met, for a later
            // TryAdjustForLogin; the deactivate action runs only when a requirement fails here.
            // Passing true includes inactive children, so graphics that are enabled later are
            // also faded and blocked.
            _graphics = GetComponentsInChildren<Graphic>(true);
            Init();
            // Because && binds tighter than ||, these are three separate checks and any one
            // failing deactivates. For example, _requiresDeviceBuild on WebGL deactivates even
            // when a session exists.
            if((_requiresLogin && !UserSessionPrefs.HasActiveSession()) || _requiresEduLogin && !UserSessionPrefs.HasActiveEduSession() || (_requiresDeviceBuild && Application.platform == RuntimePlatform.WebGLPlayer))
            {
                _deactivateAction();
            }
        }

        private void Init()
        {
            // A _type outside these three cases leaves both actions null.
            switch (_type)
            {
                case DeActivationType.DeActivateObject:
                    _deactivateAction = DeActivate;
                    _activateAction = Activate;
                    break;
                case DeActivationType.DisableRaycastsOnly:
                    _deactivateAction = DisableRaycasts;
                    _activateAction = EnableRaycasts;       
                    break;
                case DeActivationType.VisuallyFadedAndDisabled:
                    _deactivateAction = FadeAndDisable;
                    _activateAction = UnFadeAndEnable;
                    break;
            }
        }

        /// <summary>
        /// Only the plain session check is used here, whatever the requirement flags hold. So an
        /// edu requirement or a WebGL restriction set in Awake can be undone by this call.
        /// </summary>
        public void TryAdjustForLogin()
        {
            if(!UserSessionPrefs.HasActiveSession())
            {
                _deactivateAction();
            }
            else
            {
                _activateAction();
            }
        }

        private void Activate()
        {
            gameObject.SetActive(true);
        }

        private void EnableRaycasts()
        {
            for (int i = 0; i < _graphics.Length; i++)
            {
                _graphics[i].raycastTarget = true;
            }
        }

        private void UnFadeAndEnable()
        {
            for (int i = 0; i < _graphics.Length; i++)
            {
                _graphics[i].raycastTarget = true;
                _graphics[i].SetAlpha(1f);
            }
        }

        /// <summary>
        /// The component stays reachable by reference while inactive, so a later TryAdjustForLogin
        /// can run Activate.
        /// </summary>
        private void DeActivate()
        {
            gameObject.SetActive(false);
        }

        private void DisableRaycasts()
        {
            for (int i = 0; i < _graphics.Length; i++)
            {
                _graphics[i].raycastTarget = false;
            }
        }

        private void FadeAndDisable()
        {
            for (int i = 0; i < _graphics.Length; i++)
            {
                _graphics[i].raycastTarget = false;
                _graphics[i].SetAlpha(_alphaDown);
            }
        }
    }
}
