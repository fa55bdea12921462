/*
 * Component that loads games from the data service page by page. It collects them in
 * AvailableGames and raises OnGamesLoaded with the whole list after each page arrives. Server
 * errors are passed to the NotificationCenter's default handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Utilities;
using PelvaNix.Bloxels.DataStructures;
namespace PelvaNix.Bloxels.EduWebservice {

    public class ServerGameLoader : MonoBehaviour, IHandleServerError {

        public delegate void HandleGamesLoaded(List<GameInfo> gameInfos);

        public event HandleGamesLoaded OnGamesLoaded;

        /// <summary>
        /// Starts with room for 64 entries; the list grows as pages arrive.
        /// </summary>
        private readonly List<GameInfo> _availableGames = new List<GameInfo>(64);
        public List<GameInfo> AvailableGames { get { return _availableGames; } }

        public NotificationCenter Notifications { get { return SingletonComponent<NotificationCenter>.Instance; } }

        private void OnEnable() {
            // Each enable fetches the first 20 again; a first page replaces the loaded games.
            Fetch(20, 0);
        }

        /// <summary>
        /// A skip of 0 clears the list, and any other skip appends to it, so pages must be
        /// requested in order. Fetch(20, 0) then Fetch(20, 20) gives up to 40 games, while fetching
        /// the same nonzero skip twice adds the same games twice.
        /// </summary>
        public void Fetch(int limit, int skip) {
            SingletonComponent<ServicesManager>.Instance.DataService.GetGamesPaged(limit, skip, games => {
                if (skip == 0) {
                    _availableGames.Clear();
                }
                _availableGames.AddRange(games);
                if (OnGamesLoaded != null) {
                    // Listeners receive the loader's own list, not a copy.
                    OnGamesLoaded(_availableGames);
                }
            }, HandleServerError);
        }

        public void HandleServerError(ServerError error) {
            Notifications.DefaultServerErrorHandler(error);
        }

        public void HandleServerErrorWithMessage(ServerError error, string message)
        {
            Notifications.DefaultServerErrorHandlerWithMessage(error, message);
        }
    }

}
