/*
 * Switches scenes for the app and records the current and previous scene in static properties.
 * GoTo ignores the scene already current, loads kiosk mode at once, and otherwise blocks input,
 * health-pings the data service for scenes that need internet, then runs cleanup and FinishUpGoTo.
 * Cleanup clears the loading panel, shifts the scene record, resets editor state and stops looping
 * sound. FinishUpGoTo unpauses messaging, then either loads Loading followed by the target or
 * reports the ping error, and in both cases releases the block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PelvaNix.Bloxels.EduWebservice;
using PelvaNix.Bloxels;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;
using PelvaNix.Utilities;
using PelvaNix.Utilities.UI;

public class BloxelsSceneManager : SingletonComponent<BloxelsSceneManager>
{
    public static SceneName CurrentScene { get; private set; }
    public static SceneName PreviousScene { get; private set; }
    public UnityEngine.Object messagePrefab = null;
    
    protected override void AwakeInit()
    {
        base.AwakeInit();
        messagePrefab = Resources.Load("Prefabs/UIPopupMessage");
	}

	public void ForceGoHome()
	{
		CleanupForSceneChange(SceneName.Home);
		SceneManager.LoadScene(SceneName.Home.ToString());
	}

    public void GoHomeAndJoin()
    {
        AppStateManager.WantsToJoinToday = true;
        GoTo(SceneName.Home);
    }

	public void GoTo(SceneName scene)
	{
		if (scene == CurrentScene) { return; }
        
		if (scene == SceneName.KioskMode)
		{
			// Kiosk mode skips the input block, the ping and CleanupForSceneChange, so the loading
			// panel and editor state are left untouched and the scene loads synchronously.
			PrepKioskReset();

			SceneManager.LoadScene(scene.ToString());
			return;
		}

        // Unregistered in FinishUpGoTo, which on the internet path runs only once one of the ping
        // callbacks fires.
        InputBlockingManager.Instance.RegisterBlock(this);
        if (IsSceneThatRequiresInternet(scene))
        {            
            ServicesManager.Instance.DataService.HealthPing(
                (res) => 
                {
                    CleanupForSceneChange(scene);
                    FinishUpGoTo(scene, null);
                },
                (e) =>
                {
                    // No cleanup runs on failure, so CurrentScene keeps its old value and a later
                    // request for the same target is not skipped.
                    FinishUpGoTo(scene, e);
                });

        }
        else
        {
            CleanupForSceneChange(scene);
            FinishUpGoTo(scene, null);
        }

	}

    private void FinishUpGoTo(SceneName scene, ServerError error)
    {
        ServicesManager.Instance.MessageService.UnPause();

        if (error == null)
        {
            AnalyticsManager.VisitedScreen(scene.ToString(), UserSessionPrefs.Role.ToString());
            SceneManager.LoadSceneAsync(SceneName.Loading.ToString());
            SceneManager.LoadSceneAsync(scene.ToString());
        }
        else
        {
            NotificationCenter.Instance.HandleInternetHealthCheck(false, error.message);
        }

        InputBlockingManager.Instance.UnregisterBlock(this);
    }

    /// <summary>
    /// Unlike GoTo, there is no repeat check, input block or ping; the coroutine holds the gameplay
    /// loading scene for 2.5 seconds before loading gameplay.
    /// </summary>
    public void GoToGameplay()
    {
        CleanupForSceneChange(SceneName.Gameplay);
        StartCoroutine(LoadGameplay());

    }

    IEnumerator LoadGameplay()
    {
        SceneManager.LoadSceneAsync(SceneName.LoadingGameplay.ToString());
        yield return new WaitForSeconds(2.5f);
        SceneManager.LoadSceneAsync(SceneName.Gameplay.ToString());
    }

    private void PrepKioskReset()
    {
        PreviousScene = CurrentScene;
        CurrentScene = SceneName.KioskMode;

		if (SoundManager.Instance.loopingSFXPlayer.isPlaying == true) { SoundManager.Instance.StopLoopingSound(); }
	}

	/// <summary>
	/// Awaitable form of the ping path: returns true after cleanup when the ping completes, false
	/// on ServerError; any other exception propagates to the caller.
	/// </summary>
	private async Task<bool> PrepSceneChange(SceneName scene)
	{
		try
		{
			await ServicesManager.Instance.DataService.HealthPing();
            CleanupForSceneChange(scene);
            return true;
		}
		catch (ServerError)
		{
			return false;
		}
	}

	private void CleanupForSceneChange(SceneName scene)
	{
		NotificationCenter.Instance.RemoveLoadingPanel();

        PreviousScene = CurrentScene;
        CurrentScene = scene;

        EditorState.Instance.Reset();

		if (SoundManager.Instance.loopingSFXPlayer.isPlaying == true) { SoundManager.Instance.StopLoopingSound(); }
	}

    public void ManuallySetCurrentScene(SceneName sceneName)
    {
        CurrentScene = sceneName;
    }

    public void KickUser()
    {
        GoTo(SceneName.Home);
    }

    /// <summary>
    /// Only these three scenes make GoTo ping before loading.
    /// </summary>
    private bool IsSceneThatRequiresInternet(SceneName scene)
    {
        switch (scene)
        {
            case SceneName.PlayAndShare:
            case SceneName.ShareFlow:
            case SceneName.OnboardingGameplay:
                return true;
            default:
                return false;
        }
    }
}
