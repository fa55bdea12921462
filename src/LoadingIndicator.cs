/*
 * Animates a loading bar with DOTween: Load widens it, UnLoad returns it to its awake-time size,
 * and Complete turns it green, punches the background scale, then shrinks and destroys the
 * indicator. The static instance field keeps the first indicator and destroys later duplicates.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LoadingIndicator : MonoBehaviour
{
	public static LoadingIndicator instance;

	public Image background;
	public Text uiText;
	public Image loadingBackground;
	public Image loadingBar;

	private Color baseColor;
	private Color completeColor;
	private RectTransform loadingBarRect;
	private Vector2 baseLoadingBarSize;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			// Destroy takes effect at the end of the frame, so the rest of Awake still runs on a
			// duplicate.
			Destroy(gameObject);
		}

		baseColor = ColorUtilities.GetUnityColorFromBlockColor(BlockColor.Blue);
		completeColor = ColorUtilities.GetUnityColorFromBlockColor(BlockColor.Green);
		loadingBackground.color = baseColor;
		loadingBar.color = Color.white;

		loadingBarRect = loadingBar.GetComponent<RectTransform>();
		baseLoadingBarSize = loadingBarRect.sizeDelta;
	}

	void Start()
	{

	}

	public void Load(float val)
	{		
		// Width grows from the current size: at width 100, Load(20) tweens toward 120.
		loadingBarRect.DOSizeDelta(new Vector2(loadingBarRect.sizeDelta.x + val, loadingBarRect.sizeDelta.y), UIAnimationManager.speedFast);
	}

	public void UnLoad()
	{
		loadingBarRect.DOSizeDelta(baseLoadingBarSize, UIAnimationManager.speedFast);
	}

	public void Complete()
	{
		loadingBackground.DOColor(completeColor, UIAnimationManager.speedFast);
		loadingBar.DOColor(completeColor, UIAnimationManager.speedFast);

		loadingBackground.transform.DOPunchScale(new Vector3(1.25f, 1.25f, 1.25f), UIAnimationManager.speedFast, 10, 1.0f)
			.OnComplete(() =>
			{
				transform.DOScale(0f, UIAnimationManager.speedMedium).OnComplete(() =>
				{
					Destroy(gameObject, UIAnimationManager.speedMedium);
				});
			});

	}

}
