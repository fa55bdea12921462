/*
 * Declares contracts for checking and injecting app dependencies, for creating a capture from a
 * prefab, and for driving a capture window through init, renderer setup, dismissal and
 * destruction. The window exposes UnityEvents so that other code can react to its Init and
 * Dismiss.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.Events;

namespace PelvaNix.Bloxels
{
	public interface IDependencyManager
	{
		AppStateManager appStateManager { get; }
		EduWebservice.ServicesManager servicesManager { get; }
		GameObject appDependencyPrefab { get; }	
		GameObject webServicesPrefab { get; }
		void CheckDependencies();
		void InjectAppDependencies();
		void InjectWebServices();
	}

	public interface ICreateCapture
	{
		GameObject CapturePrefab { get; }
		void TryCreateCapture();
	}
}

namespace PelvaNix.Bloxels.Capture.Bloxels2
{
	public interface ICaptureModeListener
	{
		void OnCapturePressed();
		void OnCaptureComplete();
	}

	public interface ICaptureWindow
	{
		/// <summary>
		/// The setter lets the controller be assigned from outside the window.
		/// </summary>
		Bloxels2CaptureController CaptureController { get; set; }

		UnityEvent OnInit { get; }
		UnityEvent OnDismiss { get; }

		void Init(EditorTools.IHandleCaptureStation listener);
		void InitializeRenderer();
		void SetRendererScale(Vector3 localScale);
		void Dismiss();
		void Destroy();
	}
}
