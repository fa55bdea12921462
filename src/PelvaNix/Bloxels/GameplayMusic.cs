/*
 * Defines TrackInfo, which pairs a choice byte with a title, a cover sprite and an audio clip. It
 * also defines an asset that holds an array of these tracks and can be given a new one.
 */
using System;
using UnityEngine;

namespace PelvaNix.Bloxels
{
    [Serializable]
    public struct TrackInfo
    {
        public byte choice;
        public string title;
        public Sprite sprite;
        public AudioClip audio;

        public override string ToString()
        {
            // Shows only the title and choice, for log output.
            return $"Title - {title} | Choice - {choice}";
        }
    }

    [Serializable]
    [CreateAssetMenu(menuName = "PelvaNix/Bloxels/MusicTracks")]
    public sealed class GameplayMusic : ScriptableObject
    {
        [SerializeField] private TrackInfo[] _tracks;
        public TrackInfo[] Tracks => _tracks;

        public void SetTracks(TrackInfo[] tracks)
        {
            // Keeps the given array itself, so later changes to it show through Tracks.
            _tracks = tracks;
            Debug.Log($"Reset the Music Object tracks from disk");
        }
    }
}
