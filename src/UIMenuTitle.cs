/*
 * Animates a menu title. ResetUI collapses it to scale 0, clears its rotation and fades the texts
 * out instantly with zero-length tweens. Init plays them back one after another: it scales up,
 * fades in the optional eyebrow and then the primary text, and tilts 2 degrees when shouldRotate
 * is set.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMenuTitle : MonoBehaviour
{
    [Tooltip("Not required")]      
	public TextMeshProUGUI uiTextEyebrow;
	public TextMeshProUGUI uiTextPrimary;

	public Sequence initSequence;

	public bool shouldRotate;

	public void ResetUI()
	{
        transform.localScale = Vector3.zero;
        transform.DORotate(Vector3.zero, 0.0f);
		if(uiTextEyebrow != null) uiTextEyebrow.DOFade(0.0f, 0.0f);
		uiTextPrimary.DOFade(0.0f, 0.0f);
	}

	public void Init()
	{
		initSequence = DOTween.Sequence();

		initSequence.Append(transform.DOScale(1.0f, UIAnimationManager.speedMedium).SetEase(Ease.OutExpo));	
		if(uiTextEyebrow != null) initSequence.Append(uiTextEyebrow.DOFade(1.0f, UIAnimationManager.speedMedium));	
		initSequence.Append(uiTextPrimary.DOFade(1.0f, UIAnimationManager.speedMedium));

		if (shouldRotate)
		{
            initSequence.Append(transform.DORotate(new Vector3(0.0f, 0.0f, 2.0f), UIAnimationManager.speedFast).SetEase(Ease.InOutElastic));
		}

		initSequence.Play();
	}
}
