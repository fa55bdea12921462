/*
 * Shows the account's name, classroom and 13 by 13 avatar, and reports clicks to an
 * IAccountBadgeListener. Init creates a one-byte-per-pixel texture and sprite, then fills the
 * badge from UserSessionPrefs through Activate. Later changes come through UpdateUser and
 * UpdateBadge.
 */
using PelvaNix.Bloxels.EduWebservice;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.Login
{
	public class HomeAccountBadge : MonoBehaviour
	{

		public Image Background { get { return _background; } }
		public Sprite UserSprite { get; private set; }
		[SerializeField] private Image _background = default;
		[SerializeField] private UIInteractable _interactionReceiver = default;
		[HideInInspector] public RectTransform rect = default;

		public TextMeshProUGUI usernameText;
		public TextMeshProUGUI classroomNameText;
		public RawImage avatarImage;

		/// <summary>
		/// Holds one byte per avatar pixel, 169 in all; Activate throws for any avatar whose width
		/// times height differs.
		/// </summary>
		private byte[] _byteBuffer = new byte[13 * 13];
		private Texture2D _texture;

		private IAccountBadgeListener _controller = default;

		public void Init(IAccountBadgeListener listener)
		{
			_controller = listener;

			rect = transform as RectTransform;

			// There isn't a RGb1 type or byte array type... but we can just pass
			// these in as Alpha8, since the only data we care about is the first channel. We
			// don't use alpha since Alpha8 type is explicitly "transparency"
			_texture = new Texture2D(13, 13, TextureFormat.Alpha8, false);
			// Point filtering keeps each avatar pixel a sharp square when scaled up, and clamping
			// stops edge pixels from wrapping around.
			_texture.filterMode = FilterMode.Point;
			_texture.wrapMode = TextureWrapMode.Clamp;
			UserSprite = Sprite.Create(
				_texture,
				new Rect(0, 0, 13, 13),
				new Vector2(0.5f, 0.5f));

			Activate(UserSessionPrefs.GetAccountBadge());
			_interactionReceiver.OnClick += _controller.OnBadgeClicked;
		}

		private void OnDisable()
		{
			_interactionReceiver.OnClick -= _controller.OnBadgeClicked;
		}

		public void Activate(AccountBadge accountBadge)
		{
			SetName(accountBadge.username);
			SetClassName(accountBadge.classname);


			// Name and class are set first, so a badge without an avatar still shows them and
			// keeps its previous avatar texture.
			if (accountBadge.userAvatar == null) {
				Debug.Log("This badge has a null avatar");
				return;
			}

			if (_byteBuffer.Length != accountBadge.userAvatar.width * accountBadge.userAvatar.height) {
				throw new System.Exception($"Byte Buffer ({_byteBuffer.Length}) is not the same size as the avatar, [{accountBadge.userAvatar.width}, {accountBadge.userAvatar.height}]");
			}

			// The frame's pixels are written into the buffer, uploaded as Alpha8 data and applied
			// before the texture is given to the image.
			DataStructures.FrameExtensions.GetRawTextureData(accountBadge.userAvatar, _byteBuffer);
			_texture.LoadRawTextureData(_byteBuffer);
			_texture.Apply();
			avatarImage.texture = _texture;
		}

		public void SetName(string name)
		{
			usernameText.SetText(name);
		}

		public void SetClassName(string classroomName)
		{
			classroomNameText.SetText(classroomName);
		}

		public void UpdateUser(User student, Classroom classroom)
		{
			SetName(student.username);
			SetClassName(classroom.classname);
		}

		public void UpdateBadge(Texture texture)
		{
			// Nothing happens when the image already shows this texture. Otherwise the source is
			// copied into the existing texture, so it must match that texture's size and format.
			if (avatarImage.texture == texture) {
				return;
			}

			Graphics.CopyTexture(texture, avatarImage.texture);
			((Texture2D)avatarImage.texture).Apply();
		}
	}
}
