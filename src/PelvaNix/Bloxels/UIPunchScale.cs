/*
 * Gives a Button a small scale punch on every click, using DOTween.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels
{
  [RequireComponent(typeof(Button))]
  public sealed class UIPunchScale : MonoBehaviour
  {
    /// <summary>
    /// Hides Component.transform with a field cached in Awake.
    /// </summary>
    [HideInInspector] public Transform transform;

    private Button _button;
    [SerializeField] private float _transitionDuration;

    private void Awake()
    {
      transform = gameObject.transform;
      _button = GetComponent<Button>();
    }

    private void OnEnable()
    {
      _button.onClick.AddListener(PunchScale);
    }

    private void OnDisable()
    {
      _button.onClick.RemoveListener(PunchScale);

      // Completing on kill returns the scale to rest if the object is disabled mid-punch.
      transform.DOKill(true);
    }

    private void PunchScale()
    {
      // Punches 10% on each axis with one vibration and no elasticity.
      transform.DOPunchScale(Vector3.one * .1f, _transitionDuration, 1, 0f);
    }
  } 
}
