/*
 * Shows progress by enabling one image per step and playing a matching capture tone for each.
 * Reset hides every image and stops the animator. FakeIncrement lights every image at once and
 * hands the display over to the animator.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UIProgressBar : MonoBehaviour {
    [Header("UI")]
    public GridLayoutGroup uiGridLayout;
    public Image[] elements;
    public delegate void HandleOnComplete();
    public event HandleOnComplete OnComplete;

    /// <summary>
    /// Holds -1 when nothing is lit, so the first Increment lights element 0.
    /// </summary>
    private int lastActiveElement = -1;
    private Animator animator;

    //Auto Refresh
    public bool auto;

    void Awake()
    {
        if (animator == null)
            animator = GetComponent<Animator>();
    }

    void Start () {
        if (!auto)
        {
            lastActiveElement = -1;
            for ( var i = 0; i < elements.Length; i++ ) elements[i].enabled = false;
        }
    }

    /// <summary>
    /// Stops at the last element. With 4 elements, the fifth call returns before indexing. Tone n
    /// is played for element n.
    /// </summary>
    public void Increment()
    {
        if ( lastActiveElement >= elements.Length - 1 ) return;

        elements[++lastActiveElement].enabled = true;

        SoundManager.Instance.PlayProgressSound(SoundManager.Instance.captureTones[lastActiveElement]);
    }

    /// <summary>
    /// Also restores each image's scale to one, undoing whatever scale changes were made while the
    /// animator ran after FakeIncrement.
    /// </summary>
    public void Reset()
    {
        animator.enabled = false;

        lastActiveElement = -1;
        for(int i = 0;i<elements.Length;i++)
        {
            elements[i].transform.localScale = Vector3.one;
            elements[i].enabled = false;
        }
    }

    public void FakeIncrement()
    {
        for(int i = 0;i<elements.Length;i++)
        {
            elements[i].enabled = true;
        }
        animator.enabled = true;
    }

    public void StopProgress()
    {
        Reset();
    }

    void Complete()
    {
        if (OnComplete != null)
        {
            OnComplete();
        }
    }
}
