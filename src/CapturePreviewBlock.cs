/*
 * Draws one cell of the capture preview grid as a UI image, tinted by block color. Initialize must
 * run after Awake, because it uses the RectTransform and Image fetched there. It also builds the
 * reusable tween that animated color changes depend on.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;


public class CapturePreviewBlock : MonoBehaviour {
	private RectTransform rectTransform;

	public int col;
	public int row;
	[SerializeField]
	private Image imageDisplay;
	Tweener blockChangedTweener;

	void Awake() {
		rectTransform = GetComponent<RectTransform>();
		imageDisplay = GetComponent<Image>();
	}

	public void MarkTransparent() {
		// Keeps the current RGB and only lowers alpha to 0.3, so the cell stays tinted but faint.
		imageDisplay.color = new Color(imageDisplay.color.r, imageDisplay.color.g, imageDisplay.color.b, 0.3f);
	}

	public void Initialize(int col, int row, float startOffset, float spacing, float size, Sprite sprite) {
		this.col = col;
		this.row = row;
		imageDisplay.sprite = sprite;
		SetBlockColor(BlockColor.Blank);
		rectTransform.sizeDelta = new Vector2(size, size);
		rectTransform.anchoredPosition = new Vector2((col * spacing) + startOffset, (row * spacing) + startOffset);

		// The tween is kept alive and paused so that SetBlockColor can retarget it repeatedly;
		// each time it starts playing it triggers a punch-scale.
		blockChangedTweener = imageDisplay.DOColor(Color.clear, UIAnimationManager.speedSlowAsCrap).SetAutoKill(false);
		blockChangedTweener.OnPlay(
			() => rectTransform.DOPunchScale(new Vector3(1.2f, 1.2f, 1), UIAnimationManager.speedSlow, 10, 1.0f)
		);
		blockChangedTweener.Pause();
	}

	public void SetBlockColor(BlockColor newBlockColor, bool animate = false) {
		Color newColor = Color.black;

		if (newBlockColor != BlockColor.Blank) {
			newColor = ColorUtilities.blockRGB[newBlockColor];
		}

		if(!animate) {
			imageDisplay.color = newColor;
			return;
		}

		// Reuses the single tween built in Initialize rather than creating a new one, so animate
		// needs Initialize to have run.
		blockChangedTweener.ChangeEndValue(newColor);
		if(!blockChangedTweener.IsPlaying()) {
			blockChangedTweener.Play();
		}
	}
}
