/*
 * Button that shows a selected look when clicked: Activate swaps to the active sprite and
 * highlight colors, Deactivate restores the inactive ones, and isActive tracks which was applied
 * last.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
    public class UIHighlightButton : UIButton
    {
        public Image icon;
        public Image background;
        public Image outline;
        public Sprite inactiveSprite;
        public Sprite activeSprite;
        [HideInInspector] public bool isActive = false;
        private void Start()
        {
            // Clicking only activates; nothing here deactivates on a second click.
            OnClick += Activate;
        }

        public override void Activate()
        {
            // Icon and background are optional, but outline is used without a check in both
            // methods.
            if (icon != null)
            {
                icon.sprite = activeSprite;
            }

            if (background != null)
            {
                background.color = UIColorBank.purpleDark;
            }

            outline.color = UIColorBank.whiteLight;
            isActive = true;
        }

        public void Deactivate()
        {
            if (icon != null)
            {
                icon.sprite = inactiveSprite;
            }

            if(background != null)
            {
                background.color = UIColorBank.blackDark;
            }

            outline.color = Color.clear;
            isActive = false;
        }
    }
}
