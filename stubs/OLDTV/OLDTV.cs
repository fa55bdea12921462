// Stands in for the OLDTV screen-filter plug-in (an old-TV look drawn over the camera): plain, it keeps
// the values the scripts set and draws nothing.
using System;
using UnityEngine;

public partial class OLDTVTube : MonoBehaviour
{
    /// <summary>The texture reflected on the tube's glass.</summary>
    public Texture reflex;
}

public partial class OLDTVFilter3 : MonoBehaviour
{
    public OLDTVPreset preset;
}

public partial class OLDTVPreset : ScriptableObject
{
    public TubeFilter tubeFilter = new TubeFilter();
    public StaticFilter staticFilter = new StaticFilter();

    [Serializable]
    public partial class TubeFilter
    {
        /// <summary>The pattern reflected on the tube's glass.</summary>
        public Texture reflexPattern;
    }

    /// <summary>The static noise and dirt drawn over the picture.</summary>
    [Serializable]
    public partial class StaticFilter
    {
        public float staticMagnitude;
        public float staticScale;
        public float staticOffset;
        public float dirtMagnitude;
    }
}
