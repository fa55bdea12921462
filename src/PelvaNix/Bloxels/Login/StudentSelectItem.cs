/*
 * One selectable student card: Init labels it with the username, builds a small Alpha8 sprite from
 * the student's avatar pixels, subscribes its click to the listener and starts deselected.
 * Selection shows only through the outline image, which Activate and DeActivate toggle.
 */
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PelvaNix.Bloxels.Login
{
    public class StudentSelectItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _usernameLabel = default;

        [SerializeField]
        private UIInteractable _interactable = default;

        [SerializeField]
        private Image _outline = default;

        [SerializeField]
        private Image _fill = default;

        [SerializeField]
        private Image _avatarArt = default;

        [SerializeField]
        private ByteArray _byteBuffer = default;

        public UserMeta Student { get; private set; }

        private int _siblingIndex;

        private IStudentSelectListener _controller;

        public void Init(IStudentSelectListener listener, int index, UserMeta student)
        {
            _controller = listener;
            _siblingIndex = index;
            Student = student;

            _usernameLabel.SetText(Student.username);
            // The avatar texture is always 13x13 and the pixels-per-unit is also 13, so the sprite
            // spans exactly one world unit; the avatar's raw data must match that size and the
            // one-byte Alpha8 layout.
            _avatarArt.sprite = CreateSprite(13, 13);
            // Pixels are copied into the ByteArray buffer and then loaded into the new texture;
            // Apply is needed for the change to be drawn.
            Student.avatar.GetRawTextureData(_byteBuffer);
            _avatarArt.sprite.texture.LoadRawTextureData(_byteBuffer);
            _avatarArt.sprite.texture.Apply();

            // Added here and removed in OnDisable, so each Init call adds one click handler.
            _interactable.OnClick += HandleClick;

            // New cards start without the outline; the panel turns it on for the chosen card only.
            DeActivate();
        }

        private void OnDisable()
        {
            _interactable.OnClick -= HandleClick;
        }

        private void HandleClick()
        {
            _controller.OnStudentSelected(this);
        }

        public void Activate()
        {
            _outline.enabled = true;
        }

        public void DeActivate()
        {
            _outline.enabled = false;
        }

        private Sprite CreateSprite(int width, int height)
        {
            var output = new Texture2D(width, height, TextureFormat.Alpha8, false);
            // Point filtering and clamping keep each avatar pixel a sharp square with no bleeding
            // at the edges.
            output.filterMode = FilterMode.Point;
            output.wrapMode = TextureWrapMode.Clamp;

            var rect = new Rect(0, 0, output.width, output.height);
            return Sprite.Create(output, rect, new Vector2(0.5f, 0.5f), 13f);
        }
    }
}
