/*
 * Displays one test game entry with its cover, title and type, and on click loads that test game
 * and hands it to the owning TestRoomSelect. Init fills the display and stores the info that the
 * click handler later reads. The click handler is subscribed only while the object is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI; 
namespace PelvaNix.Bloxels.EditorTools.CharacterTools
{
    public class UITestRoomOption : MonoBehaviour
    {
        [SerializeField]
        private Image _cover;
        [SerializeField]
        private Image _typeIcon;
        [SerializeField]
        private TextMeshProUGUI _title;
        [SerializeField]
        private TextMeshProUGUI _type;
        [SerializeField]
        private UIInteractable _interactable;
        [SerializeField]
        private Sprite _platformer;
        [SerializeField]
        private Sprite _topDown;

        private TestRoomSelect _controller;
        private DefaultAssets.TestGameInfo _testGameInfo;
        public void Init(DefaultAssets.TestGameInfo gameInfo, TestRoomSelect controller)
        {
            _controller = controller;
            _testGameInfo = gameInfo;

            _cover.sprite = gameInfo.cover;
            _typeIcon.sprite = gameInfo.type == DataStructures.GameSettings.Type.Platformer ? _platformer : _topDown;

            _title.SetText(gameInfo.title);
            _type.SetText(gameInfo.type == DataStructures.GameSettings.Type.Platformer ? "(Platformer)" : "(Top Down)");
        }

        private void OnEnable()
        {
            _interactable.OnClick += HandleTheClick;
        }

        private void OnDisable()
        {
            _interactable.OnClick -= HandleTheClick;
        }

        private void HandleTheClick()
        {
            // Loads the referenced test game, sets its engine type to the type shown on this
            // entry, and then passes it on. If no OnSelect callback is set, nothing is invoked.
            var g = DefaultAssets.GetSpecificTestGame((int)_testGameInfo.testGameReference);
            g.settings.EngineType = _testGameInfo.type;
            _controller.OnSelect?.Invoke(g);
        }
    }
}
