using UnityEngine;
using PelvaNix.Bloxels.EditorTools;
using PelvaNix.Bloxels.Gameplay;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels
{
	/// <summary>
	/// Plays the character editor's test game (its GameMeta, holding the character being edited)
	/// and stops it again, raising the test enter/exit events around each change.
	/// </summary>
	public sealed class CharacterTestGameplayController : MonoBehaviour, ITestGameplayController
	{
		[SerializeField] private GameplayController _gameplay;

		/// <summary>
		/// The camera size that shows the whole character in the editor's viewport.
		/// </summary>
		public float editorOrthoSize = GameplayController.DEFAULT_ORTHO_SIZE;

		public event HandleTestStateChange OnTestEnter;
		public event HandleTestStateChange OnTestEnterComplete;
		public event HandleTestStateChange OnTestExit;
		public event HandleTestStateChange OnTestExitComplete;

		private CharacterEditor _editor;

		public void Initialize(CharacterEditor editor)
		{
			_editor = editor;
		}

		public void Test(IntPoint2D startCoordinate, HUD.ElementType hudElements)
		{
			OnTestEnter?.Invoke();

			_gameplay.gameObject.SetActive(true);
			_gameplay.Play(_editor.GameMeta, startCoordinate, startCoordinate);
			_gameplay.ShowHUD(hudElements);

			OnTestEnterComplete?.Invoke();
		}

		public void EndTest()
		{
			OnTestExit?.Invoke();

			var camera = _gameplay.Camera;
			if (camera != null)
			{
				camera.orthographicSize = editorOrthoSize;
			}

			_gameplay.Stop();
			_gameplay.gameObject.SetActive(false);

			OnTestExitComplete?.Invoke();
		}
	}
}
