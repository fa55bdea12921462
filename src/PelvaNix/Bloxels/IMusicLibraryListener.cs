/*
 * Contract for music library callbacks: caching or setting the scene clip, selecting or previewing
 * tracks, stopping previews and opening.
 */
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace PelvaNix.Bloxels
{
	public interface IMusicLibraryListener
	{
		AudioClip SceneMusic { get; set; }
		void CacheCurrentMusic();
		void OnTrackSelected(TrackInfo trackInfo);
		void OnTrackPreview(MusicLibraryItem libraryItem);
		void OnStopPreview();
		void OnMusicLibraryOpen();
	}
}
