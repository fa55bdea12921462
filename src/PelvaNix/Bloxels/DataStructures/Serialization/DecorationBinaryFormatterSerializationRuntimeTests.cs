/*
 * Concrete benchmark suite that plugs a BinaryConverter for Decoration into the shared timing base
 * class. SetUpTests must run before any test so the base class has a converter. Each test then
 * builds a fresh random decoration and hands it to TestSerializationAndDeserialization with its
 * own iteration count.
 */
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    public class DecorationBinaryFormatterSerializationRuntimeTests : SerializationBenchmarkTests<Decoration, byte[]>
    {
        public const string VALIDATION = "BinaryFormatter Validation";
        public const string SPEED = "BinaryFormatter Speed";

        /// <summary>
        /// The base class's LogStats uses this as the rich text colour around the converter name.
        /// </summary>
        public override string logColor { get { return "magenta"; } }

        public override void SetUpTests()
        {
            // Replaces any earlier converter, so calling SetUpTests again after TearDownTests
            // makes the suite usable again.
            converter = new BinaryConverter<Decoration>(Application.persistentDataPath, "Decorations");
        }

        public override void TearDownTests()
        {
            // After this, any test call throws a NullReferenceException in the base class until
            // SetUpTests runs again.
            converter = null;
        }

        public void TestBinaryDecorationSameAfterSerializeAndDeserialize()
        {
            Decoration original = Utilities.CreateRandomDecoration(3, 3, 1);
            SerializeAndDeserialize(original);
        }

        #region 13x13 Decoration
        public void Test13x13BinarySerializeAndDeserialize10x()
        {
            Decoration toSerialize = Utilities.CreateRandomDecoration(13, 13, 1);
            // The width, height and frame count given here only label the TestInfo and the log
            // lines, so they must be kept in step with the CreateRandomDecoration arguments by
            // hand.
            TestSerializationAndDeserialization(toSerialize, 10, 13, 13, 1, (byte)0);
        }

        public void Test13x13BinarySerializeAndDeserialize100x()
        {
            Decoration toSerialize = Utilities.CreateRandomDecoration(13, 13, 1);
            TestSerializationAndDeserialization(toSerialize, 100, 13, 13, 1, (byte)0);
        }

        public void Test13x13BinarySerializeAndDeserialize1000x()
        {
            Decoration toSerialize = Utilities.CreateRandomDecoration(13, 13, 1);
            TestSerializationAndDeserialization(toSerialize, 1000, 13, 13, 1, (byte)0);
        }

        public void Test169x169BinarySerializeAndDeserialize10x()
        {
            Decoration toSerialize = Utilities.CreateRandomDecoration(169, 169, 1);
            TestSerializationAndDeserialization(toSerialize, 10, 169, 169, 1, (byte)0);
        }

        public void Test169x169BinarySerializeAndDeserialize100x()
        {
            Decoration toSerialize = Utilities.CreateRandomDecoration(169, 169, 1);
            TestSerializationAndDeserialization(toSerialize, 100, 169, 169, 1, (byte)0);
        }

        public void Test169x169BinarySerializeAndDeserialize1000x()
        {
            Decoration toSerialize = Utilities.CreateRandomDecoration(169, 169, 1);
            TestSerializationAndDeserialization(toSerialize, 1000, 169, 169, 1, (byte)0);
        }
        #endregion
    }
}
