/*
 * Runs once at startup. It sends two one-time analytics reports, turns off fullscreen on
 * Chromebooks, records the current scene and starts the editor music. It then starts the service
 * initialization. Loading the Home scene is deferred to that initialization's completion callback.
 */
using PelvaNix.Bloxels;
using PelvaNix.Bloxels.Rendering;
using PelvaNix.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameInit : SceneController
{
    private void Start()
    {
        // The flag is set right after the report, so a later run of Start only skips the report if
        // the flag keeps its stored value.
        if (!PrefsManager.HasReportedPlatform)
        {
            AnalyticsManager.ReportPlatform(UserSessionPrefs.Role, Application.platform.ToString());
            PrefsManager.HasReportedPlatform = true;
        }

        // This report needs a play count above zero. With zero plays the flag stays false, so a
        // later launch can still report.
        if (!PrefsManager.HasReportedPlaysCount && PrefsManager.GamePlaysCountEvenWithoutFinish > 0)
        {
            AnalyticsManager.ReportArcadePlays(UserSessionPrefs.Role, PrefsManager.GamePlaysCountEvenWithoutFinish);
            PrefsManager.HasReportedPlaysCount = true;
        }


        if (DeviceManager.isChromebook)
        {
            Screen.fullScreen = false;
        }

        if (BloxelsSceneManager.CurrentScene != SceneName.PressStart)
        {
            BloxelsSceneManager.Instance.ManuallySetCurrentScene(SceneName.GameInit);
        }

        SoundManager.Instance.PlayMusic(SoundManager.Instance.editorMusic);
        BlockColorTintShifter.Instance.ActivateNormal(0f);

        var loadName = SceneName.Home;

        // The Home load is started only from this callback, so the scene change waits until
        // services finish initializing.
        servicesManager.Initialize(
            delegate
            {
                StartCoroutine(LoadScene(loadName));
            });
    }

    private IEnumerator LoadScene(SceneName name)
    {
        var loader = SceneManager.LoadSceneAsync(name.ToString());

        while (!loader.isDone)
        {
            yield return null;
        }
    }
}
