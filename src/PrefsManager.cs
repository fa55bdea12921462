/*
 * Every getter reads PlayerPrefs with a default of false, 0 or an empty string, so a fresh install
 * reads as nothing set or done. All writes go through SetBool, SetString or Increment, and each of
 * these saves immediately. Bools are stored as the ints 1 and 0. Two settings, camera flip and app
 * opened, are instance properties reached through the shared instance; the rest are static.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The app's settings and counters, each kept under its own PlayerPrefs key so they survive a
/// restart. Every setter saves at once.
/// </summary>
public class PrefsManager
{
    /// <summary>
    /// Renaming a key orphans the value saved under the old name, and that setting reads back as
    /// its default.
    /// </summary>
    const string KEY_MUSIC_VOLUME = "preferredMusicVolume";
    const string KEY_SFX_VOLUME = "preferredSFXVolume";
    const string KEY_REPORTED_PLATFORM = "hasReportedPlatform";
    const string KEY_REPORTED_PLAYS_COUNT = "hasReportedPlaysCount";
    const string KEY_PLAYS_COUNT = "gamePlaysCount";
    const string KEY_PLAYS_COUNT_WITHOUT_FINISH = "gamePlaysCountEvenWithoutFinish";
    const string KEY_EDIT_CHARACTER_COUNT = "editCharacterCount";
    const string KEY_EDIT_GAME_COUNT = "editGameCount";
    const string KEY_REVIEWED_APP = "hasReviewedApp";
    const string KEY_PUBLISHED_GAME = "hasPublishedGame";
    const string KEY_LAST_KNOWN_EMAIL = "lastKnownEmail";
    const string KEY_LAST_RATING_CHECK = "lastRatingCheckDate";
    /// <summary>
    /// Used as a prefix only, with a version string appended to form the key.
    /// </summary>
    const string KEY_SEEN_POPUP_FOR_VERSION = "hasSeenPopupForVersion_";
    const string KEY_FLIP_CAMERA = "shouldFlipCamera";
    const string KEY_OPENED_APP = "hasOpenedApp";

    /// <summary>
    /// The only instance, needed for the two non-static properties.
    /// </summary>
    public static readonly PrefsManager instance = new PrefsManager();

    /// <summary>
    /// Volumes are kept as the text the sliders wrote. An empty string means none was stored,
    /// which fails to parse.
    /// </summary>
    public static string PreferredMusicVolume
    {
        get { return PlayerPrefs.GetString(KEY_MUSIC_VOLUME, string.Empty); }
        set { SetString(KEY_MUSIC_VOLUME, value); }
    }

    public static string PreferredSFXVolume
    {
        get { return PlayerPrefs.GetString(KEY_SFX_VOLUME, string.Empty); }
        set { SetString(KEY_SFX_VOLUME, value); }
    }

    /// <summary>
    /// HasKey turns true after any write, even an empty string, while the getter still returns that
    /// empty string.
    /// </summary>
    public static bool HasSetMusicVolume { get { return PlayerPrefs.HasKey(KEY_MUSIC_VOLUME); } }

    public static bool HasSetSFXVolume { get { return PlayerPrefs.HasKey(KEY_SFX_VOLUME); } }

    public static bool HasReportedPlatform
    {
        get { return GetBool(KEY_REPORTED_PLATFORM); }
        set { SetBool(KEY_REPORTED_PLATFORM, value); }
    }

    public static bool HasReportedPlaysCount
    {
        get { return GetBool(KEY_REPORTED_PLAYS_COUNT); }
        set { SetBool(KEY_REPORTED_PLAYS_COUNT, value); }
    }

    public static bool HasReviewedApp
    {
        get { return GetBool(KEY_REVIEWED_APP); }
        set { SetBool(KEY_REVIEWED_APP, value); }
    }

    public static bool HasPublishedGame
    {
        get { return GetBool(KEY_PUBLISHED_GAME); }
        set { SetBool(KEY_PUBLISHED_GAME, value); }
    }

    public static string LastKnownEmail
    {
        get { return PlayerPrefs.GetString(KEY_LAST_KNOWN_EMAIL, string.Empty); }
        set { SetString(KEY_LAST_KNOWN_EMAIL, value); }
    }

    /// <summary>
    /// Games finished in the arcade.
    /// </summary>
    public static int GamePlaysCount { get { return PlayerPrefs.GetInt(KEY_PLAYS_COUNT, 0); } }

    /// <summary>
    /// Games started in the arcade, finished or not.
    /// </summary>
    public static int GamePlaysCountEvenWithoutFinish { get { return PlayerPrefs.GetInt(KEY_PLAYS_COUNT_WITHOUT_FINISH, 0); } }

    /// <summary>
    /// Each counter is independent; incrementing one never touches another.
    /// </summary>
    public static int EditCharacterCount { get { return PlayerPrefs.GetInt(KEY_EDIT_CHARACTER_COUNT, 0); } }

    public static int EditGameCount { get { return PlayerPrefs.GetInt(KEY_EDIT_GAME_COUNT, 0); } }

    public static void IncrementGamePlayCount() { Increment(KEY_PLAYS_COUNT); }

    public static void IncrementGamePlayCountEvenWithoutFinish() { Increment(KEY_PLAYS_COUNT_WITHOUT_FINISH); }

    public static void IncrementCharacterEditCount() { Increment(KEY_EDIT_CHARACTER_COUNT); }

    public static void IncrementGameEditCount() { Increment(KEY_EDIT_GAME_COUNT); }

    /// <summary>
    /// Stores the current UTC time in round-trip form.
    /// </summary>
    public static void SetLastRatingCheckDate()
    {
        // The "o" format with invariant culture gives text that parses back to the same UTC
        // instant whatever the device locale.
        SetString(KEY_LAST_RATING_CHECK, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// One flag per version string, so each new version's popup shows once.
    /// </summary>
    public static bool Get_HasSeenPopupForVersion(string version)
    {
        // For version "2.1" the key is the prefix plus "2.1", so an unseen version reads false.
        return GetBool(KEY_SEEN_POPUP_FOR_VERSION + version);
    }

    public static void Set_HasSeenPopupForVersion(string version, bool hasSeen)
    {
        SetBool(KEY_SEEN_POPUP_FOR_VERSION + version, hasSeen);
    }

    /// <summary>
    /// Instance members unlike the rest, so they are reached as
    /// PrefsManager.instance.shouldFlipCamera.
    /// </summary>
    public bool shouldFlipCamera
    {
        get { return GetBool(KEY_FLIP_CAMERA); }
        set { SetBool(KEY_FLIP_CAMERA, value); }
    }

    public bool HasOpenedApp
    {
        get { return GetBool(KEY_OPENED_APP); }
        set { SetBool(KEY_OPENED_APP, value); }
    }

    static bool GetBool(string key)
    {
        // A missing key, or any stored int other than 1, reads as false.
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        // Saving here writes to disk at once instead of waiting for Unity to write preferences on
        // quit.
        PlayerPrefs.Save();
    }

    static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }

    static void Increment(string key)
    {
        // Reads with default 0, so the first call stores 1 and a stored 4 becomes 5.
        PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, 0) + 1);
        PlayerPrefs.Save();
    }
}
