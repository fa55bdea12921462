/*
 * Shared timing harness for converters that turn a T into a U and back. A subclass assigns
 * converter in SetUpTests. TestSerializationAndDeserialization then times four loops in turn:
 * serialize in memory, serialize and save, deserialize in memory, and load and deserialize from
 * file. Each loop restarts the one shared Stopwatch, raises OnTestCompleted with the elapsed
 * milliseconds and writes a Unity log line.
 */
using System.Diagnostics;
using UnityEngine;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    public abstract class SerializationBenchmarkTests<T, U>
    {
        /// <summary>
        /// Every file test writes and reads this one name, so each save overwrites the last.
        /// </summary>
        private const string FILE_NAME = "test";

        /// <summary>
        /// Null until a subclass's SetUpTests assigns it; every test method calls through it.
        /// </summary>
        protected IConverter<T, U> converter;
        protected Stopwatch timer = new Stopwatch();

        public abstract string logColor { get; }

        public abstract void SetUpTests();
        public abstract void TearDownTests();

        public delegate void HandleTestCompleted(TestInfo testInfo);

        public event HandleTestCompleted OnTestCompleted;

        protected void RestartTimer()
        {
            // Stop and Reset come before Start so each loop's time starts from zero instead of
            // adding onto the previous loop's time.
            timer.Stop();
            timer.Reset();
            timer.Start();
        }

        protected void StopTimer() { timer.Stop(); }

        protected void TestSerializationAndDeserialization(T objectToSerialize, int iterations, int width, int height,
                                                         int frameCount, byte fps)
        {
            // Serialized once up front so the in-memory deserialize loop has input, and saved once
            // so the load loop finds a file even when iterations is 0.
            U serializedObject = converter.Serialize(objectToSerialize);
            converter.SerializeToFileSystem(objectToSerialize, FILE_NAME);

            TestInfo serializeTestInfo = CreateTestInfo("SERIALIZE", width, height, frameCount);

            TestSerializeSpeed(serializeTestInfo, objectToSerialize, frameCount, width, height, iterations);
            TestInfo serializeSaveTestInfo = CreateTestInfo("SERIALIZE AND SAVE", width, height, frameCount);

            TestSerializeAndSaveSpeed(serializeSaveTestInfo, objectToSerialize, frameCount, width, height, iterations);

            TestInfo deserializeTestInfo = CreateTestInfo("DESERIALIZE", width, height, frameCount);

            TestDeserializationSpeed(deserializeTestInfo, serializedObject, frameCount, width, height, iterations);

            TestInfo deserializeLoadTestInfo = CreateTestInfo("DESERIALIZE AND LOAD", width, height, frameCount);

            TestDeserializationAndLoadSpeed(deserializeLoadTestInfo, frameCount, width, height, iterations);
        }

        protected TestInfo CreateTestInfo(string testDescription, int width, int height, int frameCount)
        {
            // GetType gives the concrete subclass, for example
            // "PelvaNix.Bloxels.DataStructures.Serialization.DecorationBinaryFormatterSerializationRuntimeTests
            // -- SERIALIZE -- Size of 13x13 with 1 frames."
            return new TestInfo($"{GetType().ToString()} -- {testDescription} -- Size of {width}x{height} with {frameCount} frames.");
        }

        /// <summary>
        /// Round-trips one object through the converter in memory and returns the rebuilt copy,
        /// touching no file.
        /// </summary>
        protected T SerializeAndDeserialize(T original)
        {
            U serializedObject = converter.Serialize(original);

            return converter.Deserialize(serializedObject);
        }

        protected void TestSerializeSpeed(TestInfo testInfo, T objectToSerialize, int frameCount, int width, int height,
                                        int iterations)
        {
            RestartTimer();

            for (int i = 0; i < iterations; i++)
            {
                // The result is discarded; only the time taken by the calls is measured.
                converter.Serialize(objectToSerialize);
            }

            // The timer is still running when it is read, and the long millisecond count is cast
            // to int for TestInfo.
            testInfo.elapsedTime = (int)timer.ElapsedMilliseconds;
            // The null-conditional call skips the event when nobody has subscribed.
            OnTestCompleted?.Invoke(testInfo);

            LogStats("serialize", frameCount, width, height, iterations, testInfo.elapsedTime);
        }

        protected void TestSerializeAndSaveSpeed(TestInfo testInfo, T objectToSerialize, int frameCount, int width,
                                               int height, int iterations)
        {
            RestartTimer();

            for (int i = 0; i < iterations; i++)
            {
                converter.SerializeToFileSystem(objectToSerialize, FILE_NAME);
            }

            testInfo.elapsedTime = (int)timer.ElapsedMilliseconds;
            OnTestCompleted?.Invoke(testInfo);

            LogStats("serialize AND save", frameCount, width, height, iterations, testInfo.elapsedTime);
        }

        protected void TestDeserializationSpeed(TestInfo testInfo, U data, int frameCount, int width, int height, int iterations)
        {
            RestartTimer();

            for (int i = 0; i < iterations; i++)
            {
                converter.Deserialize(data);
            }

            testInfo.elapsedTime = (int)timer.ElapsedMilliseconds;
            OnTestCompleted?.Invoke(testInfo);

            LogStats("deserialize", frameCount, width, height, iterations, testInfo.elapsedTime);
        }

        protected void TestDeserializationAndLoadSpeed(TestInfo testInfo, int frameCount, int width, int height,
                                                     int iterations)
        {
            RestartTimer();

            for (int i = 0; i < iterations; i++)
            {
                // Every iteration rereads the same file written earlier under FILE_NAME.
                converter.DeserializeFromFileSystem(FILE_NAME);
            }

            testInfo.elapsedTime = (int)timer.ElapsedMilliseconds;
            OnTestCompleted?.Invoke(testInfo);

            LogStats("deserialize AND load", frameCount, width, height, iterations, testInfo.elapsedTime);
        }

        protected void LogStats(string description, int frameCount, int width, int height, int iterations, long elapsedTime)
        {
            // The color tags are Unity rich text markup. logColor comes from the subclass, and the
            // converter's runtime type name identifies the format being timed.
            UnityEngine.Debug.Log($"<color={logColor}>{converter.GetType().ToString()}</color> {description}: {frameCount}: frame(s) at {width}x{height}\t(<color=lime>{iterations}</color> iterations);\t" +
                      $"elapsed time: {elapsedTime}ms");
        }
    }
}
