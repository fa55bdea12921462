using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using System;
using UnityEngine.UI;
using TMPro;
using PelvaNix;

namespace PelvaNix.Bloxels.EduWebservice
{
    public class S3DataService : MonoBehaviour
    {
        public const string BUCKET_ROOT = "https://media-bucket.example";
        public const string MUSIC_SUBFOLDER = "music";
        public const string MUSIC_LOOKUP_MAP = "lookup.v2.json";


        public const string PLATFORM_SUBFOLDER =
#if UNITY_IOS
                "ios";
#else
                "macos";
#endif
        public static S3Track[] MusicTracks;
        public static List<AudioClip> FullTracks = new List<AudioClip>(40);
        public static List<Sprite> CoverArt = new List<Sprite>(40);
        [SerializeField]
        GameplayMusic _musicData;

        static Dictionary<int, Queue<Action<TrackInfo, ServerError>>> WaitingCallbacks = new Dictionary<int, Queue<Action<TrackInfo, ServerError>>>();

        public static bool HasTrack(int id)
        {
            return FullTracks[id] != null;
        }


        public IEnumerator InitializeMusic(Action<bool, ServerError> callback)
        {

            bool shouldContinue = false;
            ServerError error = null;
            yield return StartCoroutine(LoadMusicLookup((lookupSuccess, lookupError) =>
            {
                shouldContinue = lookupSuccess;
                error = lookupError;
            })); // wait 

            if (shouldContinue)
            {
                yield return StartCoroutine(LoadAllMusicBundles((wasSucessful, a) =>
                {
                    callback?.Invoke(true, null);
                }));
            }
            else
            {
                callback?.Invoke(false, error);
            }

        }
        public IEnumerator LoadMusicLookup(Action<bool, ServerError> callback)
        {
            //get lookup json, parse it, update data
            string BASE_LOOKUP_URL = $"{BUCKET_ROOT}/{MUSIC_SUBFOLDER}/{MUSIC_LOOKUP_MAP}";
            string[] ext = BASE_LOOKUP_URL.Split('/');
            int i = ext.Length - 1;
            ServerError lookupError = null;

            using (UnityWebRequest webRequest = UnityWebRequest.Get(BASE_LOOKUP_URL))
            {
                // Request and wait for the desired page.
                yield return webRequest.SendWebRequest();

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.DataProcessingError:
                        lookupError = new ServerError()
                        {
                            message = webRequest.error,
                            error = new ServerError.ErrorDetails()
                            {
                                httpStatusCode = (int)webRequest.responseCode,
                                type = ServerError.NETWORK_UNREACHABLE,
                            }
                        };
                        Debug.LogError(ext[i] + ": Error: " + webRequest.error);

                        callback?.Invoke(false, lookupError);
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        lookupError = new ServerError()
                        {
                            message = webRequest.error,
                            error = new ServerError.ErrorDetails()
                            {
                                httpStatusCode = (int)webRequest.responseCode,
                                type = ServerError.SERVER_FAILURE,
                            }
                        };
                        Debug.LogError(ext[i] + ": HTTP Error: " + webRequest.error);

                        callback?.Invoke(false, lookupError);
                        break;
                    case UnityWebRequest.Result.Success:

                        MusicTracks = JsonUtilityExtensions.DeserializeArray<S3Track>(webRequest.downloadHandler.text);
                        for (int x = 0; x < MusicTracks.Length; x++)
                        {
                            FullTracks.Add(null);
                            CoverArt.Add(null);
                        }

                        callback?.Invoke(true, null);
                        break;
                }
            }
        }
        /// <summary>
        ///  Preload all tracks for main menu
        /// </summary>
        private IEnumerator LoadAllMusicBundles(Action<bool, ServerError> callback)
        {
            List<ServerError> errors = new List<ServerError>();

            TrackInfo[] tracks = new TrackInfo[MusicTracks.Length];
            Debug.Log("All tracks (PRE)stuffed", _musicData);
            _musicData.SetTracks(tracks);

            for (int i = 0; i < MusicTracks.Length; i++)
            {
                int index = i;
                yield return StartCoroutine(LoadMusicBundle(MusicTracks[i], (info, error) =>
                {

                    //add error
                    if (error != null)
                    {
                        Debug.LogError(error.message);
                        errors.Add(error);
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(info.title))
                        {
                            tracks[index] = info;
                        }

                    }

                }));
            }

            foreach (var waitingCallbacksForId in WaitingCallbacks)
            {
                var queue = waitingCallbacksForId.Value;
                while (queue.Count > 0)
                {
                    queue.Dequeue()?.Invoke(tracks[waitingCallbacksForId.Key], null);
                }
            }

