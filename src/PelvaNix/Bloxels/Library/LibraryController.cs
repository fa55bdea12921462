/*
 * Holds the library screen's state, namely category, search term, selected asset pack and active
 * asset types, which the header, filter and content container read back. Initialize loads the
 * available pack ids (all packs for consumers, classroom packs by class code otherwise, none
 * without a class code) and then switches to the requested category. Category and pack changes
 * reload at once, while search changes go through the timer, whose end calls RefreshContent.
 * RefreshContent shows the loading cover, which the content container hides once fetching settles.
 */
using System;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities;
using PelvaNix.Utilities.Time;
using TMPro;
using UnityEngine;

namespace PelvaNix.Bloxels.Library
{
    [RequireComponent( typeof( FixedUpdateTimer ) )]
    [DisallowMultipleComponent]
	public sealed class LibraryController : MonoBehaviour, IHandleServerError
	{
		public enum Category : byte
		{
			None,
			MyStuff,
			Class,
			AssetPacks
		}

		/// <summary>
		/// Passed to every cell; when null, tiles get no select listener.
		/// </summary>
		public Action< ILibraryView > ViewSelectedAction { get; private set; }
		public Category CurrentCategory { get; private set; }
		public string SearchTerm { get; private set; } = string.Empty;
		public string PackId { get; private set; } = string.Empty;
		public string LastSelectedPackId { get; private set; } = string.Empty;
		public string[] AvailableAssetPackIds { get; private set; }

		[SerializeField]
		private UILibraryCategoryHeader _header = null;
		[SerializeField]
		private UILibraryFilter _filter = null;
		[SerializeField]
		private LibraryContentContainer _contentContainer = null;
		[SerializeField]
		private AssetDetailsPanel _assetDetailsPanel = null;
		[SerializeField]
		private FixedUpdateTimer _searchTimer = null;
		[SerializeField]
		private GameObject _loadingCover = null;

		/// <summary>
		/// Flag set of asset types to show; each container checks its type through TypeIsActive.
		/// </summary>
		private AssetType _activeTypes = AssetType.All;

		public NotificationCenter Notifications
		{
			get { return SingletonComponent<NotificationCenter>.Instance; }
		}

		private void Awake()
		{
			_header.Initialize( this );
			_filter.Initialize( this );
			_contentContainer.Initialize( this );

			// Ensures the cover has a CanvasRenderer before it is toggled.
			if( !_loadingCover.GetComponent<CanvasRenderer>() )
				_loadingCover.AddComponent<CanvasRenderer>();

			ShowLoadingCover( false );
		}

		private void OnEnable()
		{
			_searchTimer.onTimerEnded += RefreshContent;
		}

		private void OnDisable()
		{
			_assetDetailsPanel.Close();
			_searchTimer.onTimerEnded -= RefreshContent;
		}
        
		public void ShowLoadingCover( bool shouldShow )
		{
			_loadingCover.SetActive( shouldShow );
		}

		public void SetColumnCount( int count )
		{
			_contentContainer.ColumnCount = count;
		}

		/// <summary>
		/// Overlay mode: selecting a tile opens the details panel.
		/// </summary>
		public void InitializeForOverlay( AssetType activeTypes, Category category = Category.MyStuff, Action< Bloxels.DataStructures.IAssetMetaData > onAssetDetailsOpenPressed = null )
		{
			Initialize( activeTypes, _assetDetailsPanel.Open, category, onAssetDetailsOpenPressed );
		}

		public void Initialize( AssetType activeTypes, Action< ILibraryView > viewSelectedAction = null, Category category = Category.MyStuff, Action< Bloxels.DataStructures.IAssetMetaData > onAssetDetailsOpenPressed = null )
		{
			_activeTypes = activeTypes;
			ViewSelectedAction = viewSelectedAction;
			_assetDetailsPanel.Initialize( onAssetDetailsOpenPressed );
			// Reset to None so the later SwitchCategory always reloads, even when the requested
			// category equals the previous one.
			CurrentCategory = Category.None;
			_header.UpdateButtonColors( ( category != Category.None ) ? category : Category.MyStuff );

			if( UserSessionPrefs.Role == UserSessionPrefs.UserRole.Consumer )
			{
				SingletonComponent<ServicesManager>.Instance.DataService.GetAllAssetPackIds( response => onAssetPacksResult( new AvailablePacksResponse { assetpacks = response }, category ), HandleServerError );
			}
			else
			{
				if( !string.IsNullOrEmpty( UserSessionPrefs.ClassCode ) )
					SingletonComponent<ServicesManager>.Instance.DataService.GetClassroomAssetPackIds( UserSessionPrefs.ClassCode, response => onAssetPacksResult( response, category ), HandleServerError );
				else
					onAssetPacksResult( new AvailablePacksResponse { assetpacks = new string[]{} }, category );
			}
		}

		private void onAssetPacksResult( AvailablePacksResponse response, Category category )
		{
			AvailableAssetPackIds = response.assetpacks;

			// A pack chosen earlier survives repeated Initialize calls; otherwise the first
			// available pack is used, or empty, in which case an AssetPacks reload requests
			// nothing.
			if( string.IsNullOrEmpty( PackId ) )
				PackId = ( AvailableAssetPackIds.Length > 0 ) ? AvailableAssetPackIds[ 0 ] : string.Empty;

			SwitchCategory( ( category != Category.None ) ? category : Category.MyStuff );
		}

		/// <summary>
		/// Clears the search and stops the timer so a pending debounced refresh cannot fire after
		/// the switch.
		/// </summary>
		public void SwitchCategory( Category category )
		{
			if( CurrentCategory == category )
				return;

			CurrentCategory = category;
			SearchTerm = string.Empty;
			_searchTimer.Stop();
			RefreshContent();
			_filter.InitializeUIForCategory( category );
		}
		
		/// <summary>
		/// Ignores an unchanged term; otherwise the reload waits for the timer to end.
		/// </summary>
		public void SetSearchTerm( string searchTerm )
		{
			if ( SearchTerm.Equals( searchTerm ) )
				return;

			SearchTerm = searchTerm;
			_searchTimer.Restart( -1f );
		}
        
		/// <summary>
		/// Reloads only when the pack actually changes.
		/// </summary>
		public void SetAssetPack( string packId )
		{
			if ( PackId.Equals( packId ) )
				return;

			PackId = packId;
			RefreshContent();

			if ( LastSelectedPackId.Equals( packId ) )
				return;

			LastSelectedPackId = packId;
		}

		public void RefreshContent()
		{
			ShowLoadingCover( true );
			_contentContainer.Reload();
			_assetDetailsPanel.Close();
		}

		/// <summary>
		/// HasFlag is true when every bit of type is set in _activeTypes.
		/// </summary>
		public bool TypeIsActive( AssetType type )
		{
			return _activeTypes.HasFlag( type );
		}

		#region IHandleServerError
		public void HandleServerError(ServerError error)
		{
			Notifications.DefaultServerErrorHandler(error);
		}
		
		public void HandleServerErrorWithMessage(ServerError error, string message)
		{
			Notifications.DefaultServerErrorHandlerWithMessage(error, message);
		}
		#endregion
	}
}
