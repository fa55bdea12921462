/*
 * Fades an Image's alpha with DOTween. Awake makes the image transparent, Run fades it to opaque,
 * ResetWithFade fades it back to clear, and FadeToDestroy destroys the object once that fade
 * completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(Image))]
public class FadeToBlack : MonoBehaviour
{
    private Image _uiImage;

    private void Awake()
    {
        _uiImage = GetComponent<Image>();
        Reset();
    }

	public Tweener Run() => _uiImage.DOFade(1f, UIAnimationManager.speedSlowAsCrap);

	public Tweener ResetWithFade() => _uiImage.DOFade(0f, UIAnimationManager.speedFast);

    public void FadeToDestroy() => ResetWithFade().OnComplete(() => { Destroy(gameObject); });

    public void Reset() => _uiImage.color = new Color(_uiImage.color.r, _uiImage.color.g, _uiImage.color.b, 0);
}
