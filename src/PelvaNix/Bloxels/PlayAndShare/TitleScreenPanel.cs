/*
 * Title screen panel showing the game title, creator name, a tap button and an animated character.
 * InitializeDisplay sets the texts and shows the container at once. At end of frame, it builds
 * idle and jump sprites from the character's frame data through SpriteProvider, and OnDestroy
 * despawns them. Show, Hide and the forwarded show and hide events come from an
 * AnchoredPositionShowable container. PlayTransitionEffect makes the character jump while
 * StartText plays its effect. The two Calculate methods give values that size and place a camera
 * to match the character.
 */
using System.Collections;

using DG.Tweening;

using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.Variables;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using DataExtensions = PelvaNix.Bloxels.DataStructures.ExtensionsUtility;

namespace PelvaNix.Bloxels.PlayAndShare
{
    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform))]
    public sealed class TitleScreenPanel : MonoBehaviour
    {
        [SerializeField]
        private Direction _hideDirection = Direction.Left;

        [SerializeField, HideInInspector] private RectTransform _rectTransform;

        [SerializeField, Header("Configuration")] private AnchoredPositionShowable _mainContainer;

        public UnityEvent OnClick => _buttonTapPanel.onClick;

        public UnityEvent OnFlashEffectComplete => _startText.OnEffectComplete;

        /// <summary>
        /// These accessors forward subscriptions straight to the container, so the panel stores no
        /// handlers of its own.
        /// </summary>
        public event HandleTweenStart OnShowStart
        {
            add { _mainContainer.OnShowStart += value; }
            remove { _mainContainer.OnShowStart -= value; }
        }

        public event HandleTweenComplete OnShowComplete
        {
            add { _mainContainer.OnShowComplete += value; }
            remove { _mainContainer.OnShowComplete -= value; }
        }

        public event HandleTweenStart OnHideStart
        {
            add { _mainContainer.OnHideStart += value; }
            remove { _mainContainer.OnHideStart -= value; }
        }

        public event HandleTweenComplete OnHideComplete
        {
            add { _mainContainer.OnHideComplete += value; }
            remove { _mainContainer.OnHideComplete -= value; }
        }

        [Space, Header("Component Dependencies")]
        [SerializeField] private TitleText _titleTextComponent = null;
        [SerializeField] private StartText _startText = null;
        [SerializeField] private UISimpleSpriteAnimator _characterAnimator = null;
        /// <summary>
        /// Scratch buffer filled anew with each frame's raw texture data in BuildSprites before
        /// SpawnFrame is called.
        /// </summary>
        [SerializeField] private ByteArray _frameBuffer;
        [SerializeField] private TMP_Text _developerTextComponent = null;
        [SerializeField] private Button _buttonTapPanel = null;

        private Character _character;
        private Sprite[] _characterIdleSprites;
        private Sprite[] _characterJumpSprites;
        private float _characterIdleFps;
        private float _characterJumpFps;

        private void Reset()
        {
            _rectTransform = transform as RectTransform;
        }

        /// <summary>
        /// Re-enabling shows the prompt and character again; the character is hidden once a hide
        /// animation completes.
        /// </summary>
        private void OnEnable()
        {
            _startText.Show();
            _characterAnimator.gameObject.SetActive(true);
            OnHideComplete += TitleScreenPanel_HandleHideComplete;
        }

        private void OnDisable()
        {
            OnHideComplete -= TitleScreenPanel_HandleHideComplete;
        }

        private void OnDestroy()
        {
            // The null-conditional check covers destruction before the sprites were built, while
            // the arrays are still null.
            if (_characterIdleSprites?.Length > 0)
            {
                foreach (Sprite sprite in _characterIdleSprites)
                {
                    SpriteProvider.Instance.DespawnFrame(sprite);
                }
            }

            if (_characterJumpSprites?.Length > 0)
            {
                foreach (Sprite sprite in _characterJumpSprites)
                {
                    SpriteProvider.Instance.DespawnFrame(sprite);
                }
            }
        }

        public void InitializeDisplay(string title, string developer, Character character)
        {
            _character = character;

            _titleTextComponent.SetText(title);
            _developerTextComponent.SetText(developer);

            _mainContainer.ShowImmediate();

            StartCoroutine(SpriteDelay(SetupCharacterVisuals));
        }

        /// <summary>
        /// Waits the given seconds, or until end of frame when seconds is zero or less, then runs
        /// the action once.
        /// </summary>
        private IEnumerator SpriteDelay(System.Action action, float seconds = 0)
        {
            if (seconds > 0)
                yield return new WaitForSeconds(seconds);
            else
                yield return new WaitForEndOfFrame();

            action();
        }

        private void SetupCharacterVisuals()
        {
            BuildSprites(_character);
            _characterAnimator.SetFrameRate(_characterIdleFps);
            _characterAnimator.SetSprites(_characterIdleSprites);
            _characterAnimator.gameObject.SetActive(true);
        }

        private void BuildSprites(Character character)
        {
            _characterIdleFps = character[Character.AnimationStates.Idle].FPS;
            _characterJumpFps = character[Character.AnimationStates.Walk].FPS;
            // Each array gets one sprite per frame of its state. For example, a 4-frame idle
            // yields four sprites, which OnDestroy later despawns.
            _characterIdleSprites = new Sprite[character[Character.AnimationStates.Idle].Frames.Length];
            _characterJumpSprites = new Sprite[character[Character.AnimationStates.Jump].Frames.Length];

            for (int i = 0; i < _characterIdleSprites.Length; i++)
            {
                character[Character.AnimationStates.Idle].Frames[i].GetRawTextureData(_frameBuffer);
                _characterIdleSprites[i] = SpriteProvider.Instance.SpawnFrame(_frameBuffer);
            }
            for (int i = 0; i < _characterJumpSprites.Length; i++)
            {
                character[Character.AnimationStates.Jump].Frames[i].GetRawTextureData(_frameBuffer);
                _characterJumpSprites[i] = SpriteProvider.Instance.SpawnFrame(_frameBuffer);
            }
        }

        public void Show()
        {
            _mainContainer.Show();
        }

        public void ShowImmediate()
        {
            _mainContainer.ShowImmediate();
        }

        public void Hide()
        {
            _mainContainer.HideBySize(_hideDirection);
        }

        public float CalculateOrthographicSizeByCharacterSize()
        {
            // Half the ratio of container height to character height. A 1000-unit panel with a
            // 100-unit character gives 5, a visible height of 10 in which the character spans one
            // unit.
            return (_mainContainer.RectTransform.rect.size.y / (_characterAnimator.transform as RectTransform).rect.size.y) * 0.5f;
        }

        public float CalculateCharacterNormalizedPosition()
        {
            // Centered anchors are written first so anchoredPosition.y is measured from the
            // container's center. The result is that offset as a fraction of container height; for
            // example, 150 over 1000 gives 0.15.
            RectTransform tr = _characterAnimator.transform as RectTransform;
            tr.anchorMin = new Vector2(0.5f, 0.5f);
            tr.anchorMax = new Vector2(0.5f, 0.5f);
           return (tr.anchoredPosition.y / _mainContainer.RectTransform.rect.size.y);
        }

        public void PlayTransitionEffect(Character character)
        {
            PlayCharacterJumpEffect(character);
            _startText.PlayEffect();
        }

        private void PlayCharacterJumpEffect(Character character)
        {
            RectTransform characterTransform = _characterAnimator.transform as RectTransform;
            // Raises the character by three quarters of its height in 0.333 s and yoyos back, two
            // loops in all. Jump sprites play during the tween and idle sprites return on
            // completion.
            characterTransform.DOAnchorPosY(characterTransform.anchoredPosition.y + characterTransform.rect.size.y * 0.75f, 0.333f)
                .SetLoops(2, LoopType.Yoyo)
                .SetEase(Ease.OutExpo)
                .OnStart(() => {
                    _characterAnimator.SetSprites(_characterJumpSprites);
                    _characterAnimator.SetFrameRate(_characterJumpFps);
                })
                .OnComplete(() => {
                    _characterAnimator.SetSprites(_characterIdleSprites);
                    _characterAnimator.SetFrameRate(_characterIdleFps);
                });
                
        }
        

        /// <summary>
        /// Hides the character once the container has finished hiding.
        /// </summary>
        private void TitleScreenPanel_HandleHideComplete()
        {
            _characterAnimator.gameObject.SetActive(false);
        }
    }
}
