using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PageIndicator : MonoBehaviour 
{
    //Needs to contain images for each page seperately. The individual images should be in the correct order. 
    //If it's a two page component: two images should be added. If it's a one page component: only one image
    //Therefore, the sympbols and images will be overlapping when turned on and off.
    //It will be handled like a photoshop layer system, with images stacked on top of each other. The top layer will be the active layer to display.
    //Using multiple images allows better control of tweening effects between each image.
    [SerializeField] private List<Image> _fillImages;
    [SerializeField] private List<Image> _outlineImages;

    private Image _activeFillImage;
    private int _activePageIndex;

    void Start()
    {
        // Always starts on the first page, so _fillImages needs at least one entry.
        _activePageIndex = 0;
        ShowPageIndicatorByIndex(_activePageIndex);
    }

    public void ShowNextPageAsActive()
    {
        // Wraps around. With 3 pages, next from index 2 goes to 0, and previous from index 0 goes
        // to 2.
        if(_activePageIndex < _fillImages.Count - 1)
        {
            _activePageIndex++;
        }
        else
        {
            _activePageIndex = 0;
        }

        ShowPageIndicatorByIndex(_activePageIndex);
    }

    public void ShowPreviousPageAsActive()
    {
        if (_activePageIndex > 0)
        {
            _activePageIndex--;
        }
        else
        {
            _activePageIndex = _fillImages.Count - 1;
        }

        ShowPageIndicatorByIndex(_activePageIndex);
    }

    public void ShowPageIndicatorByIndex(int index)
    {
        // Only the previously shown image is hidden. Any other fill image left active elsewhere
        // stays visible. The index must be within _fillImages.
        if(_activeFillImage != null)
        {
            _activeFillImage.gameObject.SetActive(false);
        }

        _fillImages[index].gameObject.SetActive(true);
        _activeFillImage = _fillImages[index];
    }

    /// <summary>
    /// Tweens each image in a list to a variable color.
    /// </summary>
    public void FadeToColor(Color color)
    {
        // Hidden images are tweened as well, so a page switched to later already has the new
        // colour.
        foreach (Image fillImage in _fillImages)
        {
            fillImage.DOColor(color, UIAnimationManager.speedMedium);
        }

        foreach (Image outlineImage in _outlineImages)
        {
            outlineImage.DOColor(color, UIAnimationManager.speedMedium);
        }
    }

}
