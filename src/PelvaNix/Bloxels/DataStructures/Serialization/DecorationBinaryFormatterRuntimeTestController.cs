/*
 * Runs the BinaryFormatter decoration benchmarks once when the scene starts: Awake builds the
 * runner, OnEnable sets up its converter, and Start runs the 13x13 and then the 169x169 timings.
 * OnDisable tears the converter down again.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// Unity adds a DeviceSerializationInit to the same object whenever this component is added.
    /// </summary>
    [RequireComponent(typeof (DeviceSerializationInit))]
    public class DecorationBinaryFormatterRuntimeTestController : MonoBehaviour
    {
        private DecorationBinaryFormatterSerializationRuntimeTests _testRunner;


        private void Awake()
        {
            _testRunner = new DecorationBinaryFormatterSerializationRuntimeTests();
        }

        private void OnEnable()
        {
            // Unity calls OnEnable after Awake and before Start, so the converter exists by the
            // time the tests run.
            _testRunner.SetUpTests();
        }

        private void OnDisable()
        {
            _testRunner.TearDownTests();
        }

        void Start()
        {
            Test13x13();
            Test169x169();
        }

        private void Test13x13()
        {
            // Various iteration speed test
            _testRunner.Test13x13BinarySerializeAndDeserialize1000x();
            _testRunner.Test13x13BinarySerializeAndDeserialize100x();
            _testRunner.Test13x13BinarySerializeAndDeserialize10x();
        }

        private void Test169x169()
        {
            // Various iteration speed test
            _testRunner.Test169x169BinarySerializeAndDeserialize1000x();
            _testRunner.Test169x169BinarySerializeAndDeserialize100x();
            _testRunner.Test169x169BinarySerializeAndDeserialize10x();
        }
    }
}
