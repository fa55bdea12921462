using System.IO;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// Handles serializing and deserializing from GameAssetData.cs to and from json strings
    /// </summary>
    public class GameAssetJsonConverter : IConverter<GameAssetData, string>
    {
        private const string DATA_RELATIVE_PATH = "/JsonData/";

        private string _directoryPath;

        /// <summary>
        /// For example, parent "/data", directory "Assets" and modifier "v2" give files like
        /// "/data/Assets/name.v2.json".
        /// </summary>
        public GameAssetJsonConverter(string parentDirectoryAbsolutePath, string directoryName, string extensionModifier = "")
            : this(extensionModifier)
        {
            SetPath(parentDirectoryAbsolutePath + "/" + directoryName + "/");
        }

        string _extension = ".json";

        public GameAssetJsonConverter(string extensionModifier = "")
        {
            string defaultExtension = ".json";
            // An empty modifier keeps ".json". Otherwise the modifier is placed before it, as
            // "tree.v2.json".
            _extension = extensionModifier == string.Empty ? defaultExtension : "." + extensionModifier + defaultExtension;
        }

        public string DirectoryPath {get{return _directoryPath;}}
        /// <summary>
        /// Replaces the folder for later calls. The path must end with a separator, because file
        /// names are appended directly.
        /// </summary>
        public void SetPath (string path)
        {
            _directoryPath = path;
            if (!Directory.Exists(_directoryPath))
            {
                Directory.CreateDirectory(_directoryPath);
            }
        }

        public string BuildFilePath (string fileName)
        {
            return _directoryPath + fileName + _extension;
        }

        /// <summary>
        /// Turns an object into an text string by json serializing it.
        /// </summary>
        /// <param name="gameAssets">the object to be turned into a text string by json serializing it.</param>
        /// <returns></returns>
        public string Serialize(GameAssetData gameAssets)
        {
            // Goes through JsonAssetData because GameAssetData is split into arrays of decorations
            // and characters first.
            return UnityEngine.JsonUtility.ToJson(new JsonAssetData(gameAssets));
        }

        /// <summary>
        /// Serializes an object into json and saves it under the directory + "fileName".
        /// </summary>
        /// <param name="gameAssets">The object that needs to be serialized.</param>
        /// <param name="fileName">The name of file, the extension is automatically applied .json</param>
        public void SerializeToFileSystem(GameAssetData gameAssets, string fileName)
        {
            string jsonData = UnityEngine.JsonUtility.ToJson(new JsonAssetData(gameAssets));

            // StreamWriter overwrites any existing file with this name.
            using (StreamWriter streamWriter = new StreamWriter(_directoryPath + fileName + _extension))
            {
                streamWriter.Write(jsonData);
            }
        }
        
        /// <summary>
        /// Serializes a json object string back into native data structure.
        /// </summary>
        /// <param name="jsonString">the json string representation of the object being deserialized.</param>
        public GameAssetData Deserialize(string jsonString)
        {        
            // A malformed string throws inside FromJson instead of returning null.
            return new GameAssetData(UnityEngine.JsonUtility.FromJson<JsonAssetData>(jsonString));
        }

        /// <summary>
        /// Serializes a json file back into native data structure
        /// </summary>
        /// <param name="fileName">name of the file</param>
        public GameAssetData DeserializeFromFileSystem(string fileName)
        {
            string fullPath = _directoryPath + fileName + _extension;
            if (!File.Exists(fullPath))
            {
                return null;
            }

            using (StreamReader streamReader = new StreamReader(fullPath))
            {
                string jsonData = streamReader.ReadToEnd();
                return new GameAssetData(UnityEngine.JsonUtility.FromJson<JsonAssetData>(jsonData));
            }
        }

        /// <summary>
        /// Counts two bytes per character, the in-memory UTF-16 size, not the encoded size on disk.
        /// </summary>
        public int DetermineSerializedSize(GameAssetData gameAssets){return Serialize(gameAssets).Length * 2;}
        public int DetermineSerializedSize(string data) {return data.Length * 2;}
    }
}
