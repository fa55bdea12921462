/*
 * Drives InputReceiver and the toggle group by calling pointer handlers directly and advancing
 * engine frames or time, checking long press, per-frame hold, drag handed to an enclosing
 * ScrollRect, and the group's rule on turning toggles off. Each test starts from Engine.Reset, and
 * receivers are built on an inactive cell so their components wake together.
 */
using System.Collections.Generic;
using PelvaNix.UI;
using PelvaNix.Utilities.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static PelvaNix.Tests.UI.UiTestKit;

namespace PelvaNix.Tests.UI
{
    /// <summary>
    /// Hold, long press and toggle-group rules as pointer events drive them.
    /// </summary>
    public sealed class PointerWidgetTests
    {
        public PointerWidgetTests()
        {
            // Engine state lives per process, so without this a test would see objects left by the
            // one before.
            Engine.Reset();
        }

        private static InputReceiver Receiver()
        {
            GameObject canvas = UiObject("canvas");
            canvas.AddComponent<Canvas>();
            // As in a scene, all of the cell's components exist before any of them wakes.
            GameObject cell = UiObject("cell", canvas.transform, active: false);
            // Adding InputReceiver alone leaves a LongPressTimer and HoldDetector on the cell,
            // which the next lines fetch.
            InputReceiver receiver = cell.AddComponent<InputReceiver>();
            // Their OnValidate switches both off in the editor, so a saved scene holds them off.
            cell.GetComponent<LongPressTimer>().enabled = false;
            cell.GetComponent<HoldDetector>().enabled = false;
            // The tests below still expect long presses and holds, starting from this off state.
            cell.SetActive(true);
            return receiver;
        }

        [Fact]
        public void LongPress_FiresOnceAfterTheInterval_WithThePressData_AndCancelsTheClick()
        {
            InputReceiver receiver = Receiver();
            var longPresses = new List<PointerEventData>();
            int clicks = 0;
            receiver.OnLongPressEvent += longPresses.Add;
            receiver.OnClickEvent += data => clicks++;
            Engine.Step(2);
            PointerEventData press = Pointer(new Vector2(5f, 5f));

            receiver.OnPointerDown(press);
            Step(0.25f);
            Assert.Empty(longPresses);
            // None after 0.25, one after a further 0.15, so the interval falls between 0.25 and
            // 0.4; the same PointerEventData object is passed.
            Step(0.15f);
            Assert.Equal(new[] { press }, longPresses);
            // More time brings no second long press for the same hold.
            Step(1f);
            Assert.Single(longPresses);

            receiver.OnPointerUp(press);
            // The click after a long press is dropped, so the count stays 0.
            receiver.OnPointerClick(press);
            Assert.Equal(0, clicks);

            // A tap released before the interval stays a click.
            receiver.OnPointerDown(press);
            Engine.Step(3);
            receiver.OnPointerUp(press);
            receiver.OnPointerClick(press);
            // Three frames of holding end before the interval, so this click counts and the extra
            // time brings no late long press.
            Step(1f);
            Assert.Equal(1, clicks);
            Assert.Single(longPresses);
        }

        [Fact]
        public void Hold_IsReportedEachFrameWhileOver_StopsOnExitAndOnRelease()
        {
            InputReceiver receiver = Receiver();
            var holds = new List<PointerEventData>();
            receiver.OnHoldEvent += holds.Add;
            PointerEventData pointer = Pointer();

            receiver.OnPointerDown(pointer);
            // One hold per frame: three frames give three reports, each with the pressing
            // pointer's data.
            Engine.Step(3);
            Assert.Equal(3, holds.Count);
            Assert.All(holds, data => Assert.Same(pointer, data));

            receiver.OnPointerExit(pointer);
            Engine.Step(3);
            Assert.Equal(3, holds.Count);

            // Re-entering while still down resumes reporting: two more frames bring the total to
            // 5.
            receiver.OnPointerEnter(pointer);
            Engine.Step(2);
            Assert.Equal(5, holds.Count);

            // Release stops reports for good, unlike exit.
            receiver.OnPointerUp(pointer);
            Engine.Step(3);
            Assert.Equal(5, holds.Count);
        }

