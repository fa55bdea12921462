/*
 * Shows the game's background behind the info panel and turns a tap on it into a dismiss request.
 * Init activates the object and builds an Alpha8 texture for the RawImage. Show then copies the
 * background's raw bytes through the shared buffer into that texture and fades it in.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities.Tweening;
using PelvaNix.Utilities.Variables;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public class PlayInfoContentContainer : MonoBehaviour
	{
		[SerializeField]
		private UIInteractable _bgInteractable;
		[SerializeField]
		private GraphicFadeTweenComponent _bgFader;
		[SerializeField]
		private RawImage _bgRenderer;

		[SerializeField]
		private float _fadeSpeed = .3f;

		[SerializeField]
		private ByteArray _bgByteBuffer;
		private Texture2D _bgTexture;

		private IInfoContainerListener _controller;

		private void OnEnable()
		{
			_bgInteractable.OnClick += HandleDismiss;
		}

		private void OnDisable()
		{
			_bgInteractable.OnClick -= HandleDismiss;
		}

		public void Init(IInfoContainerListener listener)
		{
			_bgFader.Initialize();

			gameObject.SetActive(true);
			_controller = listener;

			//BG Init
			int textureSize = (int)Mathf.Sqrt(_bgByteBuffer.Value.Length);

			// The side length comes from the buffer size at one byte per pixel, and each Init call
			// makes a new texture.
			_bgTexture = new Texture2D(textureSize, textureSize, TextureFormat.Alpha8, false);
			_bgTexture.filterMode = FilterMode.Point;
			_bgTexture.wrapMode = TextureWrapMode.Clamp;

			_bgRenderer.texture = _bgTexture;
		}

		/// <summary>
		/// Requires Init first, since _bgTexture is only created there.
		/// </summary>
		public void Show(Background background)
		{
			background.GetRawTextureData(_bgByteBuffer);
			_bgTexture.LoadRawTextureData(_bgByteBuffer);
			_bgTexture.Apply();
			_bgFader.FadeIn(_fadeSpeed);
		}

		public void Hide()
		{
			_bgFader.FadeOut(_fadeSpeed);

			gameObject.SetActive(false);
		}

		private void HandleDismiss()
		{
			_controller.OnBackgroundTapDismiss();
		}
	}
}
