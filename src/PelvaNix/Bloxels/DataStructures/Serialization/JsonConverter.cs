using System.IO;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// Generic vanilla json serializer of type `T. This is necessary because since Unity 2017.4
    /// Abstract classes no longer serialize by default and thus prevent Decoration from serializing
    /// when the serialized object is "upcasted" to Asset.
    /// 
    /// If Unity ever implements serialization of abstract classes that are decorated with Serializable
    /// attribute, that should preferably be used as is vastly superior in speed by not using reflection.
    /// </summary>
    /// <typeparam name="T">The type of the object being serialized.</typeparam>
    public class JsonConverter<T> : IConverter<T, string> where T : class
    {
        /// <summary>
        /// The constant is not used for paths here. Those come from the constructor arguments.
        /// </summary>
        private const string DATA_RELATIVE_PATH = "/JsonData/";

        private string _directoryPath;

        public JsonConverter(string parentDirectoryAbsolutePath, string directoryName, string extensionModifier = "")
            : this(extensionModifier)
        {
            // For example, parent "/data", directory "Decorations" and no modifier give
            // "/data/Decorations/name.json".
            SetPath(parentDirectoryAbsolutePath + "/" + directoryName + "/");
        }

        string _extension = ".json";

        public JsonConverter(string extensionModifier = "")
        {
            string defaultExtension = ".json";
            // An empty modifier gives ".json". "v2" gives ".v2.json".
            _extension = extensionModifier == string.Empty ? defaultExtension : "." + extensionModifier + defaultExtension;
        }

        public string DirectoryPath {get{return _directoryPath;}}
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
        /// <param name="obj">the object to be turned into a text string by json serializing it.</param>
        /// <returns></returns>
        public string Serialize(T obj)
        {
            // T is serialized as its own concrete type. Passing a subclass through a base-typed T
            // would serialize only what JsonUtility sees on T.
            return UnityEngine.JsonUtility.ToJson(obj);
        }

        /// <summary>
        /// Serializes an object into json and saves it under the directory + "fileName".
        /// </summary>
        /// <param name="obj">The object that needs to be serialized.</param>
        /// <param name="fileName">The name of file, the extension is automatically applied .json</param>
        public void SerializeToFileSystem(T obj, string fileName)
        {
            string jsonData = UnityEngine.JsonUtility.ToJson(obj);

            // Any existing file with this name is overwritten.
            using (StreamWriter streamWriter = new StreamWriter(_directoryPath + fileName + _extension))
            {
                streamWriter.Write(jsonData);
            }
        }
        
        /// <summary>
        /// Serializes a json object string back into native data structure.
        /// </summary>
        /// <param name="jsonString">the json string representation of the object being deserialized.</param>
        public T Deserialize(string jsonString)
        {        
            return UnityEngine.JsonUtility.FromJson<T>(jsonString);
        }

        /// <summary>
        /// Serializes a json file back into native data structure
        /// </summary>
        /// <param name="fileName">name of the file</param>
        public T DeserializeFromFileSystem(string fileName)
        {
            string fullPath = _directoryPath + fileName + _extension;
            if (!File.Exists(fullPath))
            {
                // For a reference type T this is null, so a missing file reads as null.
                return default (T);
            }

            using (StreamReader streamReader = new StreamReader(fullPath))
            {
                string jsonData = streamReader.ReadToEnd();
                return UnityEngine.JsonUtility.FromJson<T>(jsonData);
            }
        }

        /// <summary>
        /// Two bytes per character, counted as UTF-16 in memory.
        /// </summary>
        public int DetermineSerializedSize(T obj){return Serialize(obj).Length * 2;}
        public int DetermineSerializedSize(string data) {return data.Length * 2;}
    }
}
