/*
 * One row in a message list. Initialize shows the sender, the text and the creation time (for
 * example "Mar 05, 3:07 PM"), then keeps the message. A click hands that message to the
 * notification center and then asks it to try the messages popup.
 */
using PelvaNix.Utilities;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace PelvaNix.Bloxels
{
    public sealed class MessageView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TextMeshProUGUI _fromText;
        [SerializeField] private TextMeshProUGUI _messageText;
        [SerializeField] private TextMeshProUGUI _dateText;

        private UserMessage _message;

        public void Initialize(UserMessage message)
        {
            _fromText.SetText("- " + message.fromUsername, sync: true);
            _messageText.SetText(message.message, sync: true);
            _dateText.SetText(message.CreatedAtDateTime.ToString("MMM dd, h:mm tt"), sync: true);

            _message = message;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Initialize must run first, since it supplies the message passed here.
            NotificationCenter.Instance.ProcessSingleMessage(_message);
            NotificationCenter.Instance.TryMessagesPopup();
        }
    }
}
