/*
 * One thumbnail in an animation timeline. It shows a 13x13 single-channel image of a frame and
 * forwards clicks and its add-before, add-after and delete buttons to the owning
 * AnimationTimeline. It scales its outline and context buttons up only while it is the active
 * frame. Each frame owns its own undo history and hands it to the editor state when activated, so
 * undo and redo follow the selected frame. The controller field must be set before any click or
 * button press reaches the frame.
 */
using PelvaNix.Utilities;
using DG.Tweening;
using PelvaNix;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EditorTools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TimelineFrame : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
    [HideInInspector] public AnimationTimeline controller;

    private Texture2D _texture;
    [SerializeField] private RawImage _uiRawImage;
    [HideInInspector] public RectTransform rect;

    public UIButton uiButtonDelete;
    public UIButton uiButtonAddBefore;
    public UIButton uiButtonAddAfter;

    public Image uiImageOutline;

    private bool _isActive;

    [HideInInspector] public bool isDragging;
    private UndoRedo _undoRedo;

    private void Awake()
    {
        rect = transform as RectTransform;
        _isActive = false;

        // Starts fully transparent so OnEnable can fade the image in.
        _uiRawImage.color = new Color(1f, 1f, 1f, 0f);

        uiButtonDelete.transform.localScale = Vector3.zero;
        uiButtonAddAfter.transform.localScale = Vector3.zero;
        uiButtonAddBefore.transform.localScale = Vector3.zero;

        _texture = new Texture2D(13, 13, TextureFormat.Alpha8, false)
        {
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };

        _uiRawImage.texture = _texture;
        _undoRedo = new UndoRedo();

        DeActivate();
    }

    private void OnEnable()
    {
        _uiRawImage.DOFade(1f, UIAnimationManager.speedSlow);
        uiButtonDelete.OnClick += DeleteButtonPressed;
        uiButtonAddBefore.OnClick += AddBefore;
        uiButtonAddAfter.OnClick += AddAfter;
    }

    private void OnDisable()
    {
        // Snapping alpha back to zero at once lets the next enable fade in again from transparent.
        _uiRawImage.DOFade(0f, 0f);
        uiButtonDelete.OnClick -= DeleteButtonPressed;
        uiButtonAddBefore.OnClick -= AddBefore;
        uiButtonAddAfter.OnClick -= AddAfter;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        rect.DOScale(0.95f, UIAnimationManager.speedFast);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        rect.DOScale(1f, UIAnimationManager.speedFast);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks are ignored while the isDragging flag is set, so a drag does not also select the
        // frame.
        if (isDragging)
        {
            return;
        }

        SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.confirmC);

        Select();
    }

    /// <summary>
    /// The timeline position is the sibling index, so reordering children in the hierarchy reorders
    /// frames.
    /// </summary>
    public int GetIndex()
    {
        return rect.GetSiblingIndex();
    }

    /// <summary>
    /// The bytes hold one alpha value per pixel, so a full frame is 13*13 = 169 bytes.
    /// </summary>
    public void UpdateDisplay(byte[] bytes)
    {
        _texture.LoadRawTextureData(bytes);
        _texture.Apply();
    }

    public void Activate()
    {
        _isActive = true;

        uiImageOutline.transform.localScale = Vector3.one;

        ToggleContextButtons();

        // Each frame keeps one UndoRedo for its whole lifetime, so edits undone here belong to
        // this frame only.
        EditorState.Instance.SetUndoRedo(_undoRedo);
    }

    public void DeActivate()
    {
        _isActive = false;

        uiImageOutline.transform.localScale = Vector3.zero;

        ToggleContextButtons();
    }

    public void ToggleContextButtons()
    {
        if (_isActive)
        {
            // The buttons grow back to full size with an elastic ease; DeActivate shrinks them the
            // same way.
            uiButtonAddBefore.transform.DOScale(1f, UIAnimationManager.speedMedium).SetEase(Ease.OutElastic);
            uiButtonAddAfter.transform.DOScale(1f, UIAnimationManager.speedMedium).SetEase(Ease.OutElastic);
            uiButtonDelete.transform.DOScale(1f, UIAnimationManager.speedMedium).SetEase(Ease.OutElastic);
        }
        else
        {
            uiButtonAddBefore.transform.DOScale(0f, UIAnimationManager.speedMedium).SetEase(Ease.OutElastic);
            uiButtonAddAfter.transform.DOScale(0f, UIAnimationManager.speedMedium).SetEase(Ease.OutElastic);
            uiButtonDelete.transform.DOScale(0f, UIAnimationManager.speedMedium).SetEase(Ease.OutElastic);
        }
    }

    public void Select()
    {
        // Passes both this frame and its sibling index so the timeline can mark it as current.
        controller.SetCurrentFrame(this, transform.GetSiblingIndex());
    }

    private void AddBefore()
    {
        SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.popB);

        // Inserts relative to the timeline's current frame rather than by this frame's own index.
        controller.AddFrameBeforeCurrentFrame();
    }

    private void AddAfter()
    {
        SoundManager.PlayOneShot(SingletonComponent<SoundManager>.Instance.popB);

        controller.AddFrameAfterCurrentFrame();
    }

    private void DeleteButtonPressed()
    {
        SoundManager.PlayEventSound(SoundEvent.Trash);

        controller.DeleteCurrentFrame();
    }
}
