/*
 * Reads, writes and deletes locally stored assets by id. Each path property builds its type folder
 * and creates it on access, so every read, write or listing that goes through it finds the folder
 * present. The save methods write the JSON text they are given as is, the Get*ById methods parse a
 * file back into its server type, and the Get*FromDisk methods split that result and return only
 * its metadata. A missing file makes the Get*ById methods return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PelvaNix.Bloxels.DataStructures;
using UnityEngine;

namespace PelvaNix.Bloxels.EduWebservice
{
    /// <summary>
    /// Keeps the offline service's assets on local disk: one JsonUtility JSON file per asset, named by
    /// its server id, in one folder per asset type under Application.persistentDataPath.
    /// </summary>
    public sealed class DiskSerializerUtility
    {
        /// <summary>
        /// All four type folders sit under this one folder, for example
        /// persistentDataPath/Offline/Games.
        /// </summary>
        private const string ROOT_FOLDER = "Offline";
        /// <summary>
        /// Appended to an id to form a file name, so the id abc is stored as abc.json, and also
        /// used as the search pattern when listing backgrounds.
        /// </summary>
        private const string EXTENSION = ".json";

        /// <summary>
        /// Each access combines the path and calls Directory.CreateDirectory, which does nothing
        /// when the folder already exists, so callers need no setup step.
        /// </summary>
        public string DecorationPath { get { return Folder("Decorations"); } }
        public string CharacterPath { get { return Folder("Characters"); } }
        public string BackgroundPath { get { return Folder("Backgrounds"); } }
        public string GamePath { get { return Folder("Games"); } }

        public ServerDecoration GetDecorationById(string id)
        {
            return Load<ServerDecoration>(DecorationPath, id);
        }

        public ServerCharacter GetCharacterById(string id)
        {
            return Load<ServerCharacter>(CharacterPath, id);
        }

        public ServerBackground GetBackgroundById(string id)
        {
            return Load<ServerBackground>(BackgroundPath, id);
        }

        public ServerGame GetGameById(string id)
        {
            return Load<ServerGame>(GamePath, id);
        }

        /// <summary>
        /// One of the stored backgrounds picked at random, or null when none is stored.
        /// </summary>
        public ServerBackground GetRandomBackground()
        {
            // Only files ending in .json are counted; the folder exists here because
            // BackgroundPath creates it, so GetFiles also works on a first run.
            var files = Directory.GetFiles(BackgroundPath, "*" + EXTENSION);
            if (files.Length == 0)
            {
                return null;
            }
            // Random.Range with int arguments leaves out its upper bound, so with 3 files the
            // index is 0, 1 or 2; the chosen path is cut back to an id and loaded the same way as
            // GetBackgroundById.
            return Load<ServerBackground>(BackgroundPath, Path.GetFileNameWithoutExtension(files[UnityEngine.Random.Range(0, files.Length)]));
        }

        public DecorationMetaData GetDecorationFromDisk(string id)
        {
            // Split yields a metadata part and an asset part; only the metadata is returned, cast
            // to the decoration type.
            GetDecorationById(id).Split(out var metaData, out var asset);
            return (DecorationMetaData)metaData;
        }

        public CharacterMetaData GetCharacterFromDisk(string id)
        {
            GetCharacterById(id).Split(out var metaData, out var asset);
            return (CharacterMetaData)metaData;
        }

        public BackgroundMetaData GetBackgroundFromDisk(string id)
        {
            GetBackgroundById(id).Split(out var metaData, out var asset);
            return (BackgroundMetaData)metaData;
        }

        public GameMetaData GetGameFromDisk(string id)
        {
            GetGameById(id).Split(out var metaData, out var asset);
            return (GameMetaData)metaData;
        }

        public void SaveDecorationLocal(string id, string json)
        {
            // The JSON is written as given and replaces any file stored under the same id.
            File.WriteAllText(FilePath(DecorationPath, id), json);
        }

        public void SaveCharacterLocal(string id, string json)
        {
            File.WriteAllText(FilePath(CharacterPath, id), json);
        }

        public void SaveBackgroundLocal(string id, string json)
        {
            File.WriteAllText(FilePath(BackgroundPath, id), json);
        }

        public void SaveGameLocal(string id, string json)
        {
            File.WriteAllText(FilePath(GamePath, id), json);
        }

        /// <summary>
        /// Returns false when no file is stored under the id for that type.
        /// </summary>
        public bool DeleteAssetById(string id, AssetType type)
        {
            string folder;
            // The type picks the folder; any other AssetType value returns false before a path is
            // built.
            switch (type)
            {
                case AssetType.Decoration:
                    folder = DecorationPath;
                    break;
                case AssetType.Character:
                    folder = CharacterPath;
                    break;
                case AssetType.Background:
                    folder = BackgroundPath;
                    break;
                case AssetType.Game:
                    folder = GamePath;
                    break;
                default:
                    return false;
            }
            var path = FilePath(folder, id);
            // File.Delete returns nothing either way, so the existence check is what lets the
            // caller learn whether a file was removed.
            if (!File.Exists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }

        /// <summary>
        /// Adds the id (the file name without its extension) of each file path to the list.
        /// </summary>
        public void PopulateListFromFilePath(string[] filePaths, List<string> ids)
        {
            foreach (var filePath in filePaths)
            {
                // Ids are appended, so entries already in the list stay; the paths can come from
                // Directory.GetFiles on one of the folder properties.
                ids.Add(Path.GetFileNameWithoutExtension(filePath));
            }
        }

        private static string Folder(string name)
        {
            var path = Path.Combine(Application.persistentDataPath, ROOT_FOLDER, name);
            Directory.CreateDirectory(path);
            return path;
        }

        private static string FilePath(string folder, string id)
        {
            return Path.Combine(folder, id + EXTENSION);
        }

        private static T Load<T>(string folder, string id) where T : class
        {
            var path = FilePath(folder, id);
            // An existing file is read whole and parsed by JsonUtility into a new T.
            return File.Exists(path) ? JsonUtility.FromJson<T>(File.ReadAllText(path)) : null;
        }
    }
}
