/*
 * Picks a palette entry from a circular control split into 16 equal angular sectors. A pointer
 * position is converted to local coordinates, clamped and turned into an angle, then mapped to a
 * sector index. Clicks and drags select live. Pointer down records the starting index and
 * magnifies the control. Pointer up registers a PaletteChangeCommand from that index to the final
 * one and restores the scale. SetSlice moves the highlight to the matching ColorSlice.
 */
using PelvaNix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.EditorTools
{
  [RequireComponent(typeof(InputReceiver), typeof(Image))]
  public class CircularColorPicker : MonoBehaviour, IColorPicker
  {
    RectTransform _rect;
    InputReceiver _inputReceiver;
    /// <summary>
    /// Half the rect width, read once in Awake.
    /// </summary>
    float _radius;

    /// <summary>
    /// This becomes the starting value of the command built on pointer up.
    /// </summary>
    byte _cachedLocalIndex; // index when pointer-down
    [SerializeField] ColorSlice[] _slices;
    public byte PositionIndex { get; private set; }
    public byte PaletteIndex { get; private set; }
    /// <summary>
    /// 16 sectors of 22.5 degrees each.
    /// </summary>
    int _divisions = 16;
    [SerializeField] Vector3 _magnifyScale = new Vector3(2.0f, 2.0f, 2.0f);
    ColorSlice _currentSlice;

    public event HandleColorSelected OnColorSelected;

    void Awake()
    {
      _rect = (RectTransform)transform;
      _inputReceiver = GetComponent<InputReceiver>();
      _radius = _rect.sizeDelta.x * 0.5f;
    }

    void OnEnable()
    {
      _inputReceiver.OnClickEvent += HandlePointer;
      _inputReceiver.OnDragEvent += HandlePointer;
      _inputReceiver.OnPointerDownEvent += HandlePointerDown;
      _inputReceiver.OnPointerUpEvent += HandlePointerUp;
    }

    void OnDisable()
    {
      _inputReceiver.OnClickEvent -= HandlePointer;
      _inputReceiver.OnDragEvent -= HandlePointer;
      _inputReceiver.OnPointerDownEvent -= HandlePointerDown;
      _inputReceiver.OnPointerUpEvent -= HandlePointerUp;
    }

    public void SetSlice(byte column)
    {
      PositionIndex = column;

      // The previously highlighted slice is cleared before the new one is lit.
      if (_currentSlice != null)
        _currentSlice.DeActivate();

      // column must be a valid index into _slices.
      _currentSlice = _slices[PositionIndex];
      _currentSlice.Activate();
    }

    void HandlePointerDown(PointerEventData pointerData)
    {
      _cachedLocalIndex = PositionIndex;
      _rect.localScale = _magnifyScale;
    }

    void HandlePointerUp(PointerEventData pointerData)
    {
      Vector2 clampedPointerPosition = GetClamped(pointerData.position); // relative to center of color picker (0,0)
      byte column = GetColumn(clampedPointerPosition);
      // The command is given SetLocalIndex so it can apply either the old or the new index.
      ICommand command = new PaletteChangeCommand(SetLocalIndex, _cachedLocalIndex, column);
      EditorState.Instance.RegisterCommand(command);
      _rect.localScale = Vector3.one; ;
    }

    void HandlePointer(PointerEventData pointerData)
    {
      Vector2 clampedPointerPosition = GetClamped(pointerData.position); // relative to center of color picker (0,0)
      SetLocalIndex(GetColumn(clampedPointerPosition));
    }

    Vector2 GetClamped(Vector2 pointerPosition)
    {
      Vector2 localPoint = Vector2.zero;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(_rect, pointerPosition, Camera.main, out localPoint);
      // Each axis is clamped on its own, so the point is kept within a square rather than a
      // circle.
      return new Vector2(Mathf.Clamp(localPoint.x, -_radius, _radius), Mathf.Clamp(localPoint.y, -_radius, _radius));
    }

    void SetLocalIndex(byte i)
    {
      SetSlice(i);
      OnColorSelected?.Invoke(this);
    }

    public byte GetColumn(Vector2 clampedPointerPosition)
    {
      // Coordinates are truncated to int first. For a 100 degree angle, 100 / 22.5 = 4.44, which
      // floors to sector 4, and the modulo maps 360 back to 0.
      float degree = MathUtilities.FindDegree((int)clampedPointerPosition.x, (int)clampedPointerPosition.y);
      float separator = (360f / _divisions);
      return (byte)(Mathf.FloorToInt(degree / separator) % _divisions);
    }
  }
}
