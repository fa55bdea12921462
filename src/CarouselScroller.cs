/*
 * Horizontal snap carousel: Awake spaces items by screen aspect, then each frame Update finds the
 * item nearest a reference center and, when no drag is active, eases the scroll panel toward it.
 * EndDrag delays the snap with a short coroutine so ScrollRect inertia can carry a flick, and
 * GoToButton pins a target index until the next drag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CarouselScroller : MonoBehaviour
{
    public RectTransform scrollPanel;
    [SerializeField] private List<CarouselScrollItem> _carouselItems;
    public RectTransform centerToCompare;

    private float[] _distanceToCenter;
    private float[] _distanceReposition;
    private float _lerpSpeed;
    private float _flickBufferTime;
    public float speedDivider;

    private bool _isDragging;
    private bool _targetIsNearestButton = true;
    private int _minButtonNumber;
    [HideInInspector] public int buttonLength { get; private set; }

    [SerializeField] private ScrollRect scrollRect;

    private float _spaceBetweenItems;

    public void Awake()
    {
        _spaceBetweenItems = 1300;
        _lerpSpeed = 8.0f;
        _flickBufferTime = 0.3f;
        InitCarousel(_carouselItems);
    }

    private void Update()
    {
        for (int i = 0; i < _carouselItems.Count; i++)
        {
            // Reads the offset stored last frame, before it is refreshed on the next line, so
            // every distance is zero on the first frame.
            _distanceToCenter[i] = Mathf.Abs(_distanceReposition[i]);
            _distanceReposition[i] = centerToCompare.position.x - _carouselItems[i].selfRect.position.x;
        }

        if (_targetIsNearestButton)
        {
            float minDistance = Mathf.Min(_distanceToCenter);

            // Later matches overwrite earlier ones, so ties, including that first frame, pick the
            // highest index.
            for (int a = 0; a < _carouselItems.Count; a++)
            {
                if (minDistance == _distanceToCenter[a])
                {
                    _minButtonNumber = a;
                }
            }
        }

        if (!_isDragging)
        {
            LerpToButton(-_carouselItems[_minButtonNumber].selfRect.anchoredPosition.x);
        }
    }

    public void InitCarousel(List<CarouselScrollItem> items)
    {
        // Example: a 16:9 camera gives 1.778 / 2.25 + 0.41 ≈ 1.20, so 1300 spacing becomes about
        // 1560; each call multiplies the stored spacing again.
        float _ratio = Camera.main.aspect / 2.25f + 0.41f;
        _spaceBetweenItems *= _ratio;

        for (int i = 0; i < items.Count; i++)
        {
            // Item 0 stays put; each later item sits one spacing to the right of its predecessor,
            // with z set to 1.
            if (i > 0) items[i].transform.localPosition = new Vector3(
                                                            items[i - 1].transform.localPosition.x + _spaceBetweenItems, 
                                                            items[i].transform.localPosition.y, 
                                                            1f);
        }

        _carouselItems = items;
        buttonLength = _carouselItems.Count;
        _distanceToCenter = new float[buttonLength];
        _distanceReposition = new float[buttonLength];
    }

    /// Middle point should equals to "-button.GetComponent<RectTransform>().anchoredPosition.x"
    public void LerpToButton(float position)
    {
        // Example: at 60 fps and speed 8, t ≈ 0.13, so the panel covers about 13% of the remaining
        // gap per frame, slowing as it nears the target.
        float newX = Mathf.Lerp(scrollPanel.anchoredPosition.x, position, Time.deltaTime * _lerpSpeed);

        Vector2 newPositionValue = new Vector2(newX, scrollPanel.anchoredPosition.y);

        scrollPanel.anchoredPosition = newPositionValue;
    }

    ///#################### CONTROL ####################///

    public void StartDrag()
    {
        // Works only because EndDrag starts the coroutine by this same name; it cancels a snap
        // still pending from an earlier drag.
        StopCoroutine("endDragBuffer");

        _isDragging = true;
        scrollRect.inertia = true;

        _targetIsNearestButton = true;
    }

    public void EndDrag()
    {
        StartCoroutine("endDragBuffer");
    }

    private IEnumerator endDragBuffer()
    {
        yield return new WaitForSeconds(_flickBufferTime);
        _isDragging = false;
        scrollRect.inertia = false;
    }

    public CarouselScrollItem GetItemClosestToCenter()
    {
        CarouselScrollItem ret = null;

        float dist = Mathf.Infinity;

        Vector3 center = this.transform.position;

        // Measures from this object's position, not centerToCompare; returns null when the list is
        // empty and keeps the first item on ties.
        foreach (CarouselScrollItem item in _carouselItems)
        {
            Vector3 diff = item.transform.position - center;
            float curDist = diff.sqrMagnitude;
            if (curDist < dist)
            {
                ret = item;
                dist = curDist;
            }
        }
        return ret;
    }

    public int GetCenterItemIndex()
    {
        return _minButtonNumber;
    }

    public void SetLerpSpeed(float speed)
    {
        _lerpSpeed = speed;
    }

    public void SetFlickBufferTime(float flickBufferTime)
    {
        _flickBufferTime = flickBufferTime;
    }

    public void GoToButton(int buttonIndex)
    {
        // Update then lerps to this index without recomputing it, so the index must be valid for
        // the item list.
        _targetIsNearestButton = false;
        _minButtonNumber = buttonIndex;
    }
}
