/*
 * Manages a paged grid of pooled ContentView objects that show shared games. Init must run first:
 * it applies the grid layout for the device aspect ratio, prepares the pool and creates the view
 * list. BuildFromPayload packs every game screenshot into the SpritePool. A coroutine then
 * respawns at most _maxViewsPerPage views and fills them one at a time, pairing view i with game i
 * and sprite i. NoResults shows the empty state, and SetupInitialViews adds loading placeholders.
 */
using System.Collections;
using System.Collections.Generic;
using PelvaNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
	public sealed class ContentContainer : MonoBehaviour
	{
		public List<ContentView> Views { get { return _views; } }
		public int MaxViewsPerPage { get { return _maxViewsPerPage; } }

		[SerializeField] private int _maxViewsPerPage = 20;

		[SerializeField] private GameObject _contentViewPrefab;
		[SerializeField] private ScrollRect _scrollRect;
		[SerializeField] private GridLayoutGroup _viewContainer;
		[SerializeField] private GameObject _noResultsObject;

		[Space]
		[SerializeField] private Transform _despawnContainer;
		[SerializeField] private UIObjectPool _pool;

		[Space]
		[Header( "Grid Options" )]
		[SerializeField] private GridOptions _smallGrid;
		[SerializeField] private GridOptions _mediumGrid;
		[SerializeField] private GridOptions _largeGrid;

		private List<ContentView> _views;
		private List<GameObject> _spawnedViewObjects;

		private IContentContainerListener _controller;

		public void Init( IContentContainerListener listener )
		{
			SetupAspectRatio();

			_spawnedViewObjects = new List<GameObject>( _maxViewsPerPage );

			_controller = listener;

			// Without an assigned container, a new scene object is created to hold despawned
			// views.
			if ( _despawnContainer == null ) { _despawnContainer = new GameObject( "Runtime GameObject Container" ).transform; }

			_pool.Initialize( _contentViewPrefab, _despawnContainer, _viewContainer.transform );

			_views = new List<ContentView>( _maxViewsPerPage );
		}

		private void SetupAspectRatio()
		{
			var ratio = DeviceManager.Instance.GetAspectRatio();

			var grid = _viewContainer;

			// Any ratio other than these three leaves the grid's inspector settings untouched.
			switch ( ratio )
			{
				case DeviceManager.AspectRatio.SixteenNine:
					{
						grid.constraintCount = _largeGrid.constraintCount;
						grid.padding = _largeGrid.padding;
						grid.cellSize = _largeGrid.cellSize;
						grid.spacing = _largeGrid.spacing;
						grid.constraint = _largeGrid.constraintType;

						break;
					}

				case DeviceManager.AspectRatio.SixteenTen:
					{
						grid.constraintCount = _mediumGrid.constraintCount;
						grid.padding = _mediumGrid.padding;
						grid.cellSize = _mediumGrid.cellSize;
						grid.spacing = _mediumGrid.spacing;
						grid.constraint = _mediumGrid.constraintType;

						break;
					}

				case DeviceManager.AspectRatio.FourThree:
					{
						grid.constraintCount = _smallGrid.constraintCount;
						grid.padding = _smallGrid.padding;
						grid.cellSize = _smallGrid.cellSize;
						grid.spacing = _smallGrid.spacing;
						grid.constraint = _smallGrid.constraintType;

						break;
					}
			}
		}

		public void ResetToLoading()
		{
			int count = _views.Count;

			for ( var i = 0; i < count; i++ ) { _views[i].ResetToLoadingState(); }
		}

		private void BuildScreenshotAtlas( SharedGameMeta[] games )
		{
			// Screenshots are stored in game order, so sprite index i later belongs to games[i].
			var screenShots = new byte[games.Length][];

			int gameCount = screenShots.GetLength( 0 );

			for ( var i = 0; i < gameCount; i++ ) { screenShots[i] = games[i].sharedGameScreenshot.bytes; }

			SpritePool.Instance.BuildFromPayload( screenShots );
		}

		public void SetupInitialViews()
		{
			_noResultsObject.SetActive( false );

			// Adds _maxViewsPerPage loading views on top of whatever _views already holds.
			for ( var i = 0; i < _maxViewsPerPage; i++ )
			{
				var go = _pool.Spawn();

				go.transform.SetAsLastSibling();

				var view = go.GetComponent<ContentView>();

				_views.Add( view );

				view.ResetToLoadingState();
			}
		}

		private void ReBuildViews( int count )
		{
			DeSpawnAllViews();

			_noResultsObject.SetActive( false );

			// Caps the views at one page: 30 games with the default 20 per page give 20 views, and
			// only the first 20 games are shown.
			if ( count > _maxViewsPerPage ) { count = _maxViewsPerPage; }

			for ( var i = 0; i < count; i++ )
			{
				var go = _pool.Spawn();

				go.transform.SetAsLastSibling();

				var view = go.GetComponent<ContentView>();

				_views.Add( view );
				view.ResetToLoadingState();
			}
		}

		public void BuildFromPayload( SharedGameMeta[] games, HashSet<string> currentUserFavorites = null, System.Action callback = null )
		{
			_scrollRect.verticalNormalizedPosition = 1f;

			BuildScreenshotAtlas( games );

			// Any earlier population is stopped before a new one starts, so two coroutines never
			// write to the same views. A stopped run never invokes its callback.
			StopAllCoroutines();

			StartCoroutine( PopulateViews( games, currentUserFavorites, callback ) );
		}

		private void DeSpawnAllViews()
		{
			_views.Clear();
			_spawnedViewObjects.Clear();

			// Every child of the grid is despawned, not just the tracked views. The children are
			// gathered first, so despawning does not happen inside the enumeration of the
			// container's children.
			foreach ( Transform t in _viewContainer.transform ) { _spawnedViewObjects.Add( t.gameObject ); }

			foreach ( var go in _spawnedViewObjects ) { _pool.DeSpawn( go ); }
		}

		public void NoResults()
		{
			DeSpawnAllViews();
			_noResultsObject.SetActive( true );
		}

		private IEnumerator PopulateViews( SharedGameMeta[] games, HashSet<string> currentUserFavorites = null, System.Action callback = null )
		{
			ReBuildViews( games.Length );

			for ( var i = 0; i < _views.Count; i++ )
			{
				var view = _views[i];
				var game = games[i];

				view.Initialize( game, SpritePool.Instance.GetSprite( i ), _controller, currentUserFavorites );

				// Views fill in at one per 0.1 s, so a full page of 20 takes about two seconds
				// before the callback runs.
				yield return new WaitForSeconds( 0.1f );
			}

			callback?.Invoke();
		}
	}
}
