using DG.Tweening;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels
{
    /// <summary>
    /// Shows a count splash for new messages, then steps through unread messages one at a time,
    /// marking each read as it is dequeued.
    /// </summary>
    public class UIMessageNotification : MonoBehaviour
    {
        [SerializeField]
        private UIInteractable _splashButtonOK = null;
        [SerializeField]
        private Button _splashPanelBackingButton = null;
        [SerializeField]
        private TextMeshProUGUI _splashMessageBody = null;
        [SerializeField]
        private CanvasGroupFadeTweenComponent _splashContentFader = null;
        [SerializeField]
        private RectTransform _splashPanelTransform = null;
        [SerializeField]
        private Image _splashPanelOutline = null;
        [SerializeField]
        private Image _splashPanelBacking = null;
        [SerializeField]
        private Image _messagePanelBacking = null;
        [SerializeField]
        private Button _messagePanelBackingButton = null;
        [SerializeField]
        private RectTransform _messagePanelTransform = null;
        [SerializeField]
        private UIInteractable _buttonMessageOK = null;
        [SerializeField]
        private CanvasGroupFadeTweenComponent _messageTextFader = null;
        [SerializeField]
        private CanvasGroupFadeTweenComponent _messageOKFader = null;
        [SerializeField]
        private TextMeshProUGUI _messageBody = null;
        [SerializeField]
        private TextMeshProUGUI _messageBodyDummy = null;
        [SerializeField]
        private TextMeshProUGUI _messageFooter = null;

        private Vector2 _messagePanelBaseSize;

        private string _currentMessageText;
        private string _currentMessageSender;
        private RectSizeTween _rectSizeTween;

        private void Awake()
        {
            _splashContentFader.Initialize();
            _messageOKFader.Initialize();
            _messageTextFader.Initialize();

            // The base size is the panel with the placeholder text height taken off, so each
            // message adds its own height.
            Vector2 preferredTextSize = _messageBody.GetPreferredValues(_messageBody.text);
            _messagePanelBaseSize = new Vector2(_messagePanelTransform.rect.width, _messagePanelTransform.rect.height - preferredTextSize.y);
        }

        private void OnEnable()
        {
            _splashButtonOK.OnClick += GoToMessagesPanel;
            _splashPanelBackingButton.onClick.AddListener(GoToMessagesPanel);
            _buttonMessageOK.OnClick += GoToNextUnreadMessage;
            _messagePanelBackingButton.onClick.AddListener(GoToNextUnreadMessage);
            // The backing button stays off until the OK button has faded in, so clicks cannot skip
            // mid-transition.
            _messagePanelBackingButton.interactable = false;
            _messageOKFader.OnFadeInComplete += HandleOkFadeInComplete;
            _messageOKFader.OnFadeOutStart += HandleOkFadeOutStart;
        }

        private void OnDisable()
        {
            _splashButtonOK.OnClick -= GoToMessagesPanel;
            _splashPanelBackingButton.onClick.RemoveListener(GoToMessagesPanel);
            _buttonMessageOK.OnClick -= GoToNextUnreadMessage;
            _messagePanelBackingButton.onClick.RemoveListener(GoToNextUnreadMessage);
            _messageOKFader.OnFadeInComplete -= HandleOkFadeInComplete;
            _messageOKFader.OnFadeOutStart -= HandleOkFadeOutStart;
        }

        public void Initialize()
        {
            UserMessage[] unreadMessages = NotificationCenter.UnreadMessageQueue.ToArray();
            int totalNewMessages = 0;

            foreach (UserMessage message in unreadMessages)
            {
                // Only "new" messages are counted; other unread ones still appear in the queue
                // walk but not in the count.
                if (message.status == "new")
                {
                    totalNewMessages++;
                }
            }

            if (totalNewMessages == 0)
            {
                // With nothing new, the splash is skipped and the first queued message is shown
                // directly.
                GoToMessagesPanelImmediate();
                return;
            }

            // For example, 1 gives "message" and 3 gives "messages".
            string splashText = string.Format("You have <color=red>{0}</color> new message{1}!", totalNewMessages, totalNewMessages > 1 ? "s" : "");
            _splashMessageBody.SetText(splashText);
        }

        private void GoToMessagesPanelImmediate()
        {
            UserMessage message;
            if (!TryDequeueNextMessage(out message))
            {
                return;
            }

            SetMessageText(message);
            HandleSplashTransitionComplete();
        }

        // Message count -> First message
        private void GoToMessagesPanel()
        {
            UserMessage message;
            if (!TryDequeueNextMessage(out message))
            {
                return;
            }

            SetMessageText(message);
            Vector2 messageBoxSize = GetTargetMessagePanelSize(_currentMessageText);

            _rectSizeTween = new RectSizeTween(_splashPanelTransform, _splashPanelTransform.rect.size, messageBoxSize, true);

            _splashPanelBacking.DOColor(_messagePanelBacking.color, 0.666666685f);
            _splashPanelOutline.DOColor(_messagePanelBacking.color, 0.666666685f);

            // Unhooked so a second click during the transition cannot dequeue another message.
            _splashButtonOK.OnClick -= GoToMessagesPanel;
            _splashContentFader.OnFadeOutComplete += HandleSplashFadeComplete;
            _splashContentFader.FadeOut(0.333333343f, 0);
        }

        // Returns false if there are no more messages
        private bool TryDequeueNextMessage(out UserMessage message)
        {
            // Message polling is paused while messages are shown, and resumed only once the queue
            // is empty.
            MessageService.Instance.Pause();
            var queue = NotificationCenter.UnreadMessageQueue;
            message = null;

            if (queue.Count == 0)
            {
                MessageService.Instance.UnPause();
                return false;
            }

            message = queue.Dequeue();
            // A message is marked read when dequeued, before it is shown.
            message.status = "read";
            MessageService.Instance.MarkRead(message._id);

            return true;
        }

        private void HandleSplashFadeComplete()
        {
            _rectSizeTween.OnComplete += HandleSplashTransitionComplete;
            _rectSizeTween.Replay(0.333333343f);
        }

        private void HandleSplashTransitionComplete()
        {
            Vector2 messagePanelSize = GetTargetMessagePanelSize(_currentMessageText);
            // Start and end size match, so the tween only fires its completion callbacks to show
            // the OK button and text.
            _rectSizeTween = new RectSizeTween(_messagePanelTransform, messagePanelSize, messagePanelSize, false);
            _rectSizeTween.OnComplete += ActivateMessageOKButton;
            _rectSizeTween.OnComplete += SetCurrentMessageText;

            _messagePanelTransform.gameObject.SetActive(true);
            _splashPanelTransform.gameObject.SetActive(false);

            _rectSizeTween.Replay(0f);
        }

        private Vector2 GetTargetMessagePanelSize(string messageText)
        {
            TMP_TextInfo textInfo = _messageBodyDummy.GetTextInfo(messageText);
            // Height is line count times the first line's height, so a text with no lines would
            // fail on lineInfo[0].
            float extraHeight = textInfo.lineCount * textInfo.lineInfo[0].lineHeight; // All line heights are identical

            return _messagePanelBaseSize + new Vector2(0f, extraHeight);
        }

        private void SetMessageText(UserMessage message)
        {
            // Longer texts are cut to 200 characters plus "...", which keeps the panel within a
            // known height.
            const int maxCharacters = 200;
            // Newlines are flattened so the only line breaks are the greeting's.
            string text = message.message.Replace('\n', ' ');

            if (text.Length > maxCharacters)
            {
                Debug.LogWarning(string.Format("<color=orange><b>Message exceeded max character limit of {0}.</b></color>", maxCharacters));
                text = text.Substring(0, maxCharacters) + "...";
            }

            string toReceiver = UserSessionPrefs.ActiveUser?.username;

            _currentMessageText = toReceiver + ",\n\n" + text;
            _currentMessageSender = "- " + message.fromUsername;
        }

        private void GoToNextUnreadMessage()
        {
            UserMessage message;
            if (!TryDequeueNextMessage(out message))
            {
                // With no messages left, the whole notification object is removed.
                Destroy(gameObject);
                return;
            }

            SetMessageText(message);

            _rectSizeTween.ChangeValues(_messagePanelTransform.rect.size, GetTargetMessagePanelSize(_currentMessageText), false);
            // The resize waits for the text and OK fade-outs to finish before it plays.
            _rectSizeTween.ReplayDelayed(0.333333343f, 0.166666672f);

            _messageOKFader.FadeOut(0.166666672f, 0f);
            _messageTextFader.FadeOut(0.166666672f, 0f);
        }

        private void ActivateMessageOKButton()
        {
            _messageOKFader.FadeIn(0.25f, 1f);
        }

        private void HandleOkFadeOutStart()
        {
            _messagePanelBackingButton.interactable = false;
        }

        private void HandleOkFadeInComplete()
        {
            _messagePanelBackingButton.interactable = true;
        }

        private void SetCurrentMessageText()
        {
            _messageTextFader.FadeIn(0.333333343f, 0f);
            // The text is set as the fade-in starts, after the panel has finished resizing.
            _messageBody.SetText(_currentMessageText);
            _messageFooter.SetText(_currentMessageSender);
        }
    }
}
