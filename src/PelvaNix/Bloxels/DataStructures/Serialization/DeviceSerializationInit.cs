/*
 * An empty component whose Awake does nothing, required by the benchmark controller.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    public class DeviceSerializationInit : MonoBehaviour
    {
        private void Awake()
        {
        }
    }
}