            callback?.Invoke(errors.Count == 0, errors.Count > 0 ? errors[errors.Count - 1] : null);
        }

        void EnqueueCallback(int id, Action<TrackInfo, ServerError> callback)
        {
            if (!WaitingCallbacks.ContainsKey(id))
            {
                WaitingCallbacks.Add(id, new Queue<Action<TrackInfo, ServerError>>());
            }
            WaitingCallbacks[id].Enqueue(callback);
        }

        IEnumerator LoadMusicBundle(S3Track track, Action<TrackInfo, ServerError> callback)
        {
            if (track.loading)
            {
                EnqueueCallback(track.id, callback);
                yield break;
            }
            else if (FullTracks[track.id] != null)
            {
                callback?.Invoke(_musicData.Tracks[track.id], null);
                yield break;
            }

            track.loading = true;

            var assetBundleUrl = $"{BUCKET_ROOT}/{MUSIC_SUBFOLDER}/{PLATFORM_SUBFOLDER}/{track.bundle}";

            Hash128 bundleHash = Hash128.Parse(track.hash_macos);

            using (UnityWebRequest webRequest = UnityWebRequestAssetBundle.GetAssetBundle(assetBundleUrl, bundleHash, 0))
            {
                yield return webRequest.SendWebRequest();
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    track.loading = false;
                    HandleError(webRequest.error, (int)webRequest.responseCode, callback);
                }
                else
                {
                    var bundleContents = DownloadHandlerAssetBundle.GetContent(webRequest);
                    var clip = bundleContents.LoadAsset<AudioClip>($"{track.bundle}");
                    var coverArt = bundleContents.LoadAsset<Sprite>($"{track.bundle}_Cover");


                    while (clip.loadState != AudioDataLoadState.Loaded)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    FullTracks[track.id] = clip;
                    CoverArt[track.id] = coverArt;
                    track.loading = false;
                    TrackInfo trackInfo = new TrackInfo()
                    {
                        choice = (byte)track.id,
                        title = track.title,
                        sprite = coverArt,
                        audio = clip
                    };

                    callback?.Invoke(trackInfo, null);

                    if (WaitingCallbacks.ContainsKey(track.id))
                    {
                        while (WaitingCallbacks[track.id].Count > 0)
                        {
                            WaitingCallbacks[track.id].Dequeue()?.Invoke(trackInfo, null);
                        }
                    }
                }

            }
        }


        private void HandleError(string error, int responseCode, Action<TrackInfo, ServerError> callback)
        {
            Debug.LogError(error);
            if (callback != null)
            {
                callback?.Invoke(new TrackInfo(), new ServerError()
                {
                    message = error,
                    error = new ServerError.ErrorDetails()
                    {
                        httpStatusCode = responseCode,
                        type = ServerError.SERVER_FAILURE
                    }
                });
            }
        }


        public void FetchAllTracksForGame(byte primaryTrack, List<byte> trackList, Action<List<AudioClip>, ServerError> callback = null)
        {
            trackList.Add(primaryTrack);
            int counter = 0;

            List<AudioClip> clips = new List<AudioClip>(trackList.Count);
            ServerError lastError = null;
            foreach (var track in trackList)
            {
                if (HasTrack(track))
                {
                    counter++;
                    clips.Add(FullTracks[track]);
                }
                else
                {
                    StartCoroutine(LoadMusicBundle(MusicTracks[track], (info, error) =>
                    {
                        counter++;

                        if (error != null)
                        {
                            Debug.LogError(error);
                            lastError = error;
                        }
                        else
                        {
                            clips.Add(info.audio);
                        }

                        if (counter == clips.Capacity)
                        {
                            callback?.Invoke(clips, lastError);
                        }
                    }));

                }

            }

            if (counter == trackList.Count)
            {
                callback?.Invoke(clips, lastError);
            }

        }

        public void TryFetchMusicBundle(int id, Action<TrackInfo, ServerError> callback)
        {
            if (HasTrack(id))
            {
                if (callback != null)
                {
                    callback.Invoke(_musicData.Tracks[id], null);
                }
            }
            else
            {

                EnqueueCallback(id, callback);
            }
        }


        public void TryPlayTrack(byte id, bool conditionToPlayAfterFetch, Action prefetch = null, Action postfetch = null)
        {
            prefetch?.Invoke();

            StartCoroutine(LoadMusicBundle(MusicTracks[id], (trackInfo, error) =>
            {
                if (error == null && FullTracks[id] != null && conditionToPlayAfterFetch)
                {
                    postfetch?.Invoke();

                    SoundManager.Instance.FadeOutMusic(2);
                    SoundManager.Instance.FadeInMusic(FullTracks[id], 2.5f);
                }
                else
                {
                    //Ok missed the window.( Player clicked off the mini-game or the same game , flowwwww on through)
                    postfetch?.Invoke();

                }
            }));

            SoundManager.Instance.PlayMusic(id);


        }

    }
}
