using System.IO;
using PelvaNix.Utilities;

namespace PelvaNix.Bloxels.DataStructures.Serialization
{
    /// <summary>
    /// Handles serializing and deserializing from Game.cs to and from json strings
    /// </summary>
    public class GameJsonConverter : IConverter<Game, string>
    {
        private const string DATA_RELATIVE_PATH = "/JsonData/";

        private string _directoryPath;

        /// <summary>
        /// Produces the same folder and extension layout as GameAssetJsonConverter, for example
        /// "/data/Games/level.v2.json".
        /// </summary>
        public GameJsonConverter(string parentDirectoryAbsolutePath, string directoryName, string extensionModifier = "")
            : this(extensionModifier)
        {
            SetPath(parentDirectoryAbsolutePath + "/" + directoryName + "/");
        }

        string _extension = ".json";

        public GameJsonConverter(string extensionModifier = "")
        {
            string defaultExtension = ".json";
            // An empty modifier keeps ".json". Otherwise the result is ".modifier.json".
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
        /// Turns a game into a json string.
        /// </summary>
        /// <param name="game">the game to be serialized.</param>
        public string Serialize(Game game)
        {
            // Goes through JsonGame, which flattens the block and midground dictionaries into
            // parallel lists.
            return UnityEngine.JsonUtility.ToJson(new JsonGame(game));
        }

        /// <summary>
        /// Serializes an object into json and saves it under the directory + "fileName".
        /// </summary>
        /// <param name="game">The object that needs to be serialized.</param>
        /// <param name="fileName"> The name of file, the extension is automatically applied .json</param>
        public void SerializeToFileSystem(Game game, string fileName)
        {
            string jsonData = UnityEngine.JsonUtility.ToJson(new JsonGame(game));

            // Overwrites any existing file with the same name.
            using (StreamWriter streamWriter = new StreamWriter(_directoryPath + fileName + _extension))
            {
                streamWriter.Write(jsonData);
            }
        }
        
        /// <summary>
        /// Serializes a json object string back into native data structure.
        /// </summary>
        /// <param name="jsonString">the json string representation of the object being deserialized.</param>
        public Game Deserialize(string jsonString)
        {        
            return new Game(UnityEngine.JsonUtility.FromJson<JsonGame>(jsonString));
        }

        /// <summary>
        /// Serializes a json file back into native data structure
        /// </summary>
        /// <param name="fileName">name of the file</param>
        public Game DeserializeFromFileSystem(string fileName)
        {
            string fullPath = _directoryPath + fileName + _extension;
            if (!File.Exists(fullPath))
            {
                return null;
            }

            using (StreamReader streamReader = new StreamReader(fullPath))
            {
                string jsonData = streamReader.ReadToEnd();
                return new Game(UnityEngine.JsonUtility.FromJson<JsonGame>(jsonData));
            }
        }

        /// <summary>
        /// Two bytes per UTF-16 character, so a 100-character string is reported as 200.
        /// </summary>
        public int DetermineSerializedSize(Game game){return Serialize(game).Length * 2;}
        public int DetermineSerializedSize(string data) {return data.Length * 2;}
    }
}
