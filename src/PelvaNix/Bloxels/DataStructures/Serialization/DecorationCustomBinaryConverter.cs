using System.IO;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// Handles serializing and deserializing from DataStructures.Decoration to and from byte[]
    /// </summary>
    public class DecorationCustomBinaryConverter : IConverter<Decoration, byte[]>
    {
        /// <summary>
        /// Appended to the parent directory given to the constructor, so that path should not end
        /// with a separator.
        /// </summary>
        private const string DATA_RELATIVE_PATH = "/CustomBinaryData/";
        private const string FILE_EXTENSION = ".dat";

        /// <summary>
        /// Ends with a separator, because file paths are built by plain string concatenation.
        /// </summary>
        private string _directoryPath;

        public DecorationCustomBinaryConverter(string parentDirectoryAbsolutePath)
        {
            // Creates the folder at construction, so a later save never fails for lack of a
            // directory.
            SetPath(parentDirectoryAbsolutePath + DATA_RELATIVE_PATH);
        }

        public string DirectoryPath { get { return _directoryPath;} }

        /// <summary>
        /// Changes the target folder for all later saves and loads, and creates it if it is absent.
        /// </summary>
        public void SetPath (string path)
        {
            _directoryPath = path;
            if (!Directory.Exists(_directoryPath))
            {
                Directory.CreateDirectory(_directoryPath);
            }
        }

        /// <summary>
        /// For example, "/CustomBinaryData/" and "tree" give "/CustomBinaryData/tree.dat".
        /// </summary>
        public string BuildFilePath (string fileName)
        {
            return _directoryPath + fileName + FILE_EXTENSION;
        }

        public byte[] Serialize(Decoration decoration)
        {
            return DecorationSerializer.Serialize(ref decoration);
        }

        /// <summary>
        /// Serializes an object into binary and saves it under the directory + "fileName" in
        /// custom binary format.
        /// </summary>
        /// <param name="decoration">The decoration that needs to be serialized.</param>
        /// <param name="fileName"> The name of file, the extension is automatically applied .dat</param>
        public void SerializeToFileSystem(Decoration decoration, string fileName)
        {
            // FileMode.Create truncates any existing file, so a shorter save leaves no stale tail
            // bytes.
            using (FileStream fs = new FileStream(_directoryPath + fileName + FILE_EXTENSION, FileMode.Create))
            {
                byte[] bytes = DecorationSerializer.Serialize(ref decoration);
                fs.Write(bytes, 0, bytes.Length);
            }
        }
        
        public Decoration Deserialize(byte[] data)
        {
            Decoration decoration = new Decoration();
            // Returns null when the serializer refuses the data, rather than a decoration without frames.
            return DecorationSerializer.Deserialize(data, ref decoration) ? decoration : null;
        }
        
        /// <summary>
        /// Returns null when no file exists or its data is refused, so callers must check before use.
        /// </summary>
        public Decoration DeserializeFromFileSystem(string fileName)
        {
            string fullPath = _directoryPath + fileName + FILE_EXTENSION;

            if (!File.Exists(fullPath))
            {
                return null;
            }

            var bytes = File.ReadAllBytes(fullPath);
            return Deserialize(bytes);
        }
        
        public int DetermineSerializedSize(Decoration decoration){return Serialize(decoration).Length;}
        /// <summary>
        /// The binary form is already bytes, so its size is just the array length.
        /// </summary>
        public int DetermineSerializedSize(byte[] data) {return data.Length;}
    }
}
