/*
 * Builds non-colliding file paths and flattens a folder tree into one folder. UniqAndValidFileName
 * cleans the name part, then adds a counter until no file exists there; MoveSubFoldersFiles sends
 * every nested file's target through it.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using ItrisLib;

namespace GenericUnits.Utils
{
    public class FolderAndFilesUtils
    {
        /// <summary>
        /// Генерация уникального пути для файла
        /// </summary>
        /// <param name="path">Путь с файлом</param>
        /// <param name="filename">Имя файла</param>
        public static string UniqAndValidFileName(string path, string filename = "")
        {
            // Where the separator is not '/', forward slashes become part of the name instead of
            // splitting it.
            if (Path.DirectorySeparatorChar != '/') path = path.Replace('/', '_');
            var elements = path.Split(Path.DirectorySeparatorChar);
            if (filename.Length == 0)
            {
                // With no separate filename, the last path segment becomes the name and is blanked
                // so the join loop skips it.
                filename = elements[elements.Length - 1];
                elements[elements.Length - 1] = "";
            }
            string ext = "";
            if (filename.Contains('.'))
            {
                ext = ItrisLib.FilesAndFolders.GetFileExtension(filename, true);
                filename = ItrisLib.FilesAndFolders.GetFilePathWithoutExt(filename);
            }
            // Empty segments are dropped, so doubled separators collapse, while an empty first
            // segment keeps a leading separator.
            string outputPath = elements[0];
            for (int i = 1; i < elements.Length; i++)
            {
                if (elements[i].Length > 0)
                {
                    outputPath += Path.DirectorySeparatorChar + elements[i];
                }
            }

            int num = 0;
            // Глупый костыль для работы с длинными путями и кодировками
            // Заменяем все недопустимые символы имени на _
            if (filename.Length > 150) filename = filename.Substring(0, 150);
            char[] replacements = Path.GetInvalidFileNameChars();
            string symbols = new string(replacements) + " &@=<>;";
            replacements = symbols.ToCharArray();
            foreach(var replacement in replacements)
            {
                filename = filename.Replace(replacement, '_');
            }

            // Characters outside ASCII come back as '?', which the next line turns into '_', e.g.
            // "Блок1" gives "____1".
            filename = Encoding.ASCII.GetString(Encoding.GetEncoding(1251).GetBytes(filename));
            filename = filename.Replace('?', '_');
            // КОНЕЦ КОСТЫЛЯ
            string outputFile = outputPath + Path.DirectorySeparatorChar + filename + ext;
            // The counter sits before the extension and starts at 0: if "a.txt" exists, "a0.txt"
            // is tried, then "a1.txt".
            while (File.Exists(outputFile))
            {
                outputFile = outputPath + Path.DirectorySeparatorChar + filename + num + ext;
                num++;
            }
            return outputFile;
        }

        // итеративное перемещение файлов из каталогов вглубь
        public static void MoveSubFoldersFiles(string to, string from)
        {
            // Files directly in the starting folder are not moved; the emptied directories stay in
            // place.
            foreach (var dir in Directory.EnumerateDirectories(from))
            {
                var files = Directory.EnumerateFiles(dir);
                foreach (var file in files)
                {
                    File.Move(file, FolderAndFilesUtils.UniqAndValidFileName(to + Path.DirectorySeparatorChar + Path.GetFileName(file)));
                }

                MoveSubFoldersFiles(to, dir);
            }
        }
    }
}
