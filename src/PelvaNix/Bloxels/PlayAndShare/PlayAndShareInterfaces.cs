/*
 * Declares the listeners for the game browsing and sharing screens: cart animation, screenshots,
 * share steps, reporting, unpublishing, play info, console buttons, sidebar filters, content,
 * pagination, header search and the share button. Handlers that return Task can be awaited by the
 * caller, and OnGameReported and OnGameUnpublished return ServerResponse<bool> results.
 */
using PelvaNix.Bloxels.DataStructures;
using System;
using System.Threading.Tasks;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public interface ICartAnimationListener
    {
        void OnCartAnimationComplete(SharedGameMeta sharedGameMeta, GameMetaData gameMetaData);
    }

    public interface IScreenshotListener
    {
        void OnScreenshotSelected(int index);
    }

    public interface IStepItemListener
    {
        void ShowUIForStep(ShareFlowStep step);
    }

    public interface IGameReportListener
    {
        Task OnGameReportSend(string reportText);
        void OnGameReportCancel();
    }

    public interface IGameUnpublishListener
    {
        Task OnGameUnpublish();
        void OnGameUnpublishCancel();
    }

    public interface IPlayInfoListener
    {
        void OnPlayInfoDismiss();
        Task OnGamePlay(SharedGameMeta sharedGameMeta, GameMetaData gameMeta);
        /// <summary>
        /// These take the shared game meta id, while IGameReportListener.OnGameReportSend takes
        /// only the report text.
        /// </summary>
        Task<ServerResponse<bool>> OnGameReported(string sharedGameMetaId, string reportText);
        Task<ServerResponse<bool>> OnGameUnpublished(string sharedGameMetaId);
        Task OnGameFavorited(string id);
        Task OnGameUnFavorited(string id);
        void OnShare(SharedGameMeta sharedGameMeta);
    }

    public interface IConsoleListener
    {
        void OnPowerPressed();
        void OnResetPressed();
    }

    public interface ISidebarListener
    {
        void OnShareGameClicked();
        void OnButtonToggle(GameCategoryFilter filter);
        /// <summary>
        /// With the defaults, OnFilter(type) is the same call as OnFilter(type, null, 20).
        /// </summary>
        Task OnFilter(GameCategoryFilters.Type buttonType, string from = null, int limit = 20);
    }

    public interface IContentContainerListener
    {
        Task OnViewClicked(ContentView view);
        Task OnGameFavorited(string id);
        Task OnGameUnFavorited(string id);
    }

    public interface IInfoContainerListener
    {
        void OnBackgroundTapDismiss();
    }

    public interface IPaginationListener
    {
        Task OnPrevious();
        Task OnNext();
    }

    public interface IHeaderListener
    {
        void OnSearchCleared();
        /// <summary>
        /// OnSearchChange is overloaded on string and int, so a literal number argument selects the
        /// int form.
        /// </summary>
        Task OnSearchChange(string searchString);
        Task OnSearchChange(int id);
        void OnAvatarClicked();
        void OnNavButtonClicked();
    }

    public interface IShareButtonListener
    {
        Task HandleSharePressed();
    }
}
