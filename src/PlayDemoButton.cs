/*
 * Animates a button while it is enabled. The outline, icon and label fade back and forth between
 * two colors, and the icon bounces, squashing when it lands. Two independent coroutines each end
 * by starting a fresh copy of themselves; OnEnable starts both by name and OnDisable stops them by
 * name.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class PlayDemoButton : MonoBehaviour
{
    [SerializeField]
    private Image _outline;

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private TextMeshProUGUI _text;

    [SerializeField]
    private Color _colorOne;

    [SerializeField]
    private Color _colorTwo;

    /// <summary>
    /// Each color leg lasts 0.75 s, so a full round trip between the two colors takes 1.5 s before
    /// it repeats.
    /// </summary>
    private const float _cycleSpeed = 0.75f;
    private const Ease _ease = Ease.InOutQuad;

    private const float _bounceAmount = 5f;
    private const float _bounceSpeed = 0.13f;
    private const Ease _bounceUpEase = Ease.InOutCubic;
    private const Ease _bounceDownEase = Ease.InOutCubic;

    /// <summary>
    /// The icon is squashed to 85% height while on the ground and restored to full height while in
    /// the air.
    /// </summary>
    private const float _squishYScale = 0.85f;
    private const Ease _squishEase = Ease.Linear;

    /// <summary>
    /// Set in Start. The first Y move in BounceIconCo comes only after a wait, by which time this
    /// has been captured.
    /// </summary>
    private float _initialIconYPos;
    private void Start()
    {
        _initialIconYPos = _icon.transform.localPosition.y;
    }

    void OnEnable()
    {
        StartCoroutine("CycleColorsCo");
        StartCoroutine("BounceIconCo");
    }

    void OnDisable()
    {
        StopCoroutine("CycleColorsCo");
        StopCoroutine("BounceIconCo");
    }

    private IEnumerator CycleColorsCo()
    {
        _outline.DOColor(_colorTwo, _cycleSpeed).SetEase(_ease);
        _icon.DOColor(_colorTwo, _cycleSpeed).SetEase(_ease);
        _text.DOColor(_colorTwo, _cycleSpeed).SetEase(_ease);

        yield return new WaitForSeconds(_cycleSpeed);

        _outline.DOColor(_colorOne, _cycleSpeed).SetEase(_ease);
        _icon.DOColor(_colorOne, _cycleSpeed).SetEase(_ease);
        _text.DOColor(_colorOne, _cycleSpeed).SetEase(_ease);

        yield return new WaitForSeconds(_cycleSpeed);

        StartCoroutine("CycleColorsCo");
    }

    private IEnumerator BounceIconCo()
    {
        // The order is squash, then rise and unsquash, fall and squash, rise and unsquash, fall
        // and squash, and finally unsquash. Five 0.13 s waits plus the 1.3 s rest make each cycle
        // 1.95 s.
        _icon.transform.DOScaleY(_squishYScale, _bounceSpeed).SetEase(_squishEase);
        yield return new WaitForSeconds(_bounceSpeed);
        _icon.transform.DOLocalMoveY(_initialIconYPos + _bounceAmount, _bounceSpeed).SetEase(_bounceUpEase);
        _icon.transform.DOScaleY(1f, _bounceSpeed).SetEase(_squishEase);
        yield return new WaitForSeconds(_bounceSpeed);
        _icon.transform.DOLocalMoveY(_initialIconYPos, _bounceSpeed).SetEase(_bounceDownEase);
        _icon.transform.DOScaleY(_squishYScale, _bounceSpeed).SetEase(_squishEase);
        yield return new WaitForSeconds(_bounceSpeed);
        _icon.transform.DOLocalMoveY(_initialIconYPos + _bounceAmount, _bounceSpeed).SetEase(_bounceUpEase);
        _icon.transform.DOScaleY(1f, _bounceSpeed).SetEase(_squishEase);
        yield return new WaitForSeconds(_bounceSpeed);
        _icon.transform.DOLocalMoveY(_initialIconYPos, _bounceSpeed).SetEase(_bounceDownEase);
        _icon.transform.DOScaleY(_squishYScale, _bounceSpeed).SetEase(_squishEase);
        yield return new WaitForSeconds(_bounceSpeed);
        _icon.transform.DOScaleY(1f, _bounceSpeed).SetEase(_squishEase);
        yield return new WaitForSeconds(1.3f);

        StartCoroutine("BounceIconCo");
    }
}
