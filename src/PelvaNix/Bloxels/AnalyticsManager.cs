/*
 * Sends app events to Unity Analytics: screen visits, level start, complete, fail and quit for
 * play-throughs and editor test sessions, and custom events named after CustomEvent members. Each
 * public method either calls an AnalyticsEvent helper directly or builds a parameter dictionary
 * from the constant keys below and passes it to a SendCustomEvent overload. Every AnalyticsResult
 * goes through HandleAnalyticsResult, which only logs a warning when the result is not Ok, so a
 * failed send does not stop the caller. The class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace PelvaNix.Bloxels
{
    public static class AnalyticsManager
    {
        /// <summary>
        /// The custom event name sent is each member's ToString(), so renaming a member changes the
        /// event name recorded by analytics.
        /// </summary>
        public enum CustomEvent
        {
            Share,
            CaptureConfirm,
            Help,
            ExplicitLogout,
            Login,
            PlayFreeButton,
            ArcadeVisit,
            Platform,
            Plays,
            PostGameJoinChoice
        }
        
        /// <summary>
        /// Parameter keys sent with custom events; the "Editor Testing" and "Playthrough" values
        /// are used as level names for the level events instead.
        /// </summary>
        const string CustomEventKey_PlayFreeButton = "PlayFreeButton";
        const string CustomEventKey_ArcadeVisit = "ArcadeVisit";
        const string CustomEventKey_Role = "Role";
        const string CustomEventKey_PlayThrough = "Playthrough";
        const string CustomEventKey_EditorTesting = "Editor Testing";
        const string CustomEventKey_CaptureConfirm = "Confirmed";
        const string CustomEventKey_HelpLocation = "Location";
        const string CustomEventKey_ArcadePlays = "Plays";
        const string CustomEventKey_Platform = "Platform";
        const string CustomEventKey_PostGameJoinChoice = "Choice";
        const string CustomEventKey_ShareType = "Share Type";
        const string CustomEventKey_ShareResult = "Share Result";
        const string CustomEventKey_UserRole = "User Role";

        #region Public API

        /// <summary>
        /// A null or empty subState sends a plain screen visit; otherwise the value is attached
        /// under the "SubState" parameter.
        /// </summary>
        public static void VisitedScreen(string screenName, string subState = null)
        {
            if (string.IsNullOrEmpty(subState))
            {
                HandleAnalyticsResult(AnalyticsEvent.ScreenVisit(screenName));
            }
            else
            {
                HandleAnalyticsResult(AnalyticsEvent.ScreenVisit(screenName, new Dictionary<string, object>()
                {
                    {"SubState", subState }
                }));
            }
        }

        /// <summary>
        /// Sends one Share event with both enum values converted to their member names.
        /// </summary>
        public static void Share(Share.Type type, NativeShare.ShareResult result)
        {
            SendCustomEvent(CustomEvent.Share, new Dictionary<string, object>()
            {
                { CustomEventKey_ShareType, type.ToString()},
                { CustomEventKey_ShareResult, result.ToString() }
            });
        }
        
        /// <summary>
        /// The bool is sent as-is, not as a string, under the "Choice" key.
        /// </summary>
        public static void PostGameJoinChoice(bool didJoin)
        {
            SendCustomEvent(CustomEvent.PostGameJoinChoice, CustomEventKey_PostGameJoinChoice, didJoin);
        }
        
        /// <summary>
        /// The role's enum name is sent under a key that happens to equal the event name,
        /// "PlayFreeButton"; ArcadeVisit below works the same way.
        /// </summary>
        public static void PlayFreeButton(UserSessionPrefs.UserRole role)
        {
            SendCustomEvent(CustomEvent.PlayFreeButton, CustomEventKey_PlayFreeButton, role.ToString());
        }
        
        public static void ArcadeVisit(UserSessionPrefs.UserRole role)
        {
            SendCustomEvent(CustomEvent.ArcadeVisit, CustomEventKey_ArcadeVisit, role.ToString());
        }
        
        /// <summary>
        /// playCount stays an int; the role goes under "User Role", the same key ReportPlatform
        /// uses.
        /// </summary>
        public static void ReportArcadePlays(UserSessionPrefs.UserRole role, int playCount)
        {
            SendCustomEvent(CustomEvent.Plays, new Dictionary<string, object>()
            {
                { CustomEventKey_ArcadePlays, playCount },
                { CustomEventKey_UserRole, role.ToString() }
            });
        }
        
        public static void ReportPlatform(UserSessionPrefs.UserRole role, string platform)
        {
            SendCustomEvent(CustomEvent.Platform, new Dictionary<string, object>()
            {
                { CustomEventKey_Platform, platform },
                { CustomEventKey_UserRole, role.ToString() }
            });
        }

		/// <summary>
		/// Converts the scene enum to its name and delegates to the string overload.
		/// </summary>
		public static void VisitedScreen(SceneName sceneName, string subState = null)
		{
			VisitedScreen(sceneName.ToString(), subState);
		}

		/// <summary>
		/// Editor test sessions report as a level named "Editor Testing", so they stay apart from
		/// the "Playthrough" level used for real games.
		/// </summary>
		public static void BeginEditorGameplay()
		{
			HandleAnalyticsResult(AnalyticsEvent.LevelStart(CustomEventKey_EditorTesting));
		}

		public static void EndEditorGameplay()
		{
			HandleAnalyticsResult(AnalyticsEvent.LevelQuit(CustomEventKey_EditorTesting));
		}

		/// <summary>
		/// All real games share one level name, so the outcome is carried only by which end method
		/// is called: LevelComplete, LevelFail or LevelQuit.
		/// </summary>
		public static void BeginGameplay()
		{
			HandleAnalyticsResult(AnalyticsEvent.LevelStart(CustomEventKey_PlayThrough));
		}

		public static void EndGameplayWin()
		{
			HandleAnalyticsResult(AnalyticsEvent.LevelComplete(CustomEventKey_PlayThrough));
		}

		public static void EndGameplayLost()
		{
			HandleAnalyticsResult(AnalyticsEvent.LevelFail(CustomEventKey_PlayThrough));
		}

		public static void EndGameplayQuit()
		{
			HandleAnalyticsResult(AnalyticsEvent.LevelQuit(CustomEventKey_PlayThrough));
		}

		/// <summary>
		/// Logout and login both put the role under the same "Role" key and differ only in event
		/// name.
		/// </summary>
		public static void LogoutEvent(UserSessionPrefs.UserRole role)
		{
            SendCustomEvent(CustomEvent.ExplicitLogout, CustomEventKey_Role, role.ToString());
		}

		public static void LoginEvent(UserSessionPrefs.UserRole role)
		{
            SendCustomEvent(CustomEvent.Login, CustomEventKey_Role, role.ToString());
		}

		public static void CaptureConfirmEvent(bool didConfirm)
		{
            SendCustomEvent(CustomEvent.CaptureConfirm, CustomEventKey_CaptureConfirm, didConfirm);
		}

		public static void HelpEvent(string location)
		{
            SendCustomEvent(CustomEvent.Help, CustomEventKey_HelpLocation, location);
		}
        #endregion Public API

        #region Private API
        /// <summary>
        /// Any non-Ok result is only logged as a warning; nothing is retried or thrown.
        /// </summary>
        static void HandleAnalyticsResult(AnalyticsResult result)
		{
			if (result != AnalyticsResult.Ok)
			{
				Debug.LogWarning("Analytics issue: "+result);
			}
		}

		/// <summary>
		/// Sends the event with no parameters.
		/// </summary>
		static void SendCustomEvent(CustomEvent e)
		{
			HandleAnalyticsResult(Analytics.CustomEvent(e.ToString()));
		}
        
		/// <summary>
		/// Wraps a single key/value pair in a one-entry dictionary so every parameterised event
		/// takes the same path.
		/// </summary>
		static void SendCustomEvent(CustomEvent e, string key, object value)
		{
			SendCustomEvent(e, new Dictionary<string, object>()
            {
                {key, value}
            });
		}

		/// <summary>
		/// The enum member name becomes the event name, e.g. CustomEvent.Plays is sent as "Plays".
		/// </summary>
		static void SendCustomEvent(CustomEvent e, Dictionary<string, object> data)
		{
			HandleAnalyticsResult(Analytics.CustomEvent(e.ToString(), data));
		}

#endregion Private API
	}
}
