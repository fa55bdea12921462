/*
 * Assigns an asset to a stamp position, receives the art tool when a stamp is picked, and exposes
 * the timeline container.
 */
using PelvaNix.Bloxels.Editor2;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels.EditorTools
{
    public interface IStampsPaletteListener
    {
        void SetStamp(Asset asset, int position);
        void OnStampSelected(ArtTool tool);
        RectTransform TimelineContainer { get; }
    }
}
