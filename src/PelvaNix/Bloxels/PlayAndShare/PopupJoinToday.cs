/*
 * Fills a join prompt with a game's cartridge, title and play count and the user's avatar and
 * name. It wires join to joinCallback, and both dismiss and not-now to dismissCallback; a null
 * callback is skipped. OnDisable removes every listener, so Initialize must run again each time
 * the popup is shown. Calling it twice while enabled adds each callback twice.
 */
using PelvaNix;
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.EduWebservice;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public class PopupJoinToday : MonoBehaviour
    {

        [SerializeField] EditorTools.UICartridge _cartridge;
        [SerializeField] TextMeshProUGUI _gameTitle;
        [SerializeField] TextMeshProUGUI _playCount;
        [SerializeField] Image _userAvatar;
        [SerializeField] TextMeshProUGUI _username;
        [SerializeField] Button _joinButton;
        [SerializeField] Button _dismissButton;
        [SerializeField] Button _notNowButton;

        public void Initialize(SharedGameMeta sharedMeta, DataStructures.GameMetaData metaData, User user, Action joinCallback, Action dismissCallback)
        {
            CartridgeOptions options = new CartridgeOptions(metaData);
            _cartridge.Initialize(options);
            _gameTitle.SetText(sharedMeta.title);
            _playCount.SetText($"Plays: {sharedMeta.playCount}");
            _userAvatar.sprite = SpriteProvider.Instance.SpawnFrame(user.avatar);
            _username.SetText(user.username);
            _joinButton.onClick.AddListener(() => { joinCallback?.Invoke(); });
            _dismissButton.onClick.AddListener(() => { dismissCallback?.Invoke(); });
            _notNowButton.onClick.AddListener(() => { dismissCallback?.Invoke(); });
        }

        void OnDisable()
        {
            _joinButton.onClick.RemoveAllListeners();
            _dismissButton.onClick.RemoveAllListeners();
            _notNowButton.onClick.RemoveAllListeners();
        }
    }
}
