/*
 * Fits an orthographic camera to a UI viewport rect on its next render. It sizes the camera from
 * the rect's share of screen height and scales the mask to the frustum. It then moves the world
 * container onto the rect and scales the scrolling background. Finally it disables itself, so the
 * fit runs again only after re-enabling.
 */
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.UI;
using UnityEngine;

namespace PelvaNix.Bloxels.Editor2
{
	[RequireComponent(typeof(Camera)), HideMonoScript]
	public sealed class GameEditorViewportCamera : MonoBehaviour
    {
		[SerializeField, ReadOnly, Required] RectTransform _UIViewportTransform = null;
		[SerializeField, ReadOnly, Required] Transform _scrollingBackgroundContainer = null;
		[SerializeField, ReadOnly, Required] Transform _viewportWorldContainer = null;
		[SerializeField, ReadOnly, Required] Transform _viewportWorldMask = null;
		[SerializeField, ReadOnly, Required] float _viewportUnitHeight;
		
		[HideInInspector, SerializeField, ReadOnly, Required] Camera _camera = null;

		void Reset ()
		{
			this.GetComponentForced(ref _camera);
		}

		void OnDisable()
		{
			
		}

		void OnPreRender ()
		{
			var canvas = _UIViewportTransform.GetComponentInParent<Canvas>();

			var mainCamera = canvas.worldCamera;
			_UIViewportTransform.ForceUpdateRectTransforms();

			var size = _UIViewportTransform.rect.size;
			var aspect = size.x / size.y;

			var screenRect = _UIViewportTransform.RectTransformToViewportRect(mainCamera);
			var oneOverHeight = 1f / screenRect.size.y;
			// Example: unit height 10 on a rect covering 0.5 of the viewport height gives 2 × 10 ×
			// 0.5 = 10.
			var height = (oneOverHeight * _viewportUnitHeight) * (1f / 2f);

			// Set the new orthographic size.
			_camera.orthographicSize = height;

			// We need the dimensions of the frustum that this camera renders.
			float dy = (screenRect.size.y * _camera.orthographicSize) * 2f;
			// This works out to exactly _viewportUnitHeight world units, since the rect's height
			// fraction cancels out. For example, 0.5 × 10 × 2 = 10.
			float dx = dy * aspect;

			_viewportWorldMask.localScale = new Vector3(dx, dy, 1f);

			// Maps the rect's position through the UI camera into this camera's world space,
			// keeping the container's own z.
			var screenPoint = mainCamera.WorldToViewportPoint(_UIViewportTransform.position);
			var worldPoint = _camera.ViewportToWorldPoint(screenPoint);
			_viewportWorldContainer.position = new Vector3(worldPoint.x, worldPoint.y, _viewportWorldContainer.position.z);

			// The background scale grows linearly with the orthographic size and is 3.2 at size
			// 15.
			_scrollingBackgroundContainer.localScale = new Vector3(3.2f * (height / 15f), 3.2f * (height / 15f), 3.2f * (height / 15f));

			// OnPreRender is not called while disabled, so this is a single fit; re-enable after a
			// layout change.
			enabled = false;
		}
	}
}
