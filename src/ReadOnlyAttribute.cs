using UnityEngine;

/// <summary>
/// Marks a serialized field that the Inspector shows but does not let be edited.
/// </summary>
public class ReadOnlyAttribute : PropertyAttribute
{
}
