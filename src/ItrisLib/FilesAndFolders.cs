using System;
using System.IO;

namespace ItrisLib
{
    public static class FilesAndFolders
    {
        /// <summary>
        /// Return the extension of a file path, or an empty string if it has none
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <param name="withDot">True to return the extension with its leading dot</param>
        public static string GetFileExtension(string filePath, bool withDot)
        {
            int dot = ExtensionDotIndex(filePath);
            if (dot < 0)
                return "";

            return filePath.Substring(withDot ? dot : dot + 1);
        }

        /// <summary>
        /// Return the file path without its extension
        /// </summary>
        /// <param name="filePath">The file path</param>
        public static string GetFilePathWithoutExt(string filePath)
        {
            int dot = ExtensionDotIndex(filePath);
            return (dot < 0 ? filePath : filePath.Substring(0, dot));
        }

        private static int ExtensionDotIndex(string filePath)
        {
            int dot = filePath.LastIndexOf('.');
            return (dot > filePath.LastIndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) ? dot : -1);
        }
    }
}
