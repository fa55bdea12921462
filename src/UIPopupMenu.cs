/*
 * Runs the dim backdrop behind a popup. Awake makes the overlay transparent. Start fades it to 70%
 * black, plays the popup sound and raises OnInit. Dismiss fades it out, raises OnDismiss and
 * destroys the popup object. isAnimating stays true while either fade runs.
 */
using DG.Tweening;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIPopupMenu : MonoBehaviour
{
	[Tooltip("Reference populated programmatically")]
	public RawImage overlay;
	
	public UnityEvent OnDismiss { get; private set; } = new UnityEvent();
	public UnityEvent OnInit { get; private set; } = new UnityEvent();

	public bool isAnimating;

	public static UIPopupMenu instance;

	public virtual void Awake()
	{
		if(instance == null)
		{
			// Only the first instance to wake is stored; later popups leave it unchanged.
			instance = this;
		}
		
		if (overlay == null)
		{
			overlay = GetComponent<RawImage>();
		}
		overlay.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);	
	}

	public virtual void Start()
	{
		isAnimating = true;
		overlay.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.7f), UIAnimationManager.speedFast).OnComplete( () => {
			SingletonComponent<SoundManager>.Instance.PlaySound(SingletonComponent<SoundManager>.Instance.menuPopup);
			OnInit?.Invoke();
			isAnimating = false;
		});
	}

	public virtual void Dismiss()
	{
		isAnimating = true;
		overlay.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), UIAnimationManager.speedFast).OnComplete( () => {
			OnDismiss?.Invoke();
			isAnimating = false;
			Destroy(gameObject);
		});
	}
}
