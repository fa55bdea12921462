using System;
using UnityEngine;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Bloxels.Onboarding;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
	/// <summary>
	/// Plays the game being edited as a test inside the game editor: starts the gameplay at a
	/// coordinate, passes on its quit, end-flag and death, and stops it again, raising the test
	/// enter/exit events around each change.
	/// </summary>
	public sealed class EditorGameplayController : MonoBehaviour, ITestGameplayController
	{
		[SerializeField] private GameplayController _gameplay;
		[SerializeField] private GameplayDemoTransition _deathTransition;

		/// <summary>
		/// The camera size that shows the editor's view; the gameplay camera hands back at it.
		/// </summary>
		public float editorOrthoSize = GameplayController.DEFAULT_ORTHO_SIZE;

		public event HandleTestStateChange OnTestEnter;
		public event HandleTestStateChange OnTestEnterComplete;
		public event HandleTestStateChange OnTestExit;
		public event HandleTestStateChange OnTestExitComplete;

		public event Action OnQuit;
		public event Action OnEndFlag;
		public event Action OnPlayerDeath;

		public GameplayDemoTransition DeathTransition => _deathTransition;
		public Vector3 PlayerPosition => _gameplay.GetLastGroundedPlayerPosition();

		private void OnEnable()
		{
			_gameplay.OnQuit.AddListener(HandleQuit);
			_gameplay.OnPlayerDeath += HandlePlayerDeath;
			GameState.Instance.OnEndScreen += HandleEndScreen;
		}

		private void OnDisable()
		{
			_gameplay.OnQuit.RemoveListener(HandleQuit);
			_gameplay.OnPlayerDeath -= HandlePlayerDeath;
			GameState.Instance.OnEndScreen -= HandleEndScreen;
		}

		public void StartTestGameplay(GameMetaData gameMetaData, IntPoint2D startCoordinate, HUD.ElementType hudElements)
		{
			OnTestEnter?.Invoke();

			_gameplay.gameObject.SetActive(true);
			_gameplay.Play(gameMetaData, startCoordinate, startCoordinate);
			_gameplay.ShowHUD(hudElements);

			OnTestEnterComplete?.Invoke();
		}

		public IntPoint2D GetLastGroundedPlayerCoordinate()
		{
			return _gameplay.GetCurrentPlayerCoordinate();
		}

		public void EndTestGameplay(IntPoint2D viewCoordinate)
		{
			EndTestGameplay(viewCoordinate.ToLocalPosition(0.5f, 0.5f));
		}

		/// <summary>
		/// Stops the gameplay with its camera at the editor's view (the position given, the editor's
		/// size), then hands back.
		/// </summary>
		public void EndTestGameplay(Vector3 cameraPosition)
		{
			OnTestExit?.Invoke();

			var camera = _gameplay.Camera;
			if (camera != null)
			{
				camera.orthographicSize = editorOrthoSize;
				camera.transform.localPosition = new Vector3(cameraPosition.x, cameraPosition.y, camera.transform.localPosition.z);
			}

			_gameplay.Stop();
			_gameplay.gameObject.SetActive(false);

			OnTestExitComplete?.Invoke();
		}

		private void HandleQuit() => OnQuit?.Invoke();

		private void HandlePlayerDeath() => OnPlayerDeath?.Invoke();

		private void HandleEndScreen(byte choice) => OnEndFlag?.Invoke();
	}
}
