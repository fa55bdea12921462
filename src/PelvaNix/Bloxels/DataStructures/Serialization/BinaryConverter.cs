using System.IO;
using System.Text;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// Saves an object as bytes in a folder. The runtime's BinaryFormatter is gone, so the bytes
    /// are the object's JsonUtility text in UTF-8, which keeps the same fields.
    /// </summary>
    public class BinaryConverter<T> : IConverter<T, byte[]> where T : class
    {
        private const string FILE_EXTENSION = ".bin";

        private string _directoryPath;

        /// <summary>
        /// Files go to parent/directoryName/, which is created if absent.
        /// </summary>
        public BinaryConverter(string parentDirectoryAbsolutePath, string directoryName)
        {
            SetPath(parentDirectoryAbsolutePath + "/" + directoryName + "/");
        }

        public string DirectoryPath { get { return _directoryPath; } }

        public void SetPath(string path)
        {
            _directoryPath = path;
            if (!Directory.Exists(_directoryPath))
            {
                Directory.CreateDirectory(_directoryPath);
            }
        }

        public string BuildFilePath(string fileName)
        {
            return _directoryPath + fileName + FILE_EXTENSION;
        }

        public byte[] Serialize(T obj)
        {
            return Encoding.UTF8.GetBytes(UnityEngine.JsonUtility.ToJson(obj));
        }

        public void SerializeToFileSystem(T obj, string fileName)
        {
            File.WriteAllBytes(BuildFilePath(fileName), Serialize(obj));
        }

        public T Deserialize(byte[] serializedData)
        {
            return UnityEngine.JsonUtility.FromJson<T>(Encoding.UTF8.GetString(serializedData));
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public T DeserializeFromFileSystem(string fileName)
        {
            string fullPath = BuildFilePath(fileName);
            return File.Exists(fullPath) ? Deserialize(File.ReadAllBytes(fullPath)) : null;
        }

        public int DetermineSerializedSize(T obj) { return Serialize(obj).Length; }
        public int DetermineSerializedSize(byte[] data) { return data.Length; }
    }
}
