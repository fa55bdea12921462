/*
 * Binds two UI sliders to the carousel's lerp speed and flick buffer time, echoing each value into
 * a text label.
 */
using UnityEngine;
using UnityEngine.UI;

public class HomeSliderMenuConfig : MonoBehaviour {

    [SerializeField] private CarouselScroller carousel;
    [SerializeField] private Slider speedSlider;
    [SerializeField] private Slider flickSlider;
    [SerializeField] private Text speedSliderValue;
    [SerializeField] private Text flickSliderValue;

    private void OnEnable()
    {
        speedSlider.onValueChanged.AddListener(UpdateSpeed);
        flickSlider.onValueChanged.AddListener(UpdateFlickablity);
    }

    private void OnDisable()
    {
        speedSlider.onValueChanged.RemoveListener(UpdateSpeed);
        flickSlider.onValueChanged.RemoveListener(UpdateFlickablity);
    }

    private void UpdateSpeed (float val)
    {
        // The event argument is ignored and the slider is read directly; both carry the same value
        // when the change comes from this slider.
        carousel.SetLerpSpeed(speedSlider.value);
        speedSliderValue.text = speedSlider.value.ToString();
    }

    private void UpdateFlickablity(float val)
    {
        carousel.SetFlickBufferTime(flickSlider.value);
        flickSliderValue.text = flickSlider.value.ToString();
    }
 }
