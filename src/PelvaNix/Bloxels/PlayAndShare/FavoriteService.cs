/*
 * Keeps an in-memory set of the current user's favorite game ids next to the favorites calls of an
 * IDataInterface. GetList and Add forward to the service and then merge the returned ids into the
 * set, so the set only gains ids from those calls and only loses them through Remove.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Utilities.DotNetExtensions;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public class FavoriteService
  {
    private readonly IDataInterface _dataService;

    private HashSet<string> _currentUserFavorites;
    /// <summary>
    /// Recreates an empty set if the field is ever null, so callers never get null.
    /// </summary>
    public HashSet<string> CurrentUserFavorites => _currentUserFavorites ??= new HashSet<string>();

    public FavoriteService(IDataInterface dataService)
    {
      _dataService = dataService;
      _currentUserFavorites = new HashSet<string>();
    }

    public void CacheUserFavorites(SharedGameMeta[] metaEntries)
    {
      if (metaEntries == null) return;
      for (int i = 0, length = metaEntries.Length; i < length; i++)
      {
        CurrentUserFavorites.Add(metaEntries[i]._id);
      }
    }

    public void CacheUserFavorites(string[] entries)
    {
      CurrentUserFavorites.AddRange(entries);
    }

    public async Task<ServerResponse<string[]>> GetList(string userId)
    {
      var response = await  _dataService.GetFavoritesList(userId);
      CacheUserFavorites(response.data);
      return response;
    }

    public async Task<ServerResponse<UpdateFavoritesResponse>> Add(string userId, string gameId)
    {
      var response = await  _dataService.AddFavorite(userId, gameId);
      CacheUserFavorites(response.data.favorites);
      return response;
    }

    public async Task<ServerResponse<bool>> Remove(string userId, string gameId)
    {
      // The id leaves the cache before the request is sent, so it is gone locally even if the
      // server call fails.
      CurrentUserFavorites.Remove(gameId);
      return await _dataService.RemoveFavorite(userId, gameId);
    }
  }
}
