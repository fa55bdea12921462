/*
 * Header with a title and a loading bar. Initialize shows the given title, and ResetToLoadingState
 * hides it behind an animated loading bar.
 */
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public class ContentHeader : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _primaryTitle;
		[SerializeField] private Animator _animator;
		[SerializeField] private GameObject _loadingBar;

		private const string _primaryLoading = "Games";

		public void Initialize( string primary )
		{
			SetPrimary( primary );
			SetLoading( false );
		}

		public void ResetToLoadingState()
		{
			Initialize( _primaryLoading );
			// Runs after Initialize and overrides its SetLoading(false), so the default title is
			// set while hidden.
			SetLoading( true );
		}

		private void SetPrimary( string text ) { _primaryTitle.SetText( text ); }

		private void SetLoading( bool isLoading )
		{
			_loadingBar.SetActive( isLoading );
			_animator.enabled = isLoading;
			_primaryTitle.gameObject.SetActive( !isLoading );
		}
	}
}
