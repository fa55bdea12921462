/*
 * Builds radio groups in code, three AssetCategoryTab under a RadioButtonController or two
 * PixelArtRadioButtonWithText with a RadioButtonIconSwap, and checks selection by clicks and by
 * the controller's calls. Each group is built under an inactive root with its fields filled, the
 * controller added after its buttons, and the root activated last. Sprites and materials are
 * compared by reference to the fixture's own instances.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels;
using PelvaNix.UI;
using PelvaNix.Utilities.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.UI.UiTestKit;

namespace PelvaNix.Tests.UI
{
    /// <summary>
    /// The radio-button group through the game's tabs and icon swap: one choice selected,
    /// its event raised, and the group's edge rules.
    /// </summary>
    public sealed class RadioGroupTests
    {
        /// <summary>
        /// Separate instances, used only by identity, so Assert.Same tells the active look from the
        /// inactive one.
        /// </summary>
        private readonly Sprite _active = Sprite();
        private readonly Sprite _inactive = Sprite();
        private readonly Material _shadow = new Material((Shader)null);
        private readonly Material _noShadow = new Material((Shader)null);

        public RadioGroupTests()
        {
            // Each test starts with no objects left from the one before.
            Engine.Reset();
        }

        /// <summary>
        /// Both out values come from the same build: choices is the list the controller's event
        /// appends to.
        /// </summary>
        private AssetCategoryTab[] Tabs(out RadioButtonController controller, out List<int> choices)
        {
            GameObject root = UiObject("tabs", active: false);
            var tabs = new AssetCategoryTab[3];
            for (int i = 0; i < tabs.Length; i++)
            {
                GameObject go = UiObject("tab" + i, root.transform);
                tabs[i] = go.AddComponent<AssetCategoryTab>();
                Engine.SetField(tabs[i], "_tabImage", go.AddComponent<Image>());
                Engine.SetField(tabs[i], "_text", UiObject("label", go.transform).AddComponent<TextMeshProUGUI>());
                Engine.SetField(tabs[i], "_activeFillSprite", _active);
                Engine.SetField(tabs[i], "_inactiveFillSprite", _inactive);
                Engine.SetField(tabs[i], "_activeTextColor", Color.white);
                Engine.SetField(tabs[i], "_inactiveTextColor", Color.black);
                Engine.SetField(tabs[i], "_pixelariShadow", _shadow);
                Engine.SetField(tabs[i], "_pixelariNoShadow", _noShadow);
            }
            controller = root.AddComponent<RadioButtonController>();
            var raised = new List<int>();
            // Each raised choice is appended as the tab's index, so the log shows order as well as
            // values.
            controller.OnChoiceSelected += raised.Add;
            choices = raised;
            root.SetActive(true);
            return tabs;
        }

        /// <summary>
        /// A tab's selection shows as its own Image sprite.
        /// </summary>
        private Sprite Fill(AssetCategoryTab tab) => tab.GetComponent<Image>().sprite;

        [Fact]
        public void ClickingATab_SelectsThatChoiceOnly_AndRaisesItsEvent()
        {
            AssetCategoryTab[] tabs = Tabs(out RadioButtonController controller, out List<int> choices);

            tabs[1].OnPointerClick(Pointer());
            tabs[2].OnPointerClick(Pointer());

            // Both clicks raise, in order; the later one wins, so tab 1 goes back to the inactive
            // fill.
            Assert.Equal(new[] { 1, 2 }, choices);
            Assert.Equal(2, controller.Value);
            Assert.Same(_active, Fill(tabs[2]));
            Assert.Same(_inactive, Fill(tabs[1]));
            TMP_Text label = tabs[2].GetComponentInChildren<TMP_Text>();
            Assert.Equal(Color.white, label.color);
            // The chosen tab's label takes the active colour and the shadow material.
            Assert.Same(_shadow, label.fontSharedMaterial);
        }

        [Fact]
        public void SelectingWithoutTheEvent_ShowsTheChoice_AndRaisesNothing()
        {
            AssetCategoryTab[] tabs = Tabs(out RadioButtonController controller, out List<int> choices);
            controller.SetActiveButton(0);
            // Cleared so only the call under test is logged, not the set-up's event for choice 0.
            choices.Clear();

            controller.SetActiveButtonWithoutEvent(2);

            // The look changes to choice 2 while nothing is raised.
            Assert.Empty(choices);
            Assert.Same(_active, Fill(tabs[2]));
            Assert.Same(_inactive, Fill(tabs[0]));
        }

        [Fact]
        public void DisabledGroup_IgnoresClicks_OutOfRangeChoiceDeselects_AndEnablingRestoresTheSelection()
        {
            AssetCategoryTab[] tabs = Tabs(out RadioButtonController controller, out List<int> choices);
            controller.SetActiveButton(0);
            choices.Clear();

            controller.DisableRadioButtons();
            tabs[1].OnPointerClick(Pointer());

            Assert.Empty(choices);
            Assert.Equal(0, controller.Value);
            // Disabled, the click is ignored and the value stays 0, yet the selected tab shows the
            // inactive fill.
            Assert.Same(_inactive, Fill(tabs[0]));

            controller.EnableRadioButtons();
            // Enabling brings back tab 0's active fill, since the value was kept.
            Assert.Same(_active, Fill(tabs[0]));

            // The library header maps category 0 to choice -1: the old choice is only deselected.
            controller.SetActiveButtonWithoutEvent(-1);
            Assert.Equal(-1, controller.Value);
            // Out of range, nothing is selected: the value is -1, every fill inactive, no event.
            Assert.Same(_inactive, Fill(tabs[0]));
            Assert.Empty(choices);
        }

        [Fact]
        public void IconSwap_FollowsWhetherItsButtonEndedUpSelected()
        {
            GameObject root = UiObject("group", active: false);
            var buttons = new PixelArtRadioButtonWithText[2];
            for (int i = 0; i < buttons.Length; i++)
            {
                GameObject go = UiObject("button" + i, root.transform);
                buttons[i] = go.AddComponent<PixelArtRadioButtonWithText>();
                Engine.SetField(buttons[i], "_buttonGraphic", go.AddComponent<Image>());
                Engine.SetField(buttons[i], "_textComponent", UiObject("label", go.transform).AddComponent<TextMeshProUGUI>());
            }
            RadioButtonController controller = root.AddComponent<RadioButtonController>();

            GameObject iconObject = UiObject("icon", root.transform);
            Image icon = iconObject.AddComponent<Image>();
            UISimpleSpriteAnimator animator = iconObject.AddComponent<UISimpleSpriteAnimator>();
            RadioButtonIconSwap swap = iconObject.AddComponent<RadioButtonIconSwap>();
            Engine.SetField(swap, "_animator", animator);
            Engine.SetField(swap, "_radioBtn", buttons[0]);
            Engine.SetField(swap, "_radioController", controller);
            // One sprite a set, so the icon's sprite tells which set the animator shows.
            Engine.SetField(swap, "_activeSprites", new[] { _active });
            Engine.SetField(swap, "_inactiveSprites", new[] { _inactive });
            root.SetActive(true);

            buttons[0].OnPointerDown(Pointer());
            // Selection happens on pointer down here; selecting the watched button shows the
            // active set.
            Assert.Same(_active, icon.sprite);

            buttons[1].OnPointerDown(Pointer());
            // Selecting the other button deselects the watched one, and the icon switches to the
            // inactive set.
            Assert.Same(_inactive, icon.sprite);
            Assert.True(buttons[1].IsSelected);
            Assert.False(buttons[0].IsSelected);
        }
    }
}
