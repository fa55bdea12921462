/*
 * Drives UI tween components through simulated frames and checks their values part way and at the
 * end, along with the events they raise. Each test builds its objects inactive, sets their private
 * fields by name with Engine.SetField, then activates them, so the fields are in place when the
 * components wake. Time advances either by a fixed count of frames, to catch a tween mid-flight,
 * or by Step(seconds), which runs one frame past the frames covering those seconds so a tween of
 * that length has ended. Steps within a test add up.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels;
using PelvaNix.UI;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.UI;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.UI.UiTestKit;

namespace PelvaNix.Tests.UI
{
    /// <summary>
    /// Panels and effects on the fade, move and recyclable tweens, run over the frame loop.
    /// </summary>
    public sealed class TweenWidgetTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so Engine.Reset runs before every test rather
        /// than once for the class.
        /// </summary>
        public TweenWidgetTests()
        {
            Engine.Reset();
        }

        [Fact]
        public void FadeAndMove_ReachesItsEndValues_RaisesCompletes_AndHidesAgainAfterAnimateOut()
        {
            // Kept inactive until the panel, fader and mover fields are set, so SetActive(true)
            // wakes them already configured.
            GameObject go = UiObject("panel", active: false);
            UIFadeAndMove panel = go.AddComponent<UIFadeAndMove>();
            var fader = go.GetComponent<CanvasGroupFadeTweenComponent>();
            var mover = go.GetComponent<RectPositionTweenComponent>();
            Engine.SetField(panel, "_canvasGroupFader", fader);
            Engine.SetField(panel, "_move", mover);
            Engine.SetField(panel, "_fadeDuration", 0.2f);
            Engine.SetField(panel, "_moveDuration", 0.3f);
            Engine.SetField(mover, "_targetRect", go.transform);
            // The mover slides the panel's own RectTransform from y = -100 up to y = 0.
            Engine.SetField(mover, "_startPosition", new Vector2(0f, -100f));
            Engine.SetField(mover, "_endPosition", new Vector2(0f, 0f));
            go.SetActive(true);
            panel.Initialize();
            var completes = new List<string>();
            fader.OnFadeInComplete += () => completes.Add("fade in");
            mover.OnMoveToEndComplete += () => completes.Add("move in");
            var rect = (RectTransform)go.transform;
            CanvasGroup group = go.GetComponent<CanvasGroup>();

            panel.AnimateIn();
            // Three frames in, both tweens must be part way: alpha strictly between 0 and 1 and y
            // strictly between -100 and 0, so they interpolate rather than jump.
            Engine.Step(3);
            Assert.InRange(group.alpha, 0.01f, 0.99f);
            Assert.InRange(rect.anchoredPosition.y, -99f, -1f);

            // This adds at least 0.3 s plus a frame, past both the 0.2 s fade and the 0.3 s move,
            // so both have ended; the shorter fade completes first, which fixes the order of the
            // list.
            Step(0.3f);
            Assert.Equal(1f, group.alpha);
            Assert.Equal(Vector2.zero, rect.anchoredPosition);
            Assert.Equal(new[] { "fade in", "move in" }, completes);
            Assert.True(go.activeSelf);

            // 0.35 s covers the longer 0.3 s move, after which the panel is expected inactive,
            // faded to 0 and back at its start position.
            panel.AnimateOut();
            Step(0.35f);
            Assert.False(go.activeSelf);
            Assert.Equal(0f, group.alpha);
            Assert.Equal(new Vector2(0f, -100f), rect.anchoredPosition);
        }

        [Fact]
        public void PanController_PansOverTheFrames_RaisingStartAndComplete_AndStaysPutWhenAlreadyThere()
        {
            GameObject go = UiObject("content", active: false);
            UIPanController pan = go.AddComponent<UIPanController>();
            pan.transform = (RectTransform)go.transform;
            // OnPanStart reports this duration back, and 0.25f prints as "0.25" in the expected
            // event text.
            Engine.SetField(pan, "_transitionDuration", new FloatReference(0.25f));
            go.SetActive(true);
            var events = new List<string>();
            pan.OnPanStart += duration => events.Add("start " + duration);
            pan.OnPanComplete += () => events.Add("complete");

            // Pan returns true when a move starts, and the start event fires at once, before any
            // frame runs.
            Assert.True(pan.Pan(new Vector2(200f, 0f), false));
            Assert.Equal(new[] { "start 0.25" }, events);
            Engine.Step(6);
            Assert.InRange(pan.transform.anchoredPosition.x, 1f, 199f);

            Step(0.25f);
            Assert.Equal(new Vector2(200f, 0f), pan.transform.anchoredPosition);
            Assert.Equal(new[] { "start 0.25", "complete" }, events);

            // Panning to the position already reached returns false, and 0.3 s more adds no event,
            // so neither start nor complete fires.
            Assert.False(pan.Pan(new Vector2(200f, 0f), false));
            Step(0.3f);
            Assert.Equal(2, events.Count);
        }

        /// <summary>
        /// Counts builder clicks so the test can tell whether a click on the build button reached
        /// the listener; every other member does nothing or returns null.
        /// </summary>
        private sealed class NavListener : PelvaNix.Bloxels.Login.IHomeNavListener
        {
            public int builderClicks;

            public GameObject HomeNavPrefab => null;
            public GameObject OverlayContainer => null;
            public void InstantiateHomeNav(GameObject panel, GameObject container) { }
            public void OnBuilderButtonClicked() => builderClicks++;
            public void OnArcadeButtonClicked() { }
            public void OnSettingsButtonClicked() { }
            public void OnSettingsSaveClicked() { }
        }

        [Fact]
        public void HomeNav_SlidesItsPanelInAndOut_AndTakesClicksOnlyWhileOpen()
        {
            GameObject go = UiObject("nav", active: false);
            PelvaNix.Bloxels.Login.HomeNav nav = go.AddComponent<PelvaNix.Bloxels.Login.HomeNav>();
            GameObject panel = UiObject("panel", go.transform);
            AnchoredPositionShowable showable = panel.AddComponent<AnchoredPositionShowable>();
            Engine.SetField(showable, "_shownPosition", Vector2.zero);
            // The panel starts at this hidden position, so Open has a full 200-unit slide to make.
            Engine.SetField(showable, "_hiddenPosition", new Vector2(0f, -200f));
            ((RectTransform)panel.transform).anchoredPosition = new Vector2(0f, -200f);
            Engine.SetField(nav, "_panelShowable", showable);
            UIInteractable build = null;
            // Each button is made under the panel and stored in the nav field of the same name;
            // only the build button is kept for clicking.
            foreach (string button in new[] { "_arcadeButton", "_buildButton", "_settingsButton", "_saveButton" })
            {
                UIInteractable interactable = UiObject(button, panel.transform).AddComponent<UIInteractable>();
                Engine.SetField(nav, button, interactable);
                if (button == "_buildButton")
                    build = interactable;
            }
            Engine.SetField(nav, "_musicSlider", UiObject("music", go.transform).AddComponent<Slider>());
            Engine.SetField(nav, "_sfxSlider", UiObject("sfx", go.transform).AddComponent<Slider>());
            go.SetActive(true);
            var listener = new NavListener();
            var events = new List<string>();
            showable.OnShowComplete += () => events.Add("shown");
            showable.OnHideComplete += () => events.Add("hidden");
            nav.Init(listener);

            nav.Open();
            Step(0.3f);
            Assert.Equal(Vector2.zero, showable.RectTransform.anchoredPosition);
            build.OnPointerClick(Pointer());
            Assert.Equal(1, listener.builderClicks);

            nav.Close();
            Step(0.3f);
            Assert.Equal(new Vector2(0f, -200f), showable.RectTransform.anchoredPosition);
            // After Close the same click leaves the count at 1, so clicks only pass through while
            // open.
            build.OnPointerClick(Pointer());
            Assert.Equal(1, listener.builderClicks);
            Assert.Equal(new[] { "shown", "hidden" }, events);
        }

        [Fact]
        public void RecyclableTween_BlocksInputWhilePlaying_ReplaysFromTheStart_AndStopReleasesTheBlock()
        {
            Image image = UiObject("fill").AddComponent<Image>();
            // With the last argument true the test expects blocking while it plays; the delayed
            // test passes false and checks no blocking.
            var tween = new GraphicColorTween(image, Color.red, Color.blue, true);
            int completes = 0;
            tween.OnComplete += () => completes++;
            InputBlockingManager blocking = InputBlockingManager.Instance;

            // Replay applies red and starts blocking before any frame runs; the full 0.5 s reaches
            // blue, releases the block and raises one complete.
            tween.Replay(0.5f);
            Assert.True(blocking.IsBlocking);
            Assert.Equal(Color.red, image.color);
            Step(0.5f);
            Assert.Equal(Color.blue, image.color);
            Assert.False(blocking.IsBlocking);
            Assert.Equal(1, completes);

            tween.Replay(0.5f);
            Assert.Equal(Color.red, image.color);
            Engine.Step(10);
            // Stopping ten frames in freezes the color part way and releases the block; the 0.5 s
            // step after it shows nothing moves and no complete is raised.
            tween.Stop(false);
            Color stoppedAt = image.color;
            Assert.False(blocking.IsBlocking);
            Assert.InRange(stoppedAt.b, 0.05f, 0.95f);
            Step(0.5f);
            Assert.Equal(stoppedAt, image.color);
            Assert.Equal(1, completes);

            // A zero duration jumps to the end with its start and complete in a pair.
            tween.Replay(0f);
            Assert.Equal(Color.blue, image.color);
            Assert.False(blocking.IsBlocking);
        }

        [Fact]
        public void DelayedReplay_WaitsForTheDelay_ThenPlaysItsDuration()
        {
            Image image = UiObject("fill").AddComponent<Image>();
            var tween = new GraphicColorTween(image, Color.red, Color.blue, false);
            image.color = Color.white;

            // The timing bears out 0.25 s of play after a 0.5 s delay: just past 0.4 s the color
            // is still white, near 0.6 s it is between red and blue, and past 0.85 s it is blue.
            tween.ReplayDelayed(0.25f, 0.5f);
            Step(0.4f);
            Assert.Equal(Color.white, image.color);

            Step(0.2f);
            Assert.NotEqual(Color.white, image.color);
            Assert.NotEqual(Color.blue, image.color);

            Step(0.25f);
            Assert.Equal(Color.blue, image.color);
        }

        [Fact]
        public void MenuTitle_ScalesIn_ThenFadesEachTextInTurn_ThenTilts()
        {
            GameObject go = UiObject("title");
            UIMenuTitle title = go.AddComponent<UIMenuTitle>();
            title.uiTextEyebrow = UiObject("eyebrow", go.transform).AddComponent<TMPro.TextMeshProUGUI>();
            title.uiTextPrimary = UiObject("primary", go.transform).AddComponent<TMPro.TextMeshProUGUI>();
            title.shouldRotate = true;

            // Steps below add up, each a multiple of the UIAnimationManager speeds.
            title.ResetUI();
            title.Init();
            // After one medium interval the scale-in is done, the eyebrow is fading in and the
            // primary has not begun; a second interval finishes the eyebrow and starts the
            // primary.
            Step(UIAnimationManager.speedMedium);
            Assert.Equal(Vector3.one, go.transform.localScale);
            Assert.InRange(title.uiTextEyebrow.color.a, 0.01f, 0.99f);
            Assert.Equal(0f, title.uiTextPrimary.color.a);

            Step(UIAnimationManager.speedMedium);
            Assert.Equal(1f, title.uiTextEyebrow.color.a);
            Assert.InRange(title.uiTextPrimary.color.a, 0.01f, 0.99f);

            Step(UIAnimationManager.speedMedium + UIAnimationManager.speedFast);
            Assert.Equal(1f, title.uiTextPrimary.color.a);
            // The tilt comes from shouldRotate; the z angle is compared to 2 degrees at three
            // decimal places.
            Assert.Equal(2f, go.transform.localEulerAngles.z, 3);
        }

        [Fact]
        public void CapsulePunch_SettlesBackOnItsScale_EvenWhenReselectedMidPunch()
        {
            GameObject go = UiObject("capsule", active: false);
            go.AddComponent<Image>();
            CapsuleRadioButton capsule = go.AddComponent<CapsuleRadioButton>();
            Engine.SetField(capsule, "_hasOutline", false);
            // The capsule goes under an inactive group before the controller is added and the
            // group activated, so the controller wakes with the capsule already beneath it.
            GameObject root = UiObject("group", active: false);
            go.transform.SetParent(root.transform, false);
            go.SetActive(true);
            RadioButtonController controller = root.AddComponent<RadioButtonController>();
            root.SetActive(true);

            controller.SetActiveButton(0);
            Engine.Step(4);
            Assert.NotEqual(Vector3.one, go.transform.localScale);
            // Reselecting the same button twice mid-punch must still let the scale settle back to
            // exactly one.
            controller.SetActiveButton(0);
            Engine.Step(4);
            controller.SetActiveButton(0);
            Step(0.25f);

            Assert.Equal(Vector3.one, go.transform.localScale);
        }
    }
}
