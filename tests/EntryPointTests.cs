/*
 * Runs whole jobs of the example program through ProgramRun and checks the lines it writes, by
 * prefixes such as ST:, PI:, I:, SA: and FE:. The jobs covered are export of a project to a zip
 * beside it, import of that zip into another project, device choice from standard input, the
 * opennessdir and about commands, refused arguments and files, the run log, and the lookup of the
 * customer ID file. Each test writes its XML projects into a fresh temporary folder, which Dispose
 * removes. Export and Import read the output up to the ST:Job_Done line.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Example;
using GenericUnits.CodeHierarchy;
using Xunit;

namespace GenericUnits.Tests
{
    /// <summary>
    /// The jobs of the tool, run through the example caller over its stand-in workbench project
    /// </summary>
    public class EntryPointTests : IDisposable
    {
        /// <summary>
        /// Main calls Motor, and Motor calls both the data type and the tag table; these calls give
        /// the import order checked in the import test.
        /// </summary>
        private const string Plant =
            "<Project name='Plant'><Device name='PLC_1' cputype='TIA' subtype='CPU 1516'>" +
            "<Folder name='Program blocks'><Block name='Main' type='OB' language='SCL' calls='Motor'>Motor();</Block>" +
            "<Folder name='Motors'><Block name='Motor' type='FB' language='SCL' protected='true' calls='MotorData, Tags'>Run := TRUE;</Block></Folder></Folder>" +
            "<Folder name='PLC data types'><Block name='MotorData' type='UDT' language='UDT'>STRUCT END_STRUCT</Block></Folder>" +
            "<Folder name='PLC tags'><Block name='Tags' type='TT' language='TT'>Start : Bool</Block></Folder>" +
            "</Device></Project>";

        /// <summary>
        /// A project whose single device has no folders, used as the import target.
        /// </summary>
        private const string Empty = "<Project name='Other'><Device name='PLC_9' cputype='TIA' subtype='CPU 1511' /></Project>";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder and
        /// the zips written beside projects never meet those of another test.
        /// </summary>
        private readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private string WriteProject(string name, string content)
        {
            string _Path = Path.Combine(Folder, name);
            File.WriteAllText(_Path, content);
            return _Path;
        }

        /// <summary>
        /// Run the example program up to the given output line
        /// </summary>
        private static string Run(string input, string until, params string[] args)
        {
            // Disposing the run presses Ctrl+C and restores the console, so the output read up to
            // the given line is returned only after the program is stopped.
            using (ProgramRun _Run = new ProgramRun(input, args))
                return _Run.WaitFor(until);
        }

        private static string Export(string project, string input = "")
        {
            // One argument makes Program.Main take the export entry point; the input answers any
            // device prompt.
            return Run(input, "ST:Job_Done", project);
        }

        private static string Import(string project, string zip)
        {
            // Two arguments make Program.Main take the import entry point.
            return Run("", "ST:Job_Done", project, zip);
        }

        [Fact]
        public void ExportZipsEveryBlockAndTheCodeHierarchyBesideTheProject()
        {
            string _Output = Export(WriteProject("plant.xml", Plant));

            Assert.EndsWith("PI:Exported 100% of the code:255\nST:Job_Done\n", _Output);
            // The zip name joins the project file name and the device name: plant.xml with PLC_1
            // gives plant_PLC_1.zip in the same folder.
            string _Zip = Path.Combine(Folder, "plant_PLC_1.zip");
            Assert.Contains("ST:Export_Location\nI:" + _Zip + "\n", _Output);
            using (ZipArchive _Archive = ZipFile.OpenRead(_Zip))
            {
                // The exporter is expected to write one file per block, named after the block,
                // plus the hierarchy; the ordinal sort puts the upper-case block names before
                // codeHierarchy.xml.
                Assert.Equal(new[] { "Main.xml", "Motor.xml", "MotorData.xml", "Tags.xml", "codeHierarchy.xml" }, _Archive.Entries.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                string _Hierarchy = new StreamReader(_Archive.GetEntry("codeHierarchy.xml").Open()).ReadToEnd();
                AbstractedTreeDevice _Device = AbstractCodeHierarchy.FromCodeHierarchyString(_Hierarchy);
                // Children[0] is the Program blocks trunk, and Motors is its second child after
                // the Main leaf, so the hierarchy keeps the project's order.
                AbstractedTreeTrunk _Motors = (AbstractedTreeTrunk)((AbstractedTreeTrunk)_Device.Children[0]).Children[1];
                AbstractedTreeLeaf _Motor = (AbstractedTreeLeaf)_Motors.Children.Single();
                // The cputype TIA is expected in lower case in the hierarchy.
                Assert.Equal(new[] { "PLC_1", "Plant", "tia" }, new[] { _Device.DeviceName, _Device.Name, _Device.CPUType });
                Assert.Equal(new object[] { "Motors", "Motor", "FB", "SCL", true, "Motor.xml" }, new object[] { _Motors.Name, _Motor.Name, _Motor.Type, _Motor.Language, _Motor.IsProtected, _Motor.XmlFilename });
            }
        }

        [Fact]
        public void ImportAddsTheBlocksInTheirFoldersDataTypesAndTagsFirst()
        {
            Export(WriteProject("plant.xml", Plant));
            string _Other = WriteProject("other.xml", Empty);

            string _Output = Import(_Other, Path.Combine(Folder, "plant_PLC_1.zip"));

            // Lines ending in :255 carry counts such as "Imported 3 on 4"; each of the other lines
            // starts with PI:Imported followed by a block name, which splitting on spaces and
            // colons puts third.
            string[] _Imported = _Output.Split('\n').Where(l => l.StartsWith("PI:Imported ") && l.EndsWith(":255") == false).ToArray();
            // The order follows the number of callees: MotorData and Tags call nothing, Main calls
            // one block and Motor two, so Main is imported before the Motor it calls.
            Assert.Equal(new[] { "MotorData", "Tags", "Main", "Motor" }, _Imported.Select(l => l.Split(' ', ':')[2]));
            Assert.Contains("PI:Finished, imported 100% of the code:100\nST:Job_Done\n", _Output);
            XElement _Device = XDocument.Load(_Other).Root.Element("Device");
            // The importer built the Program blocks and Motors folders, which were missing from
            // the empty target device.
            XElement _Motor = _Device.Elements("Folder").Single(f => (string)f.Attribute("name") == "Program blocks").Element("Folder").Element("Block");
            Assert.Equal(new[] { "Motors", "Motor", "Run := TRUE;" }, new[] { (string)_Motor.Parent.Attribute("name"), (string)_Motor.Attribute("name"), _Motor.Value });
            // Each of the four blocks is added exactly once.
            Assert.Equal(4, _Device.Descendants("Block").Count());
        }

        [Fact]
        public void ImportRetriesThenDropsABlockThatCannotBeImported()
        {
            Export(WriteProject("plant.xml", Plant));
            string _Zip = Path.Combine(Folder, "plant_PLC_1.zip");
            // Motor.xml is replaced with text that is not XML, so neither the example resolver nor
            // XElement.Load in the example importer can read it.
            using (ZipArchive _Archive = ZipFile.Open(_Zip, ZipArchiveMode.Update))
            {
                _Archive.GetEntry("Motor.xml").Delete();
                using (StreamWriter _Writer = new StreamWriter(_Archive.CreateEntry("Motor.xml").Open()))
                    _Writer.Write("not a block");
            }
            string _Other = WriteProject("other.xml", Empty);

            string _Output = Import(_Other, _Zip);

            // More than one attempt line for Motor shows the retry; Motor is then dropped, and 3
            // of 4 blocks give 75%.
            Assert.True(_Output.Split('\n').Count(l => l == "I:Try to import Motor") > 1);
            Assert.Contains("PI:Imported 3 on 4:255", _Output);
            Assert.Contains("PI:Finished, imported 75% of the code:100", _Output);
            // The target project holds only the three blocks that were imported.
            Assert.Equal(new[] { "MotorData", "Tags", "Main" }, XDocument.Load(_Other).Descendants("Block").Select(b => (string)b.Attribute("name")));
        }

        [Fact]
        public void DeviceChoiceAsksAgainUntilAValidIndexIsTypedAndIsCancelledAtTheEndOfTheInput()
        {
            // A second device is appended, so the program must ask which device to export.
            string _Project = WriteProject("two.xml", Plant.Replace("</Project>", "<Device name='PLC_2' cputype='S7' subtype='CPU 315'><Folder name='Blocks'><Block name='Second' type='FC' language='STL'>NOP 0</Block></Folder></Device></Project>"));

            // The answers are 2, out of range for two devices, then a word that is not a number,
            // then 1, which selects PLC_2 since the indexes start at 0.
            string _Output = Export(_Project, "2\nfirst\n1\n");

            string _List = "SA:[\nPLC_1\nPLC_2\n]\n";
            // The device list is printed again after the out-of-range answer, and the
            // FormatException raised by the word is written as an I: line.
            Assert.StartsWith("ST:Project_Choice_Required\n" + _List + "I:Invalid project selected, please try again\n" + _List + "I:System.FormatException", _Output.Substring(_Output.IndexOf("ST:Project_Choice_Required")));
            Assert.Contains("PI:Exporting Unit Second:255", _Output);
            Assert.DoesNotContain("PI:Exporting Unit Main:255", _Output);
            Assert.True(File.Exists(Path.Combine(Folder, "two_PLC_2.zip")));

            // With only the invalid answer, the input ends, device selection fails with an error
            // line, and the run still ends with Job_Done.
            string _Cancelled = Export(_Project, "2\n");
            Assert.EndsWith("PI:Exportation finished:100\nST:Job_Done\n", _Cancelled);
            Assert.Contains("I:Invalid project selected, please try again\n" + _List + "PI:Error during device selection:255\n", _Cancelled);
            // Importing into the same two-device project with no input to choose a device ends at
            // 0% imported.
            Assert.Contains("PI:Finished, imported 0% of the code:100\nST:Job_Done\n", Import(_Project, Path.Combine(Folder, "two_PLC_2.zip")));
        }

        [Fact]
        public void OpennessdirAndAboutAnswerThenWaitForCtrlC()
        {
            // The example caller answers opennessdir with Not_Setup.
            using (ProgramRun _Run = new ProgramRun("", "opennessdir"))
                Assert.Equal("Not_Setup\n", _Run.WaitFor("\n"));

            using (ProgramRun _Run = new ProgramRun("", "about"))
            {
                Assert.Equal("(c) 2017-2018 Dramevio Automation Square, Import-Export tool\n", _Run.WaitFor("\n"));
                // After answering, the about command keeps running until Ctrl+C stops it.
                Thread.Sleep(200);
                Assert.True(_Run.Running);
                Assert.True(_Run.PressCtrlC());
            }
        }

        [Fact]
        public void RunLogBesideTheProjectGetsEachLineAtOnceAndIsClosedWithTheProject()
        {
            string _Project = WriteProject("plant.xml", Plant);
            ExampleImporter _Importer = new ExampleImporter();
            // SetProject, OpenProject and CloseProject are called directly here, without going
            // through an entry point.
            _Importer.SetProject(_Project);
            Assert.True(_Importer.OpenProject());

            // By the time the project is open, exactly one log file matching this pattern is in
            // the project's folder.
            string _Log = Directory.GetFiles(Folder, "Dramevio_Import_Export_*.txt").Single();
            // FileShare.ReadWrite allows reading while the log is still open for writing, and the
            // line must already be in the file at that point.
            using (StreamReader _Reader = new StreamReader(new FileStream(_Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("[OpenProject] OpenProject: Project openned", _Reader.ReadToEnd());

            Assert.True(_Importer.CloseProject());
            // File.ReadAllText shares the file only for reading, so this read also requires that
            // closing the project released the log file.
            Assert.EndsWith("[CloseProject] CloseProject: Project closed\n", File.ReadAllText(_Log));
            Assert.Contains("[SetProject] SetProject: this.APXXPath=" + _Project + "\n", File.ReadAllText(_Log));
        }

        [Fact]
        public void EntryPointsRefuseWrongArgumentsMissingFilesAndAZipWithoutBlocks()
        {
            string _Project = WriteProject("plant.xml", Plant);
            string _Missing = Path.Combine(Folder, "missing.xml");

            // Three arguments do not select import, so the export entry point refuses them and
            // then waits for Ctrl+C.
            using (ProgramRun _Run = new ProgramRun("", _Project, "a.zip", "b.zip"))
            {
                Assert.Equal("FE:Parameters are not provided as expected\n", _Run.WaitFor("FE:"));
                Assert.True(_Run.PressCtrlC());
            }
            // A missing file is refused by the export path with one argument and by the import
            // path with two.
            Assert.Equal("FE:Invalid file path: " + _Missing + "\n", Run("", "FE:", _Missing));
            Assert.Equal("FE:Invalid File path: " + _Missing + "\n", Run("", "FE:", _Project, _Missing));

            string _Content = Directory.CreateDirectory(Path.Combine(Folder, "content")).FullName;
            // A zip holding only a hierarchy with no blocks, and then a zip with nothing in it,
            // are both refused; the last assertion checks that the project file was left
            // unchanged.
            File.WriteAllText(Path.Combine(_Content, "codeHierarchy.xml"), AbstractCodeHierarchy.NewDevice("V15", "Plant", "PLC_1").ToCodeHierarchy());
            ZipFile.CreateFromDirectory(_Content, Path.Combine(Folder, "empty.zip"));
            Assert.EndsWith("FE:Cannot find any file to import\n", Run("", "FE:", _Project, Path.Combine(Folder, "empty.zip")));
            ZipFile.CreateFromDirectory(Directory.CreateDirectory(Path.Combine(Folder, "nothing")).FullName, Path.Combine(Folder, "nothing.zip"));
            Assert.EndsWith("FE:Cannot find any file to import\n", Run("", "FE:", _Project, Path.Combine(Folder, "nothing.zip")));
            Assert.Equal(Plant, File.ReadAllText(_Project));
        }

        [Fact]
        public void CustomerIDFileIsCopiedFromAParentFolderOfTheExecutable()
        {
            string _ExecutableFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The ID file is placed in the parent of the entry assembly's folder and is expected
            // to be copied beside the executable.
            string _Placed = Path.Combine(Path.GetDirectoryName(_ExecutableFolder), "SiemensTIAOpennessCustomerID.xml");
            string _Copy = Path.Combine(_ExecutableFolder, "SiemensTIAOpennessCustomerID.xml");

            // With no ID file in either place, the check fails.
            Assert.False(GenericDefaultEntryPoint.EnsurePresenceOfCustomerIDFile());
            File.WriteAllText(_Placed, "<CustomerID />");
            try
            {
                Assert.True(GenericDefaultEntryPoint.EnsurePresenceOfCustomerIDFile());
                Assert.Equal("<CustomerID />", File.ReadAllText(_Copy));
                File.Delete(_Placed);
                // Once copied, the copy beside the executable is enough, even after the parent's
                // file is gone.
                Assert.True(GenericDefaultEntryPoint.EnsurePresenceOfCustomerIDFile());
            }
            finally
            {
                File.Delete(_Placed);
                File.Delete(_Copy);
            }
        }

        /// <summary>
        /// A caller whose Openness setup folder does not name the program
        /// </summary>
        private class OtherSetupExporter : ExampleExporter
        {
            /// <summary>
            /// A fixed setup folder path; the workbench identifier derived from it is expected to
            /// be empty.
            /// </summary>
            protected override string GetOpennessSetupFolderImplementation()
            {
                return "/opt/Siemens/Automation/Portal V15/PublicAPI";
            }
        }

        [Fact]
        public void WorkbenchIdentifierIsEmptyWhenTheSetupFolderDoesNotNameTheProgram()
        {
            Assert.Equal("", new OtherSetupExporter().GetWorkbenchIdentifyingString());
        }
    }
}
