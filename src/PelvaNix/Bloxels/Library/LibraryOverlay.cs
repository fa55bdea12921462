/*
 * Singleton overlay that slides a library panel in from offscreen onto a target rectangle, fades
 * in an optional effect graphic behind it, and slides it back out when dismissed. Show,
 * ShowWithDetailsPanel and TryShow first activate the main container and resize the inner
 * container to the target. They then start the slide and the fade, and pass the asset types and
 * callbacks to the LibraryController. Static fields remember the last show direction and effect,
 * so the static Hide can leave the opposite way and fade the same graphic. Slide tweens hold an
 * input block in InputBlockingManager while they run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using PelvaNix.Utilities;
using DG.Tweening;
using PelvaNix.Utilities.UI;
using PelvaNix.UI;
using PelvaNix.Bloxels.DataStructures;

namespace PelvaNix.Bloxels.Library
{
	public class LibraryOverlay : SingletonComponent<LibraryOverlay>
	{
		/// <summary>
		/// Forwards to the singleton's controller, so reading it needs the instance to exist.
		/// </summary>
		public static LibraryController.Category CurrentCategory => Instance._library.CurrentCategory;
		
		/// <summary>
		/// Root object whose active state marks the overlay as open; TryShow refuses while it is
		/// active, and the hide tween deactivates it.
		/// </summary>
		[SerializeField]
		private RectTransform _mainContainer = null;
		/// <summary>
		/// Inner panel that is resized to the target and whose anchoredPosition is tweened in and
		/// out.
		/// </summary>
		[SerializeField]
		private RectTransform _container = null;
		[SerializeField]
		private LibraryController _library = null;
		[SerializeField]
		private Button _dismissOverlay = null;
		/// <summary>
		/// Used whenever a caller passes no target.
		/// </summary>
		[SerializeField]
		private RectTransform _defaultScreenTarget = null;
		/// <summary>
		/// Target that ShowForHotBar always passes.
		/// </summary>
		[SerializeField]
		private RectTransform _hotBarScreenTarget = null;
		/// <summary>
		/// End colour of the effect fade-in; the fade-out goes to transparent white instead.
		/// </summary>
		[SerializeField]
		private Color _overlayColor = Color.white;
		[SerializeField]
		private Graphic _greyscaleOverlay = null;
		[SerializeField]
		private Graphic _mosaicOverlay = null;
		/// <summary>
		/// Shared by the slide and the overlay fade when showing.
		/// </summary>
		[SerializeField]
		private float _showTransitionDuration = 0;
		/// <summary>
		/// Applies to both show tweens; hiding has no delay.
		/// </summary>
		[SerializeField]
		private float _showTransitionDelay = 0;
		[SerializeField]
		private Ease _showEase = Ease.Linear;
		[SerializeField]
		private float _hideTransitionDuration = 0;
		[SerializeField]
		private Ease _hideEase = Ease.Linear;
		/// <summary>
		/// Parent that TryShow moves a supplied hot bar object into.
		/// </summary>
		[SerializeField]
		private RectTransform _hotBarContainer = null;

		/// <summary>
		/// Single callback: each show call assigns it, replacing any previous one rather than
		/// adding to it.
		/// </summary>
		public static Action OnHide;
		
		/// <summary>
		/// Static so that the static Hide can undo what the last ShowContainer and
		/// ShowOverlayForEffectType set.
		/// </summary>
		private static TapOverlayEffect _CurrentEffect = TapOverlayEffect.None;
		private static Direction _CurrentShowDirection = Direction.Down;
		
		/// <summary>
		/// Kept so a new show or hide can kill an in-flight tween on the same target before
		/// starting another.
		/// </summary>
		private Tweener _containerPositionTween;
		private Tweener _overlayFadeTween;

		/// <summary>
		/// The direction is the direction of travel. For Up the panel starts below the canvas and
		/// moves up to the target; for Down it starts above and moves down. The start point is
		/// offset from the anchored origin, not from the target.
		/// </summary>
		private void ShowContainer(RectTransform target, Direction direction, TapOverlayEffect effect)
		{
			_CurrentShowDirection = direction;

			//get position of target in main container space to that it is visually aligned with the target directly
			Vector2 position = _mainContainer.InverseTransformPoint(target.position).XY();

			//get bounds of relative to center
			Rect mainCanvasBounds = (_mainContainer.GetComponentInParent<Canvas>().transform as RectTransform).rect;
			Rect containerBounds = target.rect;
			// Half the canvas plus half the panel puts the panel's centre just past the edge, so
			// it starts fully hidden. For a 1920x1080 canvas and a 600x400 target the offset is
			// (1260, 740).
			Vector2 offScreenOffset = new Vector2((mainCanvasBounds.width + containerBounds.width) * .5f, (mainCanvasBounds.height + containerBounds.height) * .5f);

			//offset start position based on show direction
			Vector2 offsetDirection = Vector2.zero;
			switch (direction)
			{
				case Direction.Up:
					offsetDirection.y -= offScreenOffset.y;
					break;
				case Direction.Down:
					offsetDirection.y += offScreenOffset.y;
					break;
				case Direction.Right:
					offsetDirection.x -= offScreenOffset.x;
					break;
				case Direction.Left:
					offsetDirection.x += offScreenOffset.x;
					break;
			}

			//move container to show direction offscreen, we can't use local space so we set anchored pos directly
			_containerPositionTween?.Kill();
			// Snaps to the offscreen start before tweening, so the slide always comes from the
			// chosen side, even if a hide tween was mid-flight.
			_container.anchoredPosition = offsetDirection;
			_containerPositionTween = _container.DOAnchorPos(position, _showTransitionDuration)
				.SetEase(_showEase)
				.SetDelay(_showTransitionDelay)
				.OnStart(() =>
				{
					// Registered in OnStart, after the delay, so input stays open during the
					// delay; OnComplete and OnKill both release it.
					InputBlockingManager.Instance.RegisterBlock(_containerPositionTween);
				})
				.OnComplete(() =>
				{
					InputBlockingManager.Instance.UnregisterBlock(_containerPositionTween);
				})
				.OnKill(() =>
				{
					InputBlockingManager.Instance.UnregisterBlock(_containerPositionTween);
				});
			
			// The fade starts alongside the slide, with the same duration and delay.
			ShowOverlayForEffectType(effect);
		}

		/// <summary>
		/// Picks the graphic for the effect; None and unknown values return before any overlay is
		/// touched.
		/// </summary>
		private void ShowOverlayForEffectType(TapOverlayEffect effect)
		{
			Graphic overlay;

			//select appropriate effect, if none exists early return
			switch (effect)
			{
				case TapOverlayEffect.None:
					return;
				case TapOverlayEffect.DarkenedGrayscale:
					overlay = _greyscaleOverlay;
					break;
				case TapOverlayEffect.DarkenedMosaic:
					overlay = _mosaicOverlay;
					break;
				default:
					return;
			}
			
			//interrupt existing overlay tween if necessary
			_overlayFadeTween?.Kill();

			//animate graphic target for effect type to appropriate color
			overlay.color = Color.white;
			_overlayFadeTween = overlay
				.DOColor(_overlayColor, _showTransitionDuration)
				.SetDelay(_showTransitionDelay)
				.SetEase(Ease.Linear)
				.OnStart(() =>
				{
					// The graphic is activated only when the delayed tween starts.
					overlay.gameObject.SetActive(true);
				});
			
			// Remembered so that Hide fades this same graphic out.
			_CurrentEffect = effect;
		}

		/// <summary>
		/// Moves the panel from where it currently is by the offscreen distance in the given
		/// direction. Hide passes the opposite of the show direction, so a panel shown Down (from
		/// above) leaves Up, adding the vertical offset to its y.
		/// </summary>
		private void HideContainer(Direction direction)
		{
			//copy current anchored position to avoid conflicts with other modifications to the rect trasnform
			Vector2 position = _container.anchoredPosition;

			//get bounds of relative to center
			Rect mainCanvasBounds = (_mainContainer.GetComponentInParent<Canvas>().transform as RectTransform).rect;
			// Uses the panel's own size, which SetContainerSizeToTarget matched to the target when
			// showing.
			Rect containerBounds = _container.rect;
			Vector2 offScreenOffset = new Vector2((mainCanvasBounds.width + containerBounds.width) * .5f, (mainCanvasBounds.height + containerBounds.height) * .5f);

			//offset start position based on show direction
			switch (direction)
			{
				case Direction.Up:
					position.y += offScreenOffset.y;
					break;
				case Direction.Down:
					position.y -= offScreenOffset.y;
					break;
				case Direction.Right:
					position.x += offScreenOffset.x;
					break;
				case Direction.Left:
					position.x -= offScreenOffset.x;
					break;
			}

			//move container offscreen, we can't use local space so we set anchored pos directly
			_containerPositionTween?.Kill();
			// Has no delay, unlike the show tween.
			_containerPositionTween = _container.DOAnchorPos(position, _hideTransitionDuration)
				.SetEase(_hideEase)
				.OnStart(() =>
				{
					InputBlockingManager.Instance.RegisterBlock(_containerPositionTween);
				})
				.OnComplete(() =>
				{
					// The main container is deactivated only when the slide finishes, so TryShow
					// keeps refusing until then; a hide that is killed early leaves it active.
					_mainContainer.gameObject.SetActive(false);
					InputBlockingManager.Instance.UnregisterBlock(_containerPositionTween);
				})
				.OnKill(() =>
				{
					InputBlockingManager.Instance.UnregisterBlock(_containerPositionTween);
				});
			
			HideOverlayForEffectType(_CurrentEffect);
		}

		/// <summary>
		/// Fades the chosen graphic to transparent white and deactivates it when the fade
		/// completes.
		/// </summary>
		private void HideOverlayForEffectType(TapOverlayEffect effect)
		{
			Graphic overlay;

			//select appropriate effect, if none exists early return
			switch (effect)
			{
				case TapOverlayEffect.None:
					return;
				case TapOverlayEffect.DarkenedGrayscale:
					overlay = _greyscaleOverlay;
					break;
				case TapOverlayEffect.DarkenedMosaic:
					overlay = _mosaicOverlay;
					break;
				default:
					return;
			}
			
			//interrupt existing overlay tween if necessary
			_overlayFadeTween?.Kill();

			//animate graphic target for effect type to appropriate color
			_overlayFadeTween = overlay
				.DOColor(new Color(1,1,1,0), _hideTransitionDuration)
				.SetEase(Ease.Linear)
				.OnComplete(() =>
				{
					overlay.gameObject.SetActive(false);
				});
		}

		/// <summary>
		/// Returns false and changes nothing while the main container is still active, meaning the
		/// overlay is open or still sliding out. Otherwise it shows the overlay and, if given a hot
		/// bar object, reparents it with its world position kept and then lowers its local z by 1.
		/// </summary>
		public static bool TryShow(AssetType activeTypes, 
			Action<ILibraryView> viewSelectedAction = null, Action hideCallback = null, 
			LibraryController.Category category = LibraryController.Category.MyStuff, 
			TapOverlayEffect overlayEffect = TapOverlayEffect.DarkenedGrayscale, Direction transitionDirection = Direction.Down,
			RectTransform target = null, GameObject hotBarObject = null)
		{
			if (Instance._mainContainer.gameObject.activeSelf)
				return false;
			Show(activeTypes, viewSelectedAction, hideCallback, category, overlayEffect, transitionDirection, target);
			if (hotBarObject != null)
			{
				hotBarObject.transform.SetParent(Instance._hotBarContainer);
				hotBarObject.transform.localPosition += new Vector3(0, 0, -1);
			}

			return true;
		}
		
		/// <summary>
		/// Unlike TryShow there is no open check. Calling this while open restarts the slide from
		/// offscreen and replaces OnHide without invoking the previous callback.
		/// </summary>
		public static void Show(AssetType activeTypes,
			Action<ILibraryView> viewSelectedAction = null, Action hideCallback = null,
			LibraryController.Category category = LibraryController.Category.MyStuff,
			TapOverlayEffect overlayEffect = TapOverlayEffect.DarkenedGrayscale, Direction transitionDirection = Direction.Down,
			RectTransform target = null)
		{
            LibraryOverlay instance = Instance;

			instance._mainContainer.gameObject.SetActive(true);
			
			// Resizes first, so the panel already has its final size when it is placed offscreen.
			instance.SetContainerSizeToTarget(target ?? instance._defaultScreenTarget);
			instance.ShowContainer(target ?? instance._defaultScreenTarget, transitionDirection, overlayEffect);

			instance._library.Initialize(activeTypes, viewSelectedAction, category, null);

			OnHide = hideCallback;
		}

		public static bool ShowForHotBar(Action<ILibraryView> viewSelectedAction = null, Action hideCallback = null,
			LibraryController.Category category = LibraryController.Category.MyStuff,
			TapOverlayEffect overlayEffect = TapOverlayEffect.DarkenedGrayscale, Direction transitionDirection = Direction.Down,
			GameObject hotBarObject = null)
		{
			// Uses the HotBar asset type and the hot bar target; like TryShow, it returns false if
			// the overlay is already open.
			return TryShow(AssetType.HotBar, viewSelectedAction, hideCallback, category, overlayEffect, transitionDirection, Instance._hotBarScreenTarget, hotBarObject);
		}

		/// <summary>
		/// Same sequence as Show, but the controller is set up through InitializeForOverlay with a
		/// details-open callback instead of a selection callback.
		/// </summary>
		public static void ShowWithDetailsPanel(AssetType activeTypes, 
			Action<IAssetMetaData> onAssetDetailsOpenPressed, Action hideCallback = null, 
			LibraryController.Category category = LibraryController.Category.MyStuff, 
			TapOverlayEffect overlayEffect = TapOverlayEffect.DarkenedGrayscale, Direction transitionDirection = Direction.Down,
			RectTransform target = null)
		{
            LibraryOverlay instance = Instance;

            instance._mainContainer.gameObject.SetActive(true);
			
			instance.SetContainerSizeToTarget(target ?? instance._defaultScreenTarget);
			instance.ShowContainer(target ?? instance._defaultScreenTarget, transitionDirection, overlayEffect);

			instance._library.InitializeForOverlay(activeTypes, category, onAssetDetailsOpenPressed);

			OnHide = hideCallback;
		}

		/// <summary>
		/// Converts the target's screen rectangle into the panel's local space using the canvas
		/// camera, then applies that width and height with the current anchors. The panel therefore
		/// matches the target's on-screen size even under differently scaled parents.
		/// </summary>
		private void SetContainerSizeToTarget(RectTransform target)
		{
			Camera mainCamera = GetComponentInParent<Canvas>().worldCamera;
			
			//get world rect of target, convert to local space in container grandparent object
			Rect targetRect = target.RectTransformToScreenRect(mainCamera);
			Rect localRect = _container.ScreenRectToLocalRect(targetRect, mainCamera);
			
			_container.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, localRect.width);
			_container.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, localRect.height);
		}
		
		/// <summary>
		/// Invokes and clears OnHide before the slide starts, so the callback runs at the start of
		/// hiding, not the end. An unrecognised show direction hides Up.
		/// </summary>
		public static void Hide()
		{
			OnHide?.Invoke();
			OnHide = null;

			Direction hideDirection;
			
			switch (_CurrentShowDirection)
			{
				case Direction.Up:
					hideDirection = Direction.Down;
					break;
				case Direction.Down:
					hideDirection = Direction.Up;
					break;
				case Direction.Right:
					hideDirection = Direction.Left;
					break;
				case Direction.Left:
					hideDirection = Direction.Right;
					break;
				default:
					hideDirection = Direction.Up;
					break;
			}
			
			Instance.HideContainer(hideDirection);
		}

		private void OnEnable()
		{
			// Lets the dismiss button close the overlay through the same Hide path.
			_dismissOverlay.onClick.AddListener(Hide);
		}

		private void OnDisable()
		{
			// After a normal Hide the callback is already null, so this fires only a callback that
			// is still pending, for example when the component is disabled while open.
			OnHide?.Invoke();
			_dismissOverlay.onClick.RemoveListener(Hide);
		}

		/// <summary>
		/// Refreshes the controller's content without changing the overlay's visibility.
		/// </summary>
		public static void ReloadContent()
		{
			Instance._library.RefreshContent();
		}
	}
}
