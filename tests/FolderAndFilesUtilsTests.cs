/*
 * Checks the file-name cleaning and file moving of FolderAndFilesUtils against real files in a
 * fresh temporary folder, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using GenericUnits.Utils;
using Xunit;

namespace GenericUnits.Tests
{
    public class FolderAndFilesUtilsTests : IDisposable
    {
        private readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private string InFolder(params string[] names)
        {
            // Path.Combine gets the test folder followed by the given names, so a single call
            // builds a nested path.
            return Path.Combine(new[] { Folder }.Concat(names).ToArray());
        }

        [Fact]
        public void UniqAndValidFileNameGivesAValidNameInTheFolderThatOverwritesNothing()
        {
            // The angle brackets become underscores, and since no such file exists yet, the
            // cleaned name is used as it is.
            Assert.Equal(InFolder("Motor_1_.db.xml"), FolderAndFilesUtils.UniqAndValidFileName(Folder, "Motor<1>.db.xml"));

            File.WriteAllText(InFolder("Motor_1_.db.xml"), "");
            File.WriteAllText(InFolder("Motor_1_.db0.xml"), "");
            // With the name and its 0 variant already taken, a number is put before the last
            // extension and raised until the name is free: .db.xml, then .db0.xml, then .db1.xml.
            Assert.Equal(InFolder("Motor_1_.db1.xml"), FolderAndFilesUtils.UniqAndValidFileName(Folder, "Motor<1>.db.xml"));
        }

        [Fact]
        public void UniqAndValidFileNameReplacesInvalidAndNonLatinCharactersAndShortensLongNames()
        {
            Assert.Equal(InFolder("a_b_c_d_e_f_g.xml"), FolderAndFilesUtils.UniqAndValidFileName(Folder, "a b&c@d=e;f/g.xml"));
            // Each of the five non-Latin letters becomes one underscore, and the digit is kept.
            Assert.Equal(InFolder("_____1"), FolderAndFilesUtils.UniqAndValidFileName(Folder, "Мотор1"));
            // A 200-character base name is cut to 150 characters, and the extension is kept.
            Assert.Equal(InFolder(new string('x', 150) + ".xml"), FolderAndFilesUtils.UniqAndValidFileName(Folder, new string('x', 200) + ".xml"));
            // With a single argument, the path is split into folder and name, and the dot in the
            // folder name is left alone.
            Assert.Equal(InFolder("sub.dir", "Main_1.xml"), FolderAndFilesUtils.UniqAndValidFileName(InFolder("sub.dir", "Main 1.xml")));
        }

        [Fact]
        public void MoveSubFoldersFilesMovesTheFilesOfEveryLevelBelowTheSubFolders()
        {
            string _To = Directory.CreateDirectory(InFolder("to")).FullName;
            Directory.CreateDirectory(InFolder("from", "A", "B", "C"));
            File.WriteAllText(InFolder("from", "top.txt"), "top");
            File.WriteAllText(InFolder("from", "A", "f.txt"), "1");
            File.WriteAllText(InFolder("from", "A", "B", "f.txt"), "2");
            File.WriteAllText(InFolder("from", "A", "B", "C", "f3.txt"), "3");

            // The destination comes first and the source second.
            FolderAndFilesUtils.MoveSubFoldersFiles(_To, InFolder("from"));

            // The files of A, B and C end up side by side in the destination, and the second f.txt
            // gets a 0 before its extension, as in the naming test.
            Assert.Equal(new[] { "f.txt:1", "f0.txt:2", "f3.txt:3" }, Directory.GetFiles(_To).OrderBy(f => f, StringComparer.Ordinal).Select(f => Path.GetFileName(f) + ":" + File.ReadAllText(f)));
            // The source's top-level file stays where it is, and no file is left in its
            // subfolders.
            Assert.Equal(new[] { InFolder("from", "top.txt") }, Directory.GetFiles(InFolder("from"), "*", SearchOption.AllDirectories));
        }
    }
}
