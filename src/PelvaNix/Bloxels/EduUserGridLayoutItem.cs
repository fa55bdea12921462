/*
 * Shows one student in a selectable grid. Init stores the controller, index and student, puts the
 * username in the label and copies the student's avatar bytes into a fresh sprite texture. A
 * button click runs Activate, which deactivates the controller's current item, makes this one
 * current, shows its outline and raises OnActivate. The deactivated item hides its outline, resets
 * its avatar scale and raises OnDeactivate. Init must run before any click, because Activate reads
 * the controller that Init stores.
 */
using PelvaNix.Utilities.Variables;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PelvaNix.Bloxels
{
    public class EduUserGridLayoutItem : MonoBehaviour
    {
        public delegate void HandleClick(EduUserGridLayoutItem item);

        public event HandleClick OnActivate;
        public event HandleClick OnDeactivate;
        public TextMeshProUGUI usernameLabel;
        public UIButton selfButton;
        public Image outline;
        public Image fill;
        public Image avatarArt;
        public UserMeta student;
        /// <summary>
        /// Scratch buffer that receives the avatar's raw pixel bytes before they are loaded into
        /// the sprite texture.
        /// </summary>
        [SerializeField] private ByteArray _byteBuffer;

        [HideInInspector] public EduUserSelectController eduUserSelectController;
        [HideInInspector] public int siblingIndex;

        public void Init(EduUserSelectController controller, int index, UserMeta student)
        {
            this.eduUserSelectController = controller;
            this.siblingIndex = index;
            this.student = student;
            usernameLabel.text = student.username;
            // A new 13x13 texture is created on every Init; the avatar data must fill exactly
            // 13x13 one-byte (Alpha8) pixels.
            avatarArt.sprite = CreateSprite(13, 13);
            student.avatar.GetRawTextureData(_byteBuffer);
            avatarArt.sprite.texture.LoadRawTextureData(_byteBuffer);
            avatarArt.sprite.texture.Apply();
        }

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the button drives Activate only
            // while this object exists.
            selfButton.OnClick += Activate;
        }

        private void OnDestroy()
        {
            selfButton.OnClick -= Activate;
        }

        public void Activate()
        {
            // Deactivating the previous item first keeps only one outline visible at a time.
            // Clicking the item that is already current deactivates it and then reactivates it, so
            // OnDeactivate and then OnActivate both fire for the same item.
            if (eduUserSelectController.currentUserItem != null)
            {
                eduUserSelectController.currentUserItem.Deactivate();
            }

            eduUserSelectController.currentUserItem = this;
            outline.gameObject.SetActive(true);
            OnActivate?.Invoke(this);
        }

        private void Deactivate()
        {
            outline.gameObject.SetActive(false);
            // Puts the avatar back to scale 1, whatever scale it was given while it was current.
            avatarArt.transform.localScale = Vector3.one;
            OnDeactivate?.Invoke(this);
        }

        private Sprite CreateSprite(int width, int height)
        {
            // Alpha8 stores one byte per pixel, which matches the avatar data. Point filtering and
            // clamping keep pixel edges hard when the sprite is scaled. A pixels-per-unit of 13
            // makes the 13-pixel sprite one unit wide.
            Texture2D texture = new Texture2D(width, height, TextureFormat.Alpha8, false);
            texture.filterMode = FilterMode.Point;
            texture.wrapMode = TextureWrapMode.Clamp;
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 13);
        }
    }
}
