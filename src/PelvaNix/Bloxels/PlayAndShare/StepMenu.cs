/*
 * Unity component for one share-flow step: Init stores the listener, step and game data, and a
 * click on the complete button reports the stored step back to that listener. The click handler is
 * attached only while the object is enabled, so Activate and Deactivate also switch clicks on and
 * off.
 */
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class StepMenu : UnityEngine.MonoBehaviour
    {
        [UnityEngine.HideInInspector]
        public IStepMenuListener controller;

        [UnityEngine.HideInInspector]
        public ShareFlowStep shareFlowStep;

        [UnityEngine.HideInInspector]
        public GameMetaData gameMetaData;

        public UIInteractable completeButton;

        public virtual void Init(IStepMenuListener stepMenuListener, ShareFlowStep step, GameMetaData gameMetaData)
        {
            this.controller = stepMenuListener;
            this.shareFlowStep = step;
            this.gameMetaData = gameMetaData;
        }

        protected virtual void OnEnable()
        {
            this.completeButton.OnClick += new UIInteractable.HandleClick(this.CompleteStep);
        }

        protected virtual void OnDisable()
        {
            // Removing with a fresh delegate works because delegates to the same method and
            // instance compare equal.
            this.completeButton.OnClick -= new UIInteractable.HandleClick(this.CompleteStep);
        }

        public void Activate()
        {
            this.gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            this.gameObject.SetActive(false);
        }

        public virtual void CompleteStep()
        {
            // Uses the controller set by Init.
            this.controller.CompleteStep(this.shareFlowStep);
        }
    }
}
