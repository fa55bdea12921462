/*
 * Defines a library entry view that is poolable through IReturnToPool, is filled from query
 * response data and reports selection through a callback. Also lists the tap overlay effect
 * choices.
 */
using PelvaNix.Utilities;
using System;
using UnityEngine;

namespace PelvaNix.Bloxels.Library
{
    public interface ILibraryView : IReturnToPool
    {
        string ServerId { get; }
        string Title { get; }
        string Owner { get;  }
        AssetType Type { get; }
        Color AssetTypeColor { get; }
        GameObject DisplayContainer { get; }
        RectTransform Rect { get; }

        void Initialize(LibraryQueryResponseData data);
        void SetSelectAction(Action<ILibraryView> onSelectAction);
    }

    public enum TapOverlayEffect
    {
        None,
        DarkenedGrayscale,
        DarkenedMosaic
    }
}
