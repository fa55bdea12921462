using UnityEngine;
public static class ComponentExtensions
{
    /// <summary>
    /// This method will only return components on the current Component or any 
    /// of its children that are attached to the current GameObject.
    /// 
    /// This gets around some of the ambiguity of GetComponentInChildren which will
    /// return components from child GameObjects that are not on the original GameObject. 
    /// This makes it a bit safer for concrete types.
    /// </summary>
    /// <typeparam name="T">The type of the component.</typeparam>
    /// <param name="gameObject">The game object.</param>
    /// <param name="component">The reference to the component.</param>
    /// <returns>True if the component was found, otherwise false.</returns>
    public static bool GetComponentForced<T>(this GameObject gameObject, ref T component)
        where T : class
    {
        // Passing true also searches inactive children.
        component = gameObject.GetComponentInChildren<T>(true);

        // A match on a child GameObject is discarded rather than searched past, so a child found
        // first can hide nothing here only because the search starts on the object itself. When T
        // is not a Component type, the result is never filtered.
        if (component is Component c && gameObject != c.gameObject)
        {
            component = null;
        }

        return component != null;
    }

    /// <summary>
    /// This method will only return components on the current Component or any 
    /// of its children that are attached to the current GameObject.
    /// 
    /// This gets around some of the ambiguity of GetComponentInChildren which will
    /// return components from child GameObjects that are not on the original GameObject. 
    /// This makes it a bit safer for concrete types.
    /// </summary>
    /// <typeparam name="T">The type of the component.</typeparam>
    /// <param name="component">The current component.</param>
    /// <param name="otherComponent">The reference to the component.</param>
    /// <returns>True if the component was found, otherwise false.</returns>
    public static bool GetComponentForced<T>(this Component component, ref T otherComponent)
        where T : class
    {
        otherComponent = component.GetComponentInChildren<T>(true);

        // Same rule as the GameObject overload: a match from a child object is cleared to null.
        if (otherComponent is Component c && component.gameObject != c.gameObject)
        {
            otherComponent = null;
        }

        return otherComponent != null;
    }
}
