using UnityEngine;
using UnityEngine.EventSystems;
using PelvaNix.UI;

// 0,0 is bottom left, 1,1 is top right
public class MinimapPanAndZoom : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    [SerializeField]
    private RectTransform _container;

    [SerializeField]
    private float _smoothTime = 0.3f;

    //In world coordinates
    private Vector3 _targetWorldPosition;

    private bool _isDragging;

    private System.Action zoom;

    // returns func to get target pos as a normalized pos in bio 
    // which can be used to set lerp speeds to constant regardless of pan distance
    public System.Func<Vector2> Initialize(System.Action zoomFunction, Vector3 playerWorldPosition)
    {
        _targetWorldPosition = playerWorldPosition;
        zoom = zoomFunction;
        enabled = true;

        return new System.Func<Vector2>(GetNormalizedTargetPosition);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _isDragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // calculate movement how many world units the finf eventData.delta moved
        Camera camera = eventData.pressEventCamera;
        // Subtracting the world point of the screen origin leaves only the size and direction of
        // the delta.
        Vector3 origin = camera.ScreenToWorldPoint(Vector2.zero);
        Vector3 dragWorldMovement = camera.ScreenToWorldPoint(eventData.delta) - origin;

        Rect screenRect = (transform as RectTransform).RectTransformToScreenRect(camera);
        // A smaller minimap pans further per pixel: a 1080 screen with a 270 rect scales by 16.
        dragWorldMovement *= Screen.height / screenRect.height * 4f;

        // Subtracted so the map content follows the finger.
        _targetWorldPosition -= dragWorldMovement;

        // The target stays in 0..169 world units on both axes, with z always 0.
        _targetWorldPosition = new Vector3(
            Mathf.Clamp(_targetWorldPosition.x, 0f, 169f), 
            Mathf.Clamp(_targetWorldPosition.y, 0f, 169f), 
            0);
    }

    private Vector2 GetNormalizedTargetPosition()
    {
        // For example, (84.5, 169) maps to (0.5, 1).
        return _targetWorldPosition / 169f;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _isDragging = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A click that arrives while a drag is still under way does not zoom.
        if(_isDragging)
            return;

        zoom?.Invoke();
    }
}
