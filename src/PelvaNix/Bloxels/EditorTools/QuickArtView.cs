/*
 * A single hotbar slot that holds an Asset, draws it through a UIDecoration, or shows an add
 * indicator when empty, and passes clicks to its panel. Setting data redraws the slot, hides the
 * indicator and selects the slot, while clearing does the reverse. A palette change shrinks the
 * slot to zero, redraws it, and grows it back to its remembered scale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.EditorTools
{
	public class QuickArtView : UIDropTarget<Asset>, IPointerClickHandler
	{
		[SerializeField] private QuickArtPanel _controller = null;
		[SerializeField, HideInInspector] private UIDecoration _display = null;
		public UIDecoration display
		{
			get { return _display; }
		}
		[SerializeField, HideInInspector] private RectTransform _addIndicatorTransform = null;
		[SerializeField] private RectTransform _rect = null;

		private Tweener _scaleTween;
		private Vector3 _originalScale;

		#region Lifecycle
		/// <summary>
		/// In the editor this fills in missing references from the hierarchy, taking the last child
		/// as the add indicator.
		/// </summary>
		private void OnValidate()
		{
			if (!Application.isPlaying)
			{
				if (_display == null || _controller == null || _addIndicatorTransform == null)
				{
					_display = transform.GetComponentInChildren<UIDecoration>(true);
					_controller = transform.GetComponentInParent<QuickArtPanel>();
					_addIndicatorTransform = transform.GetChild(transform.childCount - 1) as RectTransform;
				}
			}
		}

		private void Start()
		{
			_rect = transform as RectTransform;

			if (_controller == null) throw new System.NullReferenceException("Controller not set for QuickArtView");
		}
		#endregion

		public override void TrySetData(Asset data, bool updateDisplay = true)
		{
			// Null is ignored, so emptying a slot has to go through ClearData.
			if (data == null) return;

			this.data = data;
			if (updateDisplay)
			{
				UpdateDisplay();
			}

			_display.gameObject.SetActive(true);
			_addIndicatorTransform.gameObject.SetActive(false);

			// Setting data also selects the slot, which can change the editor's tool through the
			// panel.
			Select();
		}

		public void UpdateForPaletteChange()
		{
			if (_scaleTween != null && _scaleTween.IsActive())
			{
				// A running tween is killed and the scale captured before it is reused, so a
				// half-shrunk scale is never taken as the original.
				_scaleTween.Kill();
			}
			else
			{
				_originalScale = _rect.localScale;
			}

			// A local copy is captured so the grow-back step uses the scale from this call.
			var originalScale = _originalScale;

			_scaleTween = _rect.DOScale(Vector3.zero, 0.5f).OnComplete(() =>
			{
				UpdateDisplay();
				_scaleTween = _rect.DOScale(originalScale, 0.3f);
			});
		}

		public void UpdateDisplay(Asset displayData = null)
		{
			if(displayData == null)
			{
				// With no argument, the slot's own data is drawn.
				displayData = data;
			}
			if (displayData is Decoration)
			{
				_display.Initialize(displayData as Decoration);
			}
			else if (displayData is Character)
			{
				// Characters are shown by their idle animation.
				_display.Initialize((displayData as Character)[Character.AnimationStates.Idle]);
			}
			else
			{
				// Asset types other than Decoration and Character throw.
				throw new System.NotImplementedException(displayData.GetType().ToString());
			}
		}

		public override void ClearData()
		{
			_display.UnInitialize();
			_display.gameObject.SetActive(false);
			_addIndicatorTransform.gameObject.SetActive(true);

			data = null;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			Select();
		}

		public void Select()
		{
			_controller.Select(this);
			// Only a filled slot starts its animation.
			if (data != null)
			{
				_display.Play();
			}
		}

		public void Deselect()
		{
			_display.Stop();
		}
	}
}
