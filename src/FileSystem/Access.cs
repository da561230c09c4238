/*
 * Probes file and folder permissions by trying the operation itself rather than reading access
 * control lists. A file is opened for reading or writing and closed at once, and a folder is
 * tested by creating a randomly named file that is deleted on close. Each method returns false for
 * a missing target and for any exception, so false does not say which of these happened.
 */
using System;
using System.IO;
using System.Security;
using System.Security.AccessControl;

namespace FileJugglerCore.FileSystem
{
    public static class Access
    {
        /// <summary>
        /// Check if path has read access
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool HasReadAccessToFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            FileStream fs = null;
            try
            {
                fs = File.OpenRead(filePath);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // The finally block runs on both paths, and fs stays null when the open threw, so
                // only a stream that really opened gets closed.
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Check if you have file write access
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static bool HasWriteAccessToFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }

            FileStream fs = null;
            try
            {
                // OpenWrite opens the existing file without truncating it, so a successful probe
                // leaves the contents as they were.
                fs = File.OpenWrite(filePath);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Test write access to a folder
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns></returns>
        public static bool HasWriteAccessToFolder(this string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                return false;
            }

            try
            {
                // DeleteOnClose removes the probe file when the using block disposes it, and that
                // disposal still happens before the return takes effect.
                using (File.Create(Path.Combine(folderPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                    return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
