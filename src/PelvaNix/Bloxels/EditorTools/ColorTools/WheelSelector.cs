/*
 * Turns pointer positions on a round wheel into one of 16 hue columns, chosen by the pointer's
 * angle around the rect's centre, and reports them to a color tool listener. It shows one
 * ColorSlice at a time for the current color set. Initialize stores the listener, derives the
 * radius from the rect width and initializes each slice, so it must run before any input. Pressing
 * magnifies the wheel and signals the start of an adjustment. Clicks and drags report the column
 * under the pointer, the end of a drag reports the final column, and releasing restores the scale.
 */
using PelvaNix.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PelvaNix.Bloxels.EditorTools.ColorTools {
    public class WheelSelector : MonoBehaviour {

        [SerializeField]
        private RectTransform _rect;
        
        [SerializeField]
        private InputReceiver _inputReceiver;

        [SerializeField]
        private ColorSlice[] _slices;
        private ColorSlice _currentSlice;
        private float _radius;

        private int _divisions = 16;

        private Vector3 _magnifyScale = new Vector3(2f, 2f, 2f);

        private IColorToolListener _controller;


        private void OnEnable() {
            _inputReceiver.OnClickEvent += HandlePointerClick;
            _inputReceiver.OnDragEvent += HandleDrag;
            _inputReceiver.OnPointerDownEvent += HandlePointerDown;
            _inputReceiver.OnPointerUpEvent += HandlePointerUp;
            _inputReceiver.OnEndDragEvent += HandleDragEnd;
        }

        private void OnDisable() {
            _inputReceiver.OnClickEvent -= HandlePointerClick;
            _inputReceiver.OnDragEvent -= HandleDrag;
            _inputReceiver.OnPointerDownEvent -= HandlePointerDown;
            _inputReceiver.OnPointerUpEvent -= HandlePointerUp;
            _inputReceiver.OnEndDragEvent -= HandleDragEnd;
        }

        public void Initialize(IColorToolListener listener) {
            _controller = listener;
            // The radius is half the width: a rect 200 units wide gives 100, and pointer positions
            // are then clamped to plus or minus 100 on each axis.
            _radius = _rect.sizeDelta.x * 0.5f;

            foreach (var slice in _slices) {
                slice.Initialize();
            }
        }

        /// <summary>
        /// Deactivating the previous slice first leaves only one slice shown. The index is not
        /// range-checked, so it must be below the slice count or the array access throws.
        /// </summary>
        public void SetSlice(byte colorSetIndex) {
            if (_currentSlice != null) {
                _currentSlice.DeActivate();
            }
            
            _currentSlice = _slices[colorSetIndex];
            _currentSlice.Activate();
        }


        private void HandlePointerDown(PointerEventData pointerData) {
            _rect.localScale = _magnifyScale;
            _controller.OnHueAdjustStart();
        }

        private void HandlePointerUp(PointerEventData pointerData) {
            _rect.localScale = Vector3.one;
        }

        private void HandleDragEnd(PointerEventData pointerData) {
            Vector2 pointerPosition = GetClamped(pointerData.position);
            byte column = GetColumn(pointerPosition);

            _controller.OnHueAdjustEnd(column);
        }

        private void HandlePointerClick(PointerEventData pointerData) {
            PrepAndNotifyController(pointerData);
        }

        private void HandleDrag(PointerEventData pointerData) {
            PrepAndNotifyController(pointerData);
        }

        private void PrepAndNotifyController(PointerEventData pointerData) {
            Vector2 pointerPosition = GetClamped(pointerData.position);
            byte column = GetColumn(pointerPosition);
            
            _controller.OnHueChoiceSelected(column);
        }

        private Vector2 GetClamped(Vector2 pointerPosition) {
            Vector2 localPointerPosition = Vector2.zero;
            // Converts the screen position into the rect's local space, seen through Camera.main,
            // so the origin is the rect's pivot.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rect, pointerPosition, Camera.main, out localPointerPosition);

            // Clamps each axis separately, which bounds the point to the square around the wheel
            // rather than to the circle.
            return new Vector2(Mathf.Clamp(localPointerPosition.x, -_radius, _radius), Mathf.Clamp(localPointerPosition.y, -_radius, _radius));
        }
        
        // returns column index
        public byte GetColumn(Vector2 clampedPointerPosition) {
            // The coordinates are truncated to ints before the angle is found. The result is
            // divided by 360/16 = 22.5, the width of one sector, which assumes the angle is in
            // degrees. The modulo folds a value of 16, as from exactly 360, back to 0. For
            // example, 100 degrees gives 100 / 22.5 = 4.44, which floors to column 4.
            return (byte)Mathf.FloorToInt(MathUtilities.FindDegree((int)clampedPointerPosition.x, (int)clampedPointerPosition.y) / (360f / _divisions) % _divisions);
        }
    }
}
