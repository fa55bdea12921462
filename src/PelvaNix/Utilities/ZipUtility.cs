/*
 * Wraps SharpZipLib for writing and reading zip archives. ZipFolder walks a folder tree into a
 * caller-owned ZipOutputStream. GetZip, CreateBase64Stream, CreateString, Create and CreateBytes
 * zip a list of files into bytes, a Base64 string or a file on disk. Extract and ExtractFromStream
 * unpack an archive into a folder, and ZipStreamToString reads entry text. Writers copy through a
 * 4096-byte buffer until Read returns 0. Extractors skip entries that GetExtractionPath places
 * outside the output folder. All members are static.
 */
using System.IO;
using UnityEngine;
using System;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace PelvaNix.Utilities
{

    public class ZipUtility : MonoBehaviour
    {
        #region ZIP COMPRESSION
        /// <summary>
        /// Recurses depth-first, so a folder's subfolders are written before its own directory
        /// entry and files. The caller creates zStream, passes the top folder as root, and must
        /// finish the stream afterwards.
        /// </summary>
        public static void ZipFolder(string root, string currentFolder, ZipOutputStream zStream)
        {
            foreach (string folder in Directory.GetDirectories(currentFolder))
            {
                ZipFolder(root, folder, zStream);
            }

            // The path of the files in the zip
            string relativePath = currentFolder.Substring(root.Length) + "/";

            // Add empty folders to the zip file
            if (relativePath.Length > 1)
            {
                // relativePath strips root from the folder path, so root "data" and folder
                // "data/maps" give "/maps/". Root itself gives "/", whose length of 1 skips the
                // directory entry. Every other folder gets one, whether empty or not.
                var dirEntry = new ZipEntry(relativePath);
                dirEntry.DateTime = System.DateTime.Now;
                zStream.PutNextEntry(dirEntry);
            }

            // Add all the files in the current folder
            foreach (string file in Directory.GetFiles(currentFolder))
            {
                // Files are named by relativePath plus their own name, so "a.txt" in that folder
                // becomes "/maps/a.txt".
                AddFileToZip(zStream, relativePath, file);
            }
        }

        /// <summary>
        /// Opens a new entry for file and streams its bytes into it. Files in root get the bare
        /// file name; all others get the relativePath prefix.
        /// </summary>
        private static void AddFileToZip(ZipOutputStream zStream, String relativePath, string file)
        {
            byte[] buffer = new byte[4096];

            string fileRelativePath = (relativePath.Length > 1 ? relativePath : string.Empty) + Path.GetFileName(file);

            var entry = new ZipEntry(fileRelativePath);
            entry.DateTime = System.DateTime.Now;
            zStream.PutNextEntry(entry);

            using (FileStream fs = File.OpenRead(file))
            {
                int sourceBytes;
                // The do-while exits after the first Read that returns 0; that final zero-length
                // Write adds no data.
                do
                {
                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                    zStream.Write(buffer, 0, sourceBytes);
                }
                while (sourceBytes > 0);
            }
        }
        #endregion

        #region IN MEMORY

        /// <summary>
        /// Takes the filenames of the files you want to put in the zip, and returns a byte[] array (it doesn't write a zip file, no).
        /// </summary>
        public static byte[] GetZip(string[] files)
        {
            // Builds the archive in memory with entries named by file name only, so folder
            // structure is dropped.
            using (MemoryStream outputMemStream = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outputMemStream))
                {

                    // Level 0 stores entries without compression.
                    zipStream.SetLevel(0);

                    foreach (string file in files)
                    {
                        var entry = new ZipEntry(Path.GetFileName(file));
                        entry.DateTime = System.DateTime.Now;
                        // With Zip64 off, entries use the classic zip format and its 4 GB size
                        // limits.
                        zipStream.UseZip64 = UseZip64.Off;
                        zipStream.PutNextEntry(entry);

                        FileStream fs = File.OpenRead(file);
                        byte[] buffer = new byte[4096];
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, sourceBytes);
                        }
                        while (sourceBytes > 0);
                        fs.Close();
                    }

                    zipStream.CloseEntry();
                    // Cleared before Close, so closing the zip stream writes the central directory
                    // without closing the MemoryStream, which ToArray then reads.
                    zipStream.IsStreamOwner = false;
                    zipStream.Close();

                    // Taken after Close so the central directory is included.
                    return outputMemStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Builds the same archive as GetZip but returns it as Base64 text; the string is also
        /// written to the Unity console.
        /// </summary>
        public static string CreateBase64Stream(string[] files)
        {
            using (MemoryStream outputMemStream = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outputMemStream))
                {

                    zipStream.SetLevel(0);

                    foreach (string file in files)
                    {
                        var entry = new ZipEntry(Path.GetFileName(file));
                        entry.DateTime = System.DateTime.Now;
                        zipStream.UseZip64 = UseZip64.Off;
                        zipStream.PutNextEntry(entry);

                        FileStream fs = File.OpenRead(file);
                        byte[] buffer = new byte[4096];
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, sourceBytes);
                        }
                        while (sourceBytes > 0);
                        fs.Close();
                    }

                    zipStream.CloseEntry();
                    zipStream.IsStreamOwner = false;
                    zipStream.Close();

                    byte[] bytes = outputMemStream.ToArray();
                    Debug.Log(Convert.ToBase64String(bytes));
                    return Convert.ToBase64String(bytes);
                }
            }
        }

        /// <summary>
        /// Writes the archive to a file at intendedFilename, replacing any existing file, and
        /// returns that path. Entries are stored uncompressed and named by file name only.
        /// </summary>
        public static string CreateString(string[] files, string intendedFilename)
        {
            using (ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(intendedFilename)))
            {

                zipStream.SetLevel(0);

                // One buffer is reused across all files, since each Write only uses the bytes its
                // Read returned.
                byte[] buffer = new byte[4096];

                for (int i = 0; i < files.Length; i++)
                {
                    var entry = new ZipEntry(Path.GetFileName(files[i]));
                    entry.DateTime = System.DateTime.Now;
                    zipStream.PutNextEntry(entry);

                    using (FileStream fs = File.OpenRead(files[i]))
                    {
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                }

                // Finish writes the central directory; Close also closes the file stream, which
                // the zip stream owns by default.
                zipStream.Finish();
                zipStream.Close();
            }

            return intendedFilename;
        }

        /// <summary>
        /// Works like CreateString but compresses at level 5 and returns nothing. files and
        /// extentions are paired by index, so extentions needs at least as many items as files.
        /// </summary>
        public static void Create(string[] files, string[] extentions, string intendedFilename)
        {
            using (ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(intendedFilename)))
            {

                zipStream.SetLevel(5);

                byte[] buffer = new byte[4096];

                for (int i = 0; i < files.Length; i++)
                {
                    // The entry name is the file name with "|" and the paired extension appended:
                    // "dir/a.png" with "png" gives "a.png|png".
                    var entry = new ZipEntry(Path.GetFileName(files[i] + "|" + extentions[i]));
                    entry.DateTime = System.DateTime.Now;
                    zipStream.PutNextEntry(entry);

                    if(files[i] == null)
                    {
                        UnityEngine.Debug.Log("iteration " + i + " is NULL, " + extentions[i]);
                    }

                    using (FileStream fs = File.OpenRead(files[i]))
                    {
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                }

                zipStream.Finish();
                zipStream.Close();
            }
        }

        /// <summary>
        /// In-memory counterpart of Create. It uses the same "name|extension" entry names, but
        /// stores entries uncompressed and without Zip64, and returns the bytes as GetZip does.
        /// </summary>
        public static byte[] CreateBytes(string[] files, string[] extentions)
        {
            using (MemoryStream outputMemStream = new MemoryStream())
            {
                using (ZipOutputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outputMemStream))
                {

                    zipStream.SetLevel(0);

                    byte[] buffer = new byte[4096];

                    for (int i = 0; i < files.Length; i++)
                    {
                        var entry = new ZipEntry(Path.GetFileName(files[i] + "|" + extentions[i]));
                        entry.DateTime = System.DateTime.Now;
                        zipStream.UseZip64 = UseZip64.Off;
                        zipStream.PutNextEntry(entry);

                        if (files[i] == null)
                        {
                            UnityEngine.Debug.Log("iteration " + i + " is NULL, " + extentions[i]);
                        }

                        FileStream fs = File.OpenRead(files[i]);
                        buffer = new byte[4096];
                        int sourceBytes;
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            zipStream.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                        fs.Close();
                    }

                    zipStream.CloseEntry();
                    zipStream.IsStreamOwner = false;
                    zipStream.Close();


                    return outputMemStream.ToArray();
                }
            }
        }
        #endregion

        // Used for extracting Zips.
        public static void Extract(string pathToZipFile, string outFolder)
        {
            // Unlike ExtractFromStream, nothing is caught here, so any failure propagates to the
            // caller; finally still closes the archive if it was opened.
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(pathToZipFile);
                zf = new ZipFile(fs);
                foreach (ZipEntry zipEntry in zf)
                {
                    // Skips every non-file entry, not only directories.
                    if (!zipEntry.IsFile)
                    {
                        continue;           // Ignore directories
                    }
                    string filename = zipEntry.Name;
                    // Null when the entry name resolves outside outFolder, for example through
                    // ".." segments.
                    string fullZipToPath = GetExtractionPath(outFolder, filename);
                    if (fullZipToPath == null)
                    {
                        continue;           // Ignore entries outside the output folder
                    }

                    byte[] buffer = new byte[4096];     // 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // Creates any folders the entry path needs, since directory entries are
                    // skipped and cannot have made them.
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                    // of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so the caller cannot tell a partial extraction from a
        /// full one. With shouldCheckForIsFile false, non-file entries other than directories are not skipped here.
        /// </summary>
        public static void ExtractFromStream(byte[] data, string outFolder, bool shouldCheckForIsFile = true)
        {
            ZipFile zf = null;
            try
            {
                Stream fs = new MemoryStream(data);
                zf = new ZipFile(fs);

                foreach (ZipEntry zipEntry in zf)
                {
                    // Skipped directory and non-file entries are reported through LogError.
                    if ((shouldCheckForIsFile && !zipEntry.IsFile) || zipEntry.IsDirectory)
                    {
                        UnityEngine.Debug.LogError(zipEntry.Name + " is NOT A FILE");
                        continue;           // Ignore directories
                    }

                    string filename = zipEntry.Name;
                    string fullZipToPath = GetExtractionPath(outFolder, filename);
                    if (fullZipToPath == null)
                    {
                        UnityEngine.Debug.LogError(zipEntry.Name + " is outside the output folder");
                        continue;
                    }

                    byte[] buffer = new byte[4096];     // 4K is optimum
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(directoryName);

                    // Unzip file in buffered chunks. This is just as fast as unpacking to a buffer the full size
                    // of the file, but does not waste memory.
                    // The "using" will close the stream even if an exception occurs.
                    using (FileStream streamWriter = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, streamWriter, buffer);
                    }
                }
                // Returning inside try still runs finally, which closes the archive.
                return;
            }
            catch (Exception e)
            {
                // Only the message is logged, without the stack trace; files written before the
                // failure stay on disk.
                Debug.LogError(e.Message);
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }

        /// <summary>
        /// Resolves outFolder and the entry name to absolute paths, using the current directory
        /// when outFolder is null or empty. It returns the entry path only if that path lies inside
        /// the base. The base gets a trailing separator before the prefix check. With base "/out",
        /// the entries "../x" and "../outer/x" resolve to "/x" and "/outer/x" and both return null.
        /// An entry resolving to "/out" itself also returns null.
        /// </summary>
        private static string GetExtractionPath(string outFolder, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(outFolder) ? Directory.GetCurrentDirectory() : outFolder);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) || basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            // Ordinal comparison is case-sensitive, so paths that differ only in letter case count
            // as outside.
            return fullPath.StartsWith(basePrefix, StringComparison.Ordinal) ? fullPath : null;
        }

        /// <summary>
        /// Reads each entry as text but keeps only the last one read, so with several entries only
        /// the last entry's text is returned. It returns null for an empty archive or after a
        /// logged error.
        /// </summary>
        public static string ZipStreamToString(byte[] data)
        {
            ZipFile zf = null;
            string toReturn = null;
            try
            {
                Stream fs = new MemoryStream(data);
                zf = new ZipFile(fs);

                foreach (ZipEntry zipEntry in zf)
                {
                    // With no encoding given, StreamReader decodes as UTF-8 and detects a byte
                    // order mark if one is present.
                    using (StreamReader sr = new StreamReader(zf.GetInputStream(zipEntry)))
                    {
                        toReturn = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
            return toReturn;
        }
    }
}
