/*
 * Builds one GameService and one FavoriteService over the same data interface and exposes both, so
 * all their requests go through one IDataInterface instance.
 */
using PelvaNix.Bloxels.EduWebservice;

namespace PelvaNix.Bloxels.PlayAndShare
{
  public class PlayAndShareServices
  {
    private IDataInterface _dataService;
    private GameService _games;
    private FavoriteService _favorites;

    public GameService Games => _games;
    public FavoriteService Favorites => _favorites;

    public PlayAndShareServices(IDataInterface dataService)
    {
      _dataService = dataService;
      _games = new GameService(_dataService);
      _favorites = new FavoriteService(_dataService);
    }
  }
}
