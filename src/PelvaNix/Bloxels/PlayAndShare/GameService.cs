/*
 * Passes game browsing, search, sharing, reporting and play-count requests straight to an
 * IDataInterface, awaiting each call and returning its ServerResponse unchanged. No method caches,
 * transforms or validates anything, so every rule about ids, paging and limits lives in the data
 * service. The listing methods share one shape, with an optional fromId that defaults to an empty
 * string and a limit that defaults to 20, both forwarded as given.
 */
using System.Threading.Tasks;
using PelvaNix.Bloxels.EduWebservice;
using UnityEngine;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public class GameService
  {
    private readonly IDataInterface _dataService;

    public GameService(IDataInterface dataService)
    {
      _dataService = dataService;
    }

    public async Task<ServerResponse<ServerGame>> GetFullGameById(string id) =>
      await _dataService.GetFullGameById(id);

    /// <summary>
    /// Called with no arguments, this forwards fromId "" and limit 20; a caller asking for 50 items
    /// passes limit: 50, and that value reaches the data service untouched.
    /// </summary>
    public async Task<ServerResponse<SharedGameMeta[]>> GetNewGames(string fromId = "", int limit = 20) =>
      await _dataService.GetNewGames(fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> GetFeaturedGames(string fromId = "", int limit = 20) =>
      await _dataService.GetFeaturedGames(fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> GetPopularGames(string fromId = "", int limit = 20) =>
      await _dataService.GetPopularGames(fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> GetTutorialGames(string fromId = "", int limit = 20) =>
      await _dataService.GetTutorialGames(fromId, limit);

    /// <summary>
    /// Unlike the user, class-code and search variants, this takes no selector of its own; only
    /// fromId and limit are forwarded.
    /// </summary>
    public async Task<ServerResponse<SharedGameMeta[]>> GetGamesBySubject(string fromId = "", int limit = 20) =>
      await _dataService.GetGamesBySubject(fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> GetEventGames(string fromId = "", int limit = 20) =>
      await _dataService.GetEventGames(fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> GetUserGames(string userId, string fromId = "", int limit = 20) =>
      await _dataService.GetUserGames(userId, fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> GetUserFavoriteGames(string userId, string fromId = "", int limit = 20) =>
      await _dataService.GetUserFavoriteGames(userId, fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> GetGamesByClassCode(string classCode, string fromId = "", int limit = 20) =>
      await _dataService.GetGamesByClassCode(classCode, fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> SearchTitles(string searchString, string fromId = "", int limit = 20) =>
      await _dataService.SearchTitles(searchString, fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> SearchTags(string searchString, string fromId = "", int limit = 20) =>
      await _dataService.SearchTags(searchString, fromId, limit);

    public async Task<ServerResponse<SharedGameMeta[]>> SearchTerm(string searchString, string fromId = "", int limit = 20) =>
      await _dataService.SearchTerm(searchString, fromId, limit);

    /// <summary>
    /// The coordinate is an int rather than a string, and it goes to the data service as it is.
    /// </summary>
    public async Task<ServerResponse<SharedGameMeta[]>> SearchByCoordinate(int coordinate, string fromId = "", int limit = 20) =>
      await _dataService.SearchByCoordinate(coordinate, fromId, limit);

    public async Task<ServerResponse<bool>> Report(string sharedGameMetaId, ReportGameRequest reportRequest) =>
      await _dataService.Report(sharedGameMetaId, reportRequest);
    
    /// <summary>
    /// Share returns the created SharedGameMeta, while UnShare and Report return only a bool inside
    /// the ServerResponse.
    /// </summary>
    public async Task<ServerResponse<SharedGameMeta>> Share(SharedGameRequest shareRequest) =>
      await _dataService.Share(shareRequest);

    public async Task<ServerResponse<bool>> UnShare(string sharedGameMetaId) =>
      await _dataService.UnShare(sharedGameMetaId);

    public async Task<ServerResponse<SharedGameMeta>> GetSharedGameMetaByServerGameId(string gameId) =>
      await _dataService.GetSharedGameMetaByServerGameId(gameId);

    /// <summary>
    /// The response wraps a PlayCountResponse with its playCount field.
    /// </summary>
    public async Task<ServerResponse<PlayCountResponse>> Play(string sharedGameMetaId) => await _dataService.Play(sharedGameMetaId);
  }
}