        [Fact]
        public void DragOnAListCell_ScrollsTheEnclosingList_UnlessScrollInputIsBlocked()
        {
            GameObject canvas = UiObject("canvas");
            canvas.AddComponent<Canvas>();
            GameObject list = UiObject("list", canvas.transform);
            ScrollRect scroll = list.AddComponent<ScrollRect>();
            GameObject content = UiObject("content", list.transform);
            scroll.content = (RectTransform)content.transform;
            GameObject cell = UiObject("cell", content.transform, active: false);
            InputReceiver receiver = cell.AddComponent<InputReceiver>();
            cell.GetComponent<LongPressTimer>().enabled = false;
            cell.GetComponent<HoldDetector>().enabled = false;
            cell.SetActive(true);
            int drags = 0;
            receiver.OnDragEvent += data => drags++;
            PointerEventData pointer = Pointer();
            pointer.delta = new Vector2(0f, 30f);

            receiver.OnPointerDown(pointer);
            receiver.OnBeginDrag(pointer);
            receiver.OnDrag(pointer);
            receiver.OnEndDrag(pointer);
            // The receiver hands the drag to the enclosing ScrollRect, whose content moves by the
            // delta: from zero to (0, 30).
            Assert.Equal(new Vector2(0f, 30f), scroll.content.anchoredPosition);

            receiver.blockScrollRectInput = true;
            receiver.OnPointerDown(pointer);
            receiver.OnBeginDrag(pointer);
            receiver.OnDrag(pointer);
            // Blocked, the content stays at (0, 30), yet each OnDrag still raises the receiver's
            // event, giving 2.
            Assert.Equal(new Vector2(0f, 30f), scroll.content.anchoredPosition);
            Assert.Equal(2, drags);
        }

        private static ToggleButton Toggle(ToggleButtonGroup group, List<string> log, string name)
        {
            // Inactive until _group is set, so the toggle wakes already in its group.
            GameObject go = UiObject(name, active: false);
            ToggleButton toggle = go.AddComponent<ToggleButton>();
            Engine.SetField(toggle, "_group", group);
            toggle.onToggle.AddListener(on => log.Add(name + (on ? " on" : " off")));
            go.SetActive(true);
            return toggle;
        }

        /// <summary>
        /// Goes through the Button the toggle carries, so the toggle reacts to the button's click.
        /// </summary>
        private static void Click(ToggleButton toggle) => toggle.GetComponent<Button>().OnPointerClick(Pointer());

        [Fact]
        public void ToggleGroup_KeepsOneToggleOn_AndRefusesTurningOffTheLast()
        {
            ToggleButtonGroup group = UiObject("group").AddComponent<ToggleButtonGroup>();
            int blocked = 0;
            group.OnToggleBlocked += () => blocked++;
            var log = new List<string>();
            ToggleButton first = Toggle(group, log, "first");
            ToggleButton second = Toggle(group, log, "second");

            Click(first);
            // Turning off the only toggle that is on is refused: first stays on, the blocked event
            // fires, and nothing is logged.
            Click(first);
            Assert.True(first.IsActive);
            Assert.Equal(1, blocked);

            Click(second);
            // Two toggles may be on at once; with second on, first may turn off.
            Click(first);
            Assert.False(first.IsActive);
            Assert.True(second.IsActive);
            Assert.Equal(new[] { "first on", "second on", "first off" }, log);

            // A hidden toggle no longer counts as on.
            first.Initialize(true);
            first.gameObject.SetActive(false);
            // Clicking second would turn it off, but with first hidden second is the only one on,
            // so the group refuses and blocked reaches 2.
            Click(second);
            Assert.True(second.IsActive);
            Assert.Equal(2, blocked);
        }
    }
}
