/*
 * Each frame, sets the page indicator to the carousel's current centre item index.
 */
using UnityEngine;

public class HomePageIndicatorContoller : MonoBehaviour
{
	[SerializeField] private CarouselScroller _carousel;
	[SerializeField] private PageIndicator _pageIndicator;

	private void Update()
	{
		_pageIndicator.ShowPageIndicatorByIndex(_carousel.GetCenterItemIndex());
	}
}
