/*
 * A banner that takes color, icon and title from BuilderInformation and slides from below the
 * screen to the center. It fires OnFullVisibility, waits, then slides off the top and fires
 * OnComplete. Show starts the chain, and each tween's completion calls the next step.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public sealed class TitleScreen : MonoBehaviour {
    public const float PANEL_MOVEMENT_DURATION = 0.2f;
    public const float DELAY_OUT = 1f;

    [SerializeField] private Vector2 _containerOffScreenPositionTop = new Vector2(0f, 1600f);
    [SerializeField] private Vector2 _containerOffScreenPositionBottom = new Vector2(0f, -1600f);
    [SerializeField] private RectTransform _rect = null;
    [SerializeField] private TextMeshProUGUI _text = null;
    [SerializeField] private Image _background = null;
    [SerializeField] private Image _icon = null;

    [SerializeField] private Ease containerEaseIn;
    [SerializeField] private Ease containerEaseOut;

    public UnityEvent OnComplete;
    public UnityEvent OnFullVisibility;


    public void Show(BuilderInformation settings) {
        gameObject.SetActive(true);
        // Turns on both the object and this component.
        enabled = true;

        _background.color = settings.color;
        _icon.sprite = settings.icon;
        _text.SetText(settings.title);
        // Starts from the bottom every time, so repeated shows move the same way.
        _rect.anchoredPosition = _containerOffScreenPositionBottom;
        // Arrival at center calls Hide, which moves the chain on.
        _rect.DOAnchorPos(Vector2.zero, PANEL_MOVEMENT_DURATION, false).SetEase(containerEaseIn).OnComplete(Hide);
    }

    private void Hide() {
        OnFullVisibility?.Invoke();
        // SetDelay holds the banner at the center for DELAY_OUT (1 s) before the 0.2 s exit.
        _rect.DOAnchorPos(_containerOffScreenPositionTop, PANEL_MOVEMENT_DURATION, false).SetEase(containerEaseOut).SetDelay(DELAY_OUT).OnComplete(HandleAnimationComplete);
    }

    private void HandleAnimationComplete() {
        // The object stays active, parked at the top position.
        OnComplete?.Invoke();
    }
}
