/*
 * Serializable response payload carrying the list of asset packs as a plain string array.
 */
using System;

namespace PelvaNix.Bloxels.Library
{
    [Serializable]
    public sealed class AvailablePacksResponse
    {
        public string[] assetpacks;        
    }
}
