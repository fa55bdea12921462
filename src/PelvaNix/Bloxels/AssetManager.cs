/*
 * Collects asset saves into a debounced upload queue and fetches assets by id from the data
 * service. Create and CopyToUser build metadata and hand it to Save, which bumps its SyncVersion,
 * records it under its InternalId and pushes the flush time one second ahead. Update flushes the
 * whole queue once that time has passed and no upload is waiting on a reply. ProcessQueuedUpload
 * merges each asset with its metadata into a server object and sends it. Its success callbacks
 * clear the busy flag and either go to OnCreateSuccess or reconcile SyncVersion, while errors go
 * to the notification center with a readable message.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels
{
	public sealed class AssetManager : SingletonComponent<AssetManager>, IHandleServerError
	{
		/// <summary>
		/// Pairs a queued metadata object with the callback to run once its upload succeeds.
		/// </summary>
		private class QueuedUpload
		{
			public IAssetMetaData metaData;
			public Action<IAssetMetaData> callback;

			public QueuedUpload(IAssetMetaData metaData, Action<IAssetMetaData> callback)
			{
				this.metaData = metaData;
				this.callback = callback;
			}
		}

		public NotificationCenter Notifications
		{
			get { return NotificationCenter.Instance; }
		}

		/// <summary>
		/// Time at which the queue may flush; 0 means nothing is pending. Each Save resets it, so a
		/// flush happens only after one second passes without another save.
		/// </summary>
		private float _processTime = 0f;
		/// <summary>
		/// True from the moment an upload is sent until one of its server callbacks runs; Update
		/// does not flush while it is set.
		/// </summary>
		private bool _queueBusy = false;
		/// <summary>
		/// Pending uploads keyed by InternalId, so repeated saves of one asset collapse into one
		/// request.
		/// </summary>
		private Dictionary<int, QueuedUpload> _uploads = new Dictionary<int, QueuedUpload>();

		protected override void HandleMultipleInstances()
		{
			Debug.LogWarning("Duplicate Asset Manager Instace detected", gameObject);
		}

		/// <summary>
		/// Wraps an asset in the metadata class that matches its runtime type. For guests the
		/// serverId is filled with the InternalId string, so a later upload takes the update branch
		/// in ProcessQueuedUpload instead of OnCreateSuccess. Any other Asset type throws
		/// NotImplementedException.
		/// </summary>
		private IAssetMetaData SetupMetaData<TAsset>(TAsset asset, string loggedInUser) where TAsset : Asset
		{
			IAssetMetaData assetMetaData = null;

			if (asset is Decoration)
			{
				assetMetaData = new DecorationMetaData(loggedInUser, asset as Decoration);
				if (UserSessionPrefs.IsGuest) (assetMetaData as AssetMetaData<Decoration>).serverId = (assetMetaData as AssetMetaData<Decoration>).InternalId.ToString();
			}
			else if (asset is Character)
			{
				assetMetaData = new CharacterMetaData(loggedInUser, asset as Character);
				if (UserSessionPrefs.IsGuest) (assetMetaData as AssetMetaData<Character>).serverId = (assetMetaData as AssetMetaData<Character>).InternalId.ToString();
			}
			else if (asset is Background)
			{
				assetMetaData = new BackgroundMetaData(loggedInUser, asset as Background);
				if (UserSessionPrefs.IsGuest) (assetMetaData as AssetMetaData<Background>).serverId = (assetMetaData as AssetMetaData<Background>).InternalId.ToString();
			}
			else if (asset is Game)
			{
				assetMetaData = new GameMetaData(loggedInUser, asset as Game);
				if (UserSessionPrefs.IsGuest) (assetMetaData as AssetMetaData<Game>).serverId = (assetMetaData as AssetMetaData<Game>).InternalId.ToString();
			}
			else
			{
				throw new NotImplementedException("SetupMetaData not implemented for type of " + asset.GetType().Name + ".");
			}

			return assetMetaData;
		}

		public void Create<TAsset>(TAsset asset, Action<IAssetMetaData> callback) where TAsset : Asset
		{
			// Null when no user is active, and that null is passed on as the user.
			var loggedInUser = UserSessionPrefs.ActiveUser?._id;
			var metaData = SetupMetaData(asset,	loggedInUser);
			Save(metaData, callback);
		}

		/// <summary>
		/// Builds game metadata directly rather than through SetupMetaData, so the caller chooses
		/// the GameSettings type; guests get the same serverId handling.
		/// </summary>
		public void Create(Game game, GameSettings.Type type, Action<IAssetMetaData> callback)
		{
			var loggedInUser = UserSessionPrefs.ActiveUser?._id;
			var gameSettings = new GameSettings(type: type);
			
			// create gameMetaData 
			var gameMetaData = new GameMetaData(loggedInUser, gameSettings, game);
			if(UserSessionPrefs.IsGuest)gameMetaData.serverId = gameMetaData.InternalId.ToString();
			Save(gameMetaData, callback);
		}

		// Adds to Queue
		public void CopyToUser(IAssetMetaData metaData, string userId, Action<IAssetMetaData> callback)
		{
			// Copies start their sync history at 1. Save then increments it before queueing, so a
			// game copy goes out with SyncVersion 2.
			var syncVersion = 1;
	
			// With no target user the copy is abandoned after an error window, and the callback is
			// never invoked.
			if (string.IsNullOrEmpty(userId))
			{
				Debug.Log("show perm error");
				NotificationCenter.Instance.RemoveLoadingPanel();
				NotificationCenter.Instance.ShowPermanentErrorWindow("No User provided for Copy");
				return;
			}

			// Fresh id for the decoration, character and background copies so they do not share
			// identity with the source; the game branch clones its metadata instead.
			var randomId = ID.Generate();
			var packTag = default(AssetMetaPackTag);
			var copy = default(IAssetMetaData);

			if (metaData is DecorationMetaData)
			{
				var decorationMetaData = metaData as DecorationMetaData;

				byte fps = decorationMetaData.asset.FPS;

				// An FPS of 0 is replaced with Decoration.DEFAULT_FPS before copying.
				if (fps == 0)
				{
					fps = Decoration.DEFAULT_FPS;
				}

				// Array.Clone is a shallow copy: the copy gets its own array, not copies of the
				// objects held in it.
				var copyDecoration = new Decoration(randomId, decorationMetaData.asset.Frames.Clone() as Frame[], fps);
				copy = new DecorationMetaData(decorationMetaData.title, userId, "",  syncVersion, "active", packTag, copyDecoration);
			}
			else if (metaData is CharacterMetaData)
			{
				var characterMetaData = metaData as CharacterMetaData;
				var copyCharacter = new Character(randomId, characterMetaData.asset.States.Clone() as Decoration[], characterMetaData.asset.Config);
				copy = new CharacterMetaData(characterMetaData.title, userId, "", syncVersion, "active", packTag, copyCharacter);
			}
			else if (metaData is BackgroundMetaData)
			{
				var backgroundMetaData = metaData as BackgroundMetaData;
				var background = backgroundMetaData.asset;
				// Unlike the frame and state arrays above, the color and palette data are passed
				// as they are, not cloned.
				var copyBackground = new Background(background.Width, background.Height, background.BlockColors, background.PaletteLookup, background.quickArt, randomId);
				copy = new BackgroundMetaData(backgroundMetaData.title, userId, "", syncVersion, "active", packTag, copyBackground);
			}
			else if (metaData is GameMetaData)
			{
				// The cloned game metadata is given the target user as owner and a reset version
				// before saving.
				var gameMetaData = (metaData as GameMetaData).Clone();
				(gameMetaData as GameMetaData).owner = userId;
				(gameMetaData as GameMetaData).SyncVersion = syncVersion;
				copy = gameMetaData;
			}
			else
			{
				throw new NotImplementedException("Asset Type Does Not Exist");
			}

			Save(copy, callback);
		}

		// Adds Meta to Queue
		public void Save(IAssetMetaData metaData, Action<IAssetMetaData> callback = null)
		{
			// new backend increments version upon save success but we
			// need to set version manually immediately to not miss
			// user edits
			metaData.SyncVersion++;
			// Debounce example: a Save at t = 10.0 sets 11.0, another at t = 10.5 moves it to
			// 11.5, and the queue flushes on the first frame after 11.5.
			_processTime = Time.time + 1f;
			// If this InternalId is already queued, the entry queued first is kept with its
			// metadata object and callback, and this call's callback is not stored; the
			// SyncVersion increment above still happens.
			if(!_uploads.ContainsKey(metaData.InternalId))
			{
				_uploads.Add(metaData.InternalId, new QueuedUpload(metaData, callback));
			}
		}

		private void Update()
		{
			// Flush only when something is pending, the debounce time has passed and no sent
			// upload is still waiting for its reply.
			if(!_queueBusy && _processTime > 0 && Time.time > _processTime)
			{
				// Zero marks the queue as having nothing scheduled until the next Save.
				_processTime = 0;
				var enumerator = _uploads.GetEnumerator();
				while(enumerator.MoveNext())
				{
					ProcessQueuedUpload(enumerator.Current.Value);
				}
				// Every entry has been handed to ProcessQueuedUpload by now, so any later Save
				// starts a new batch.
				_uploads.Clear();
			}

		}

		/// <summary>
		/// Merges the asset and its metadata into the matching server type and sends it through the
		/// data service's SimplePut method; the four branches differ only in their types. An empty
		/// serverId on success means the asset is new on the server, so OnCreateSuccess rebuilds
		/// metadata from the reply; otherwise the local metadata is kept and passed to the
		/// callback.
		/// </summary>
		private void ProcessQueuedUpload(QueuedUpload upload)
		{
			_queueBusy = true;
			var metaData = upload.metaData;
			var callback = upload.callback;

			if (metaData is DecorationMetaData)
			{
				var castMeta = metaData as DecorationMetaData;
				var decoration = ServerAsset<Decoration>.Merge<ServerDecoration>
				(
					asset: castMeta.asset,
					metaData: castMeta
				);

				ServicesManager.Instance.DataService.SimplePutDecoration
				(
					decoration: decoration,
					onSuccess: (result) =>
					{
						_queueBusy = false;
						if (string.IsNullOrEmpty(castMeta.serverId))
						{
							OnCreateSuccess<Decoration, ServerDecoration>(result, callback);
						}
						else
						{
							Debug.Log(string.Format("<color=lime>SyncVersion <b>{0}</b></color>", result.SyncVersion));
							// Keep the higher version: a local 5 after Save with a server reply of
							// 4 stays 5, and a reply of 6 raises it to 6, so versions counted
							// locally are not lowered.
							if(result.SyncVersion > metaData.SyncVersion)
							{
								metaData.SyncVersion = result.SyncVersion;
							}
							callback?.Invoke(metaData);
						}
					},
					onError: (error) =>
					{
						// Errors also clear the busy flag so the queue can flush again; the save
						// callback is not invoked.
						_queueBusy = false;
						HandleServerErrorWithMessage(error, SaveProblemMessage("Decoration") + " \nError : " + error.message);
					}
				);
			}
			else if (metaData is CharacterMetaData)
			{
				var castMeta = metaData as CharacterMetaData;
				var character = ServerAsset<Character>.Merge<ServerCharacter>
				(
					asset: castMeta.asset,
					metaData: castMeta
				);

				ServicesManager.Instance.DataService.SimplePutCharacter
				(
					character: character,
					onSuccess: (result) =>
					{
						_queueBusy = false;
						if (string.IsNullOrEmpty(castMeta.serverId))
						{
							OnCreateSuccess<Character, ServerCharacter>(result, callback);
						}
						else
						{
							Debug.Log(string.Format("<color=lime>SyncVersion <b>{0}</b></color>", result.SyncVersion));
							if(result.SyncVersion > metaData.SyncVersion)
							{
								metaData.SyncVersion = result.SyncVersion;
							}
							callback?.Invoke(metaData);
						}
					},
					onError: (error) =>
					{
						_queueBusy = false;
						HandleServerErrorWithMessage(error, SaveProblemMessage("Character") + " \nError : " + error.message);
					}
				);
			}
			else if (metaData is BackgroundMetaData)
			{
				var castMeta = metaData as BackgroundMetaData;
				var background = ServerAsset<Background>.Merge<ServerBackground>
				(
					asset: castMeta.asset,
					metaData: castMeta
				);

				ServicesManager.Instance.DataService.SimplePutBackground
				(
					background: background,
					onSuccess: (result) =>
					{
						_queueBusy = false;
						if(string.IsNullOrEmpty(castMeta.serverId))
						{
							OnCreateSuccess<Background, ServerBackground>(result, callback);
						}
						else
						{
							Debug.Log(string.Format("<color=lime>SyncVersion <b>{0}</b></color>", result.SyncVersion));
							if(result.SyncVersion > metaData.SyncVersion)
							{
								metaData.SyncVersion = result.SyncVersion;
							}
							callback?.Invoke(metaData);
						}
					},
					onError: (error) =>
					{
						_queueBusy = false;
						HandleServerErrorWithMessage(error, SaveProblemMessage("Background") + " \nError : " + error.message);
					}
				);
			}
			else if (metaData is GameMetaData)
			{
				var castMeta = metaData as GameMetaData;
				var game = ServerAsset<Game>.Merge<ServerGame>
				(
					asset: castMeta.asset,
					metaData: castMeta
				);

				ServicesManager.Instance.DataService.SimplePutGame
				(
					game: game,
					onSuccess: (result) =>
					{
						_queueBusy = false;
						if(string.IsNullOrEmpty(castMeta.serverId))
						{
							OnCreateSuccess<Game, ServerGame>(result, callback);
						}
						else
						{
							Debug.Log(string.Format("<color=lime>SyncVersion <b>{0}</b></color>", result.SyncVersion));
							if(result.SyncVersion > metaData.SyncVersion)
							{
								metaData.SyncVersion = result.SyncVersion;
							}
							callback?.Invoke(metaData);
						}
					},
					onError: (error) =>
					{
						_queueBusy = false;
						HandleServerErrorWithMessage(error, SaveProblemMessage("Game") + " \nError : " + error.message);
					}
				);
			}
			else
			{
				throw new NotImplementedException("Saving not implemented for " + metaData.GetType().Name + " type.");
			}

		}

		/// <summary>
		/// Splits the server reply into metadata and asset and passes that new metadata, not the
		/// object that was queued, to the callback.
		/// </summary>
		private void OnCreateSuccess<TAsset, TServerAsset>
		(
			TServerAsset serverAsset,
			Action<IAssetMetaData> callback = null
		)
		where TAsset : Asset
		where TServerAsset : ServerAsset<TAsset>
		{
			TAsset decompAsset;
			AssetMetaData<TAsset> metaData;

			serverAsset.Split(out metaData, out decompAsset);

			Debug.Log("<color=lime><b>SUCCESS:</b> SAVED " + serverAsset.GetType().Name + " on server.</color>.");

			if (callback != null)
			{
				callback(metaData);
			}
		}

		/// <summary>
		/// Static entry point that routes through the singleton instance.
		/// </summary>
		public static void Download(string id, AssetType type, Action<IAssetMetaData> downloadCallback = null)
		{
			Instance.GetAsset(id, type, downloadCallback);
		}
		
		/// <summary>
		/// Dispatches on type. Action is contravariant, so this IAssetMetaData callback can be
		/// passed where a callback of a specific metadata type is expected. Types not listed throw
		/// ArgumentException.
		/// </summary>
		private void GetAsset(string id, AssetType type, Action<IAssetMetaData> downloadCallback = null)
		{
			switch(type)
			{
				case AssetType.Game:
					GetGame(id, downloadCallback);
				break;

				case AssetType.Character:
					GetCharacter(id, downloadCallback);
				break;

				case AssetType.Decoration:
					GetArt(id, downloadCallback);
				break;

				case AssetType.Background:
					GetBackground(id, downloadCallback);
				break;

				default:
					throw new System.ArgumentException("Cannot fetch asset of the given type: " + type.ToString());
			}
		}

		public void GetGame(string id, Action<GameMetaData> downloadCallback = null)
		{
			ServicesManager.Instance.DataService.GetGameById
			(
				id: id,
				onSuccess: (game) =>
				{
					// Exceptions from Split or from the callback are logged here instead of
					// propagating into the data service callback.
					try{
					AssetMetaData<Game> meta;
					Game result;

					game.Split(out meta, out result);

					// If Split's meta is not a GameMetaData, the as cast gives null and the
					// callback receives null.
					downloadCallback?.Invoke(meta as GameMetaData);
					}catch(Exception ex)
					{
						Debug.LogError(ex);
						Debug.LogError(ex.Message);
					}
				},
				onError: (error) =>
				{
					// Fetch failures are reported with the asset type and id; the download
					// callback is not invoked.
					HandleServerErrorWithMessage(error, FetchProblemMessage("Game", id) + " \nError : " + error.message);
				}
			);
		}

		public void GetArt(string id, Action<DecorationMetaData> downloadCallback = null)
		{
			ServicesManager.Instance.DataService.GetDecorationById
			(
				id: id,
				onSuccess: (decoration) =>
				{
					AssetMetaData<Decoration> meta;
					Decoration result;

					decoration.Split(out meta, out result);

					downloadCallback?.Invoke(meta as DecorationMetaData);
				},
				onError: (error) =>
				{
					HandleServerErrorWithMessage(error, FetchProblemMessage("Decoration", id) + " \nError : " + error.message);
				}
			);
		}

		public void GetCharacter(string id, Action<CharacterMetaData> downloadCallback = null)
		{
			ServicesManager.Instance.DataService.GetCharacterById
			(
				id: id,
				onSuccess: (character) =>
				{
					AssetMetaData<Character> meta;
					Character result;

					character.Split(out meta, out result);

					downloadCallback?.Invoke(meta as CharacterMetaData);
				},
				onError: (error) =>
				{
					HandleServerErrorWithMessage(error, FetchProblemMessage("Character", id) + " \nError : " + error.message);
				}
			);
		}

		public void GetBackground(string id, Action<BackgroundMetaData> downloadCallback = null)
		{
			ServicesManager.Instance.DataService.GetBackgroundById
			(
				id: id,
				onSuccess: (background) =>
				{
					AssetMetaData<Background> meta;
					Background result;

					background.Split(out meta, out result);

					downloadCallback?.Invoke(meta as BackgroundMetaData);
				},
				onError: (error) =>
				{
					HandleServerErrorWithMessage(error, FetchProblemMessage("Background", id) + " \nError : " + error.message);
				}
			);
		}

		private string FetchProblemMessage(string assetType, string id)
		{
			return "There was a problem getting " + assetType + " " + id + ". Please try again or restart the app if the problem continues";
		}

		private string SaveProblemMessage(string assetType)
		{
			return "There was a problem saving " + assetType + ". Please try again or restart the app if the problem continues";
		}

		/// <summary>
		/// Both handlers forward to NotificationCenter; the message variant adds text shown to the
		/// user.
		/// </summary>
		public void HandleServerError(ServerError error)
		{
			Notifications.DefaultServerErrorHandler(error);
		}

		public void HandleServerErrorWithMessage(ServerError error, string message)
		{
			Notifications.DefaultServerErrorHandlerWithMessage(error, message);
		}
	}
}
