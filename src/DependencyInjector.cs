/*
 * A MonoBehaviour whose Start and Update hooks do nothing.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

public class DependencyInjector : MonoBehaviour
{
    void Start()
    {
    }

    private void Update()
    {
    }
}
