/*
 * Bounces the object's local Y position twice, rests, and repeats for as long as the component is
 * enabled, timing DOTween moves from a coroutine.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class OnboardingBouncyGuy : MonoBehaviour
{
    private const float _bounceAmount = 6.5f;
    private const float _bounceSpeed = 0.13f;
    private const Ease _bounceUpEase = Ease.InOutCubic;
    private const Ease _bounceDownEase = Ease.InOutCubic;

    /// <summary>
    /// The rest height, captured in Start; each bounce rises 6.5 units above it and comes back
    /// down.
    /// </summary>
    private float _initialPosition;
    private void Start()
    {
        _initialPosition = transform.localPosition.y;
    }

    void OnEnable()
    {
        // Started by name so that OnDisable can stop it by name. The leading wait in the coroutine
        // means the first move runs after Start has set the rest height, even though OnEnable runs
        // first.
        StartCoroutine("BounceIconCo");
    }

    void OnDisable()
    {
        StopCoroutine("BounceIconCo");
    }

    private IEnumerator BounceIconCo()
    {
        yield return new WaitForSeconds(_bounceSpeed);
        transform.DOLocalMoveY(_initialPosition + _bounceAmount, _bounceSpeed).SetEase(_bounceUpEase);
        yield return new WaitForSeconds(_bounceSpeed);
        transform.DOLocalMoveY(_initialPosition, _bounceSpeed).SetEase(_bounceDownEase);
        yield return new WaitForSeconds(_bounceSpeed);
        transform.DOLocalMoveY(_initialPosition + _bounceAmount, _bounceSpeed).SetEase(_bounceUpEase);
        yield return new WaitForSeconds(_bounceSpeed);
        transform.DOLocalMoveY(_initialPosition, _bounceSpeed).SetEase(_bounceDownEase);
        yield return new WaitForSeconds(_bounceSpeed);
        // One cycle lasts 5 × 0.13 + 1.04 = 1.69 seconds: five 0.13 s waits plus this 1.04 s rest.
        // The coroutine then starts a fresh copy of itself.
        yield return new WaitForSeconds(1.04f);

        StartCoroutine("BounceIconCo");
    }
}
