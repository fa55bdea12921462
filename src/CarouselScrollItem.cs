/*
 * Caches its RectTransform on Awake for the carousel's per-frame position reads.
 */
using UnityEngine;

public class CarouselScrollItem : MonoBehaviour
{
    [HideInInspector] public RectTransform selfRect;

    public void Awake()
    {
        selfRect = this.GetComponent<RectTransform>();
    }
}
