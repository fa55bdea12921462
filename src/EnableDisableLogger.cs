/*
 * Logs colour-tagged messages with the GameObject's name whenever this component is enabled or
 * disabled.
 */
using UnityEngine;

public class EnableDisableLogger : MonoBehaviour
{
    private void OnEnable()
    {
        Debug.Log("<color=orange>ENABLED</color> " + gameObject.name, gameObject);
    }

    private void OnDisable()
    {
        Debug.Log("<color=magenta>DISABLED</color> " + gameObject.name, gameObject);
    }
}
