/*
 * Declares an empty MonoBehaviour subclass and an attribute allowed only on properties.
 */
using PelvaNix.Utilities;
using UnityEngine;

public class ExposableMonoBehaviour : MonoBehaviour
{
}

[System.AttributeUsage(System.AttributeTargets.Property)]
public class ExposePropertyAttribute : System.Attribute
{
}
