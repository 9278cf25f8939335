using System;
using System.IO;

namespace DramevioLib
{
    public static class FilesAndFolders
    {
        /// <summary>
        /// Return the path of a folder with the given name inside the system's temporary folder, creating it if missing
        /// </summary>
        /// <param name="folderName">Name of the folder</param>
        public static string GetTempFolder(string folderName)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), folderName)).FullName;
        }

        /// <summary>
        /// Delete the content of a folder
        /// </summary>
        /// <param name="folderPath">The folder to erase</param>
        /// <param name="deleteFolder">True to delete the folder itself too, false to keep it empty</param>
        public static void EraseFolder(string folderPath, bool deleteFolder)
        {
            foreach (string file in Directory.GetFiles(folderPath))
            {
                File.Delete(file);
            }

            foreach (string dir in Directory.GetDirectories(folderPath))
            {
                Directory.Delete(dir, true);
            }

            if (deleteFolder)
                Directory.Delete(folderPath);
        }
    }
}
