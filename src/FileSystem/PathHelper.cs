using System;
using System.IO;

namespace FileJugglerCore.FileSystem
{
    public static class PathHelper
    {
        /// <summary>
        /// Remove any illegal file system characters, and legal but non-compliat characters.
        /// DO NOT use for full path which must contain :\ and so on.
        /// </summary>
        /// <param name="filename">Just the name of the file</param>
        /// <returns></returns>
        public static string RemoveIllegalCharactersFromFileName(string filename)
        {
            string safeFileName = filename;

            // Remove illegal characters
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                // Line breaks and tabs become spaces below
                if (c == '\r' || c == '\n' || c == '\t')
                    continue;
                safeFileName = safeFileName.Replace(c, '|');
            }
            safeFileName = safeFileName.Replace("|", "");
            // Replace most new lines with a line character
            var markedFileName = safeFileName.Replace("\r\n", "|").Replace("\n", "|").Replace("\r", "|").Replace("\t", "|");
            // Remove ll lines
            while(markedFileName.Contains("||"))
	        {
                markedFileName = markedFileName.Replace("||", "|");
            }

            // Replace with spaces
            return markedFileName.Replace("|", " ");
        }

        /// <summary>
        /// Remove any illegal file system characters, but allow path characters.
        /// Use for full filenames that includ :\ etc.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string RemoveIllegalCharactersFromPath(string path)
        {
            try
            {
                foreach (var c in Path.GetInvalidPathChars())
                {
                    path = path.Replace(c.ToString(), "");
                }

                var dir = Path.GetPathRoot(path);
                var result = path.Remove(0, dir.Length);
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    //Ignore the Slashes, they are fine...
                    if (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar)
                        continue;
                    result = result.Replace(c.ToString(), "");
                }

                return dir + result;
            }
            catch (Exception)
            {
                return path;
            }
        }

        /// <summary>
        /// Get the destination in a fail-safe way. So if it already exists, add a number to
        /// the filename e.g. 2005-01-30 becomes 2005-01-30_2
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static string GetSafeFilename(string fullPath)
        {
            string result = fullPath;

            // Try to see if we've already got this file
            int count = 2;

            if (System.IO.File.Exists(result))
            {
                // Look to see if there is a number after the last underscore
                string nameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(result);

                var posOfLastUnderscore = nameWithoutExtension.LastIndexOf('_');
                if (posOfLastUnderscore > -1)
                {
                    var substring = nameWithoutExtension.Substring(posOfLastUnderscore + 1);
                    if (Int32.TryParse(substring, out count) == false)
                    {
                        // It wasn't a digit, so go back to 2
                        count = 2;
                    }
                }
            }

            // While our destination path exists
            while (System.IO.File.Exists(result))
            {
                // Create a new destination name with the number at the end
                result = Path.Combine(Path.GetDirectoryName(fullPath), Path.GetFileNameWithoutExtension(fullPath) + "_" + count.ToString() + Path.GetExtension(fullPath));

                // Check it
                count++;
            }

            return result;
        }

        /// <summary>
        /// Get a safe date e.g. 2005-01-30
        /// Uses leading zeros.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string FilenameSafeDate(DateTime date)
        {
            string result = "";
            result += date.Year.LeadingZero();
            result += "-";
            result += date.Month.LeadingZero();
            result += "-";
            result += date.Day.LeadingZero();

            return result;
        }

        /// <summary>
        /// Check if a path is valid. Don't check for existence because some processes might create a missing folder.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsValidPath(string path)
        {
            if (path != null)
            {
                // Test for the existance of any characters that cannot be used
                foreach (var c in path)
                {
                    foreach (var d in Path.GetInvalidPathChars())
                    {
                        if (c == d)
                        {
                            return false;
                        }
                    }
                }

                string pathRoot;
                try
                {
                    pathRoot = Path.GetPathRoot(path);
                }
                catch (ArgumentException)
                {
                    return false;
                }
                catch (PathTooLongException)
                {
                    return false;
                }

                // The root of the path must exist
                if (!String.IsNullOrWhiteSpace(pathRoot))
                {
                    return Directory.Exists(pathRoot);
                }
            }

            return false;
        }

        /// <summary>
        /// Check if the file path is a full path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool IsFullPath(string path)
        {
            try
            {
                Path.GetFullPath(path); // will throw if the path is not valid

                var pathRoot = Path.GetPathRoot(path);

                // Root
                if (pathRoot.StartsWith(@"\\") || pathRoot.StartsWith(@"//") || (pathRoot == "/" && Path.DirectorySeparatorChar == '/'))
                {
                    return true;
                }
                else // If you have something like c:\ after
                {

                    return pathRoot.Length >= 3 // we must have at least c:\ for example
                           && pathRoot[1] == Path.VolumeSeparatorChar //Second must be a :
                           && (pathRoot[2] == Path.DirectorySeparatorChar || pathRoot[2] == Path.AltDirectorySeparatorChar); //Third is the Volume Separator \ or /
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// This code was based on the recommendation from a StackOverflow answer that said to use
        /// Path.GetFullPath instead of String.ToLower. First I ToLower'ed the string (but not the path, because that removes the BaseUrl!)
        /// then I checked with StartsWith. This worked for local files, but failed on network shares, so this is a hand rolled method
        /// to normalize the path and to ensure paths end in a directory separator.... and it works.
        /// Code from https://stackoverflow.com/questions/2281531/how-can-i-compare-directory-paths-in-c
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string NormalizePath(this string path)
        {
            return Path.GetFullPath(path)
                .ToLower()
                .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Check if the first path is under the second path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool IsSubdirOfOrEqualTo(this string path, string fullPath)
        {
            if (String.IsNullOrEmpty(path)) return false;
            if (String.IsNullOrEmpty(fullPath)) return false;
            return path.NormalizePath().StartsWith(fullPath.NormalizePath());
        }

        /// <summary>
        /// Check if  paths are exactly the same. It's used when the list of watched folders
        /// contains this directory so a user doesn't need to do any other selection.
        /// Really a check for equality instead of inclusivity.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="otherPath"></param>
        /// <returns></returns>
        public static bool IsSameDirAs(this string path, string otherPath)
        {
            return path.NormalizePath() == otherPath.NormalizePath();
        }

        /// <summary>
        /// Paths starting with \\ count as network paths; otherwise the drive type decides, and any
        /// failure gives false.
        /// </summary>
        public static bool IsNetworkPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            if (path.StartsWith(@"\\"))
            {
                return true;
            }

            try
            {
                System.IO.DriveInfo pathRootObj = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(path));
                return pathRootObj.DriveType == System.IO.DriveType.Network;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses whole-number division, so 1536 bytes shows as "1 Kb".
        /// </summary>
        public static string FileSizeFriendly(long bytes)
        {
            if (bytes < 1024)
            {
                return bytes.ToString() + " bytes";
            }
            else if (bytes < 1024*1024)
            {
                return (bytes/1024).ToString() + " Kb";
            }
            else if (bytes < 1024 * 1024 * 1024)
            {
                return (bytes / (1024*1024)).ToString() + " Mb";
            }
            else
            {
                return (bytes / (1024 * 1024 * 1024)).ToString() + " Gb";
            }
        }
    }
}
