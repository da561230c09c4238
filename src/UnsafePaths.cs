using System;
using System.Collections.Generic;
using System.IO;

namespace FileJugglerCore
{
    /// <summary>
    /// Global lists of directories and files that rules must not touch; all entries are lower-cased
    /// so comparisons ignore case.
    /// </summary>
    public static class UnsafePaths
    {
        readonly static List<UnsafePath> unsafeDirectoryPaths = new List<UnsafePath>();
        readonly static List<string> unsafeFilePaths = new List<string>();

        /// <summary>
        /// The system directory blocks its whole subtree, while the C root and the configuration
        /// path block only files directly inside them.
        /// </summary>
        static UnsafePaths()
        {
            // windows
            AddDirectory(Environment.SystemDirectory, true);

            // base of C drive as we would have write access to this typically
            AddDirectory(@"c:\");

            // FileJuggler config
            AddDirectory(Configuration.ConfigurationPath);
        }

        /// <summary>
        /// Add a path to the global collection of unsafe paths
        /// </summary>
        /// <param name="path"></param>
        /// <param name="includeSubfolders"></param>
        public static void AddDirectory(string path, bool includeSubfolders = false)
        {
            // An empty path (the system directory under Mono) adds nothing. Ensures a trailing
            // separator so that c:\win cannot prefix-match c:\windows\.
            if (path == "")
                return;
            if (path[path.Length - 1] != '\\')
            {
                path += '\\';
            }
            unsafeDirectoryPaths.Add(new UnsafePath()
            {
                Path = path.ToLower(),
                IncludeSubfolders = includeSubfolders
            });
        }

        /// <summary>
        /// Adds a filename to the global collection of unsafe files
        /// </summary>
        /// <param name="path"></param>
        public static void AddFile(string path)
        {
            unsafeFilePaths.Add(path.ToLower());
        }

        /// <summary>
        /// Removes a filename from the global collection of unsafe files
        /// </summary>
        /// <param name="path"></param>
        public static void RemoveFile(string path)
        {
            unsafeFilePaths.Remove(path.ToLower());
        }

        /// <summary>
        /// Validates whether this file is not within the path of an unsafe collection
        /// </summary>
        /// <param name="path"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool FileIsSafe(string path, out string errorMessage)
        {
            // Attribute checks only run for files that already exist; a missing file goes straight
            // to the path checks.
            if (File.Exists(path))
            {
                try
                {
                    var fileAttributes = File.GetAttributes(path);

                    if (fileAttributes.HasFlag(FileAttributes.System))
                    {
                        errorMessage = "File is a system file";
                        return false;
                    }

                    if (fileAttributes.HasFlag(FileAttributes.ReadOnly))
                    {
                        errorMessage = "File is read only";
                        return false;
                    }
                }
                catch
                {
                    // If the attributes cannot be read, the path lists below still decide.
                }
            }

            path = path.ToLower();

            if (unsafeFilePaths.Contains(path))
            {
                errorMessage = "File is marked unsafe by FileJuggler";
                return false;
            }

            // Normalises the directory to end with a separator to match the stored form; a root
            // path gives a null directory and throws here.
            string dir = Path.GetDirectoryName(path);
            if (dir[dir.Length - 1] != '\\')
            {
                dir += "\\";
            }
            foreach (var unsafePath in unsafeDirectoryPaths)
            {
                if (unsafePath.IncludeSubfolders)
                {
                    if (dir.StartsWith(unsafePath.Path))
                    {
                        errorMessage = "Directory is marked unsafe by FileJuggler";
                        return false;
                    }
                }
                else
                {
                    if (dir == unsafePath.Path)
                    {
                        errorMessage = "Directory is marked unsafe by FileJuggler";
                        return false;
                    }
                }
            }

            errorMessage = "";
            return true;
        }

    }
}
