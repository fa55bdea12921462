using UnityEngine;

/// <summary>
/// Marks a serialized reference that must be assigned in the Inspector.
/// </summary>
public class RequiredAttribute : PropertyAttribute
{
}
