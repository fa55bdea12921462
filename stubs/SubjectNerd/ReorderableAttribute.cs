// Stand-in for SubjectNerd's Reorderable inspector attribute (namespace SubjectNerd.Utilities): it
// only changes how the Unity editor draws an array, so here it is a marker.
using UnityEngine;

namespace SubjectNerd.Utilities
{
    public class ReorderableAttribute : PropertyAttribute
    {
    }
}
