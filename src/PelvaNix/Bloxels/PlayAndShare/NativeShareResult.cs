/*
 * Defines the callback contract that a share-flow step menu uses to reach its owner, plus a
 * serializable payload that pairs a screenshot with shared game metadata. Steps report completion
 * by passing a ShareFlowStep value to CompleteStep. The other members read or set the title,
 * character, background, music and end flag data, or react to library and track preview actions.
 */
using System.Collections.Generic;
using PelvaNix.Bloxels.DataStructures;
using PelvaNix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PelvaNix.Bloxels.PlayAndShare
{
    public interface IStepMenuListener
    {
        void CompleteStep(ShareFlowStep step);
        string GetGameTitle();
        void SetGameTitle(string newTitle);
        Character GetCharacter();
        Sprite GetCharacterTexture();
        Sprite GetBGTexture();
        Sprite GetMusicTexture();
        void DespawnCharacterSprite(Image characterImage);
        void DespawnBackgroundSprite(Image bgImage);
        byte GetMusicChoice();
        void OnCharacterLibraryOpen();
        void OnBackgroundLibraryOpen();
        /// <summary>
        /// Keys are IntPoint2D grid positions, each mapped to its Block.
        /// </summary>
        Dictionary<IntPoint2D, Block> GetEndflags();
        Color GetCartridgeBGColor();
        void OnTrackSelected(TrackInfo trackInfo);
        void OnTrackPreview(MusicLibraryItem libraryItem);
        void OnStopPreview();
        void OnMusicLibraryOpen();
    }

    /// <summary>
    /// Marked serializable so Unity's serializer can store both public fields.
    /// </summary>
    [System.Serializable]
    public struct Payload
    {
        public Texture2D screenshot;
        public SharedGameMeta sharedGameMeta;
    }
}
