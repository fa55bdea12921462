using UnityEngine;

/// <summary>
/// A slot that holds one piece of data of type T; subclasses show it. Data is null while the slot
/// is empty.
/// </summary>
public abstract class UIDropTarget<T> : MonoBehaviour where T : class
{
    protected T data;

    public T Data => data;

    public abstract void TrySetData(T data, bool updateDisplay = true);
    public abstract void ClearData();
}
