/*
 * Drives one export run from the command line. Main answers the built-in commands, or takes one
 * existing project path and hands it to ExportationProcess. That method opens the project, selects
 * a device, walks its folders and units into an abstract code tree, writes the tree descriptor and
 * zips the exporter's temp folder next to the project. Progress and errors go out through
 * OutputFormatter, and a shared abort flag set by Ctrl+C is checked between steps. Calls on the
 * exporter follow a fixed order: SetProject, OpenProject, ListDevices, SetDevice, then folder and
 * unit queries, then CloseProject.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GenericUnits.Utils;
using DramevioLib;
using GenericUnits.CodeHierarchy;
using System.IO.Compression;

namespace GenericUnits.CodeExporters
{
    public class DefaultEntryPoint : GenericDefaultEntryPoint
    {
        /// <summary>
        /// Static, so it would carry over from one run to the next; ExportationProcess clears it
        /// first, and later steps check it to skip work after a failure.
        /// </summary>
        private static bool StopDueToPrecedentError = false;


        /// <param name="args">
        /// args = {"opennessdir"} sends the path to the Opennes setup folder
        /// args = {"XML_SETUP_PATH"} export the code
        /// </param>
        public static void Main(string[] args, GenericExporter exporter)
        {
            HandleCTRLC();

            // Commands such as opennessdir are answered by HandleDefaultArgs; anything else must
            // be exactly one argument that names an existing project file.
            if( HandleDefaultArgs( args, exporter ) == false )
            {
                if( args == null || args.Length != 1 )
                {
                    OutputFormatter.OutputFatalError( "Parameters are not provided as expected" );
                    // Returns at once, skipping WaitUntilAbortRequest below.
                    return;
                }

                // A missing file is reported but, unlike a wrong argument count, still falls
                // through to the wait below.
                if( File.Exists( args[0] ) == false )
                    OutputFormatter.OutputFatalError( "Invalid file path: " + args[0] );
                else
                    ExportationProcess( exporter, args[0] );
            }

            //Avoid process death
            WaitUntilAbortRequest();
        }

        private static void ExportationProcess(GenericExporter exporter, string projectPath)
        {
            // Clears any earlier Ctrl+C so an abort only stops this run; SetProject throws when
            // the path is missing or a project is already open, and that exception is not caught
            // here.
            ResetAbortionState();
            StopDueToPrecedentError = false;

            exporter.SetProject( projectPath );
            // Exportation starting
            OutputFormatter.OutputLowlevelStep("Export_Started");
            OutputFormatter.OutputProgressIndication("Exportation starting...", 5);


            if( IsAbortRequested() )    // User ask to quit, don't do anything lengthy
                return;

            // On failure OpenProject has already reset the exporter, so the method returns without
            // calling CloseProject.
            if( exporter.OpenProject() == false )
            {
                OutputFormatter.OutputFatalError( "Cannot open the project at " + projectPath );
                return;
            }


            // A device is needed before any folder or unit query; on failure the export is
            // skipped, but the project is still closed below.
            if( SelectTheDevice( exporter ) == false )  // Fatal error occured, abort the exportation
            { 
                OutputFormatter.OutputProgressIndication("Error during device selection", 255);
                StopDueToPrecedentError = true;
            }


            int _ExportSuccessPercent = 0;
            // Short-circuits, so the export only runs when device selection succeeded; otherwise
            // _ExportSuccessPercent stays 0.
            if( StopDueToPrecedentError == false && ExportTheDevice( exporter, out _ExportSuccessPercent ) == false )
            {
                OutputFormatter.OutputFatalError("An error occured during the exportation of the device, the process will not produce any export file");
                OutputFormatter.OutputProgressIndication("Error during device exportation", 100);
                StopDueToPrecedentError = true;
            }

            // Exportation finished
            OutputFormatter.OutputLowlevelStep("Project_Closing");
            OutputFormatter.OutputProgressIndication("Closing the project...", 90);

            // On success CloseProject also closes the log file, so any later exporter call that
            // logs starts a new file.
            exporter.CloseProject();

            OutputFormatter.OutputProgressIndication("Exportation finished", 100);
            Thread.Sleep(2000);
            // The percent summary is only shown for a run with no fatal error and no abort.
            if (StopDueToPrecedentError == false && IsAbortRequested() == false)
                OutputFormatter.OutputProgressIndication("Exported " + _ExportSuccessPercent + "% of the code", 255);
            OutputFormatter.OutputLowlevelStep("Job_Done");
        }

        private static bool SelectTheDevice(GenericExporter exporter)
        {
            OutputFormatter.OutputLowlevelStep("Devices_Finding");
            OutputFormatter.OutputProgressIndication("Finding devices (may take a while)...", 10);

            // ListDevices returns null if listing threw, and that is handled here the same as a
            // project with no devices.
            string[] Devices = exporter.ListDevices();
            int DeviceNumber = 0;

            if( Devices == null || Devices.Length == 0 )
            {
                OutputFormatter.OutputFatalError("There is no device inside the project, cannot proceed with exportation");
                return false;
            }

            // With one device, index 0 is used without prompting; with several, the user picks
            // one, and -1 (cancel or abort) short-circuits SetDevice.
            if (Devices.Length > 1)
                DeviceNumber = ReadDeviceNumber(Devices);

            return DeviceNumber != -1 && exporter.SetDevice(DeviceNumber);
        }

        /// <summary>
        /// Recursive depth-first count: each leaf is one sub-unit, counted as exported when it
        /// carries an XML file name, and a trunk sums its children. Example: a trunk holding one
        /// exported leaf and a trunk of two unexported leaves gives 3 and 1.
        /// </summary>
        private static void CountExportSuccesses(AbstractedTreeElement element, out int subUnitsAmnt, out int exportedSubUnitsAmnt)
        {
            if( element is AbstractedTreeLeaf )
            {
                AbstractedTreeLeaf _Leaf = element as AbstractedTreeLeaf;
                subUnitsAmnt = 1;
                exportedSubUnitsAmnt = (string.IsNullOrEmpty(_Leaf.XmlFilename) ? 0 : 1);
                return;
            }

            // Any element that is not a leaf is treated as a trunk.
            AbstractedTreeTrunk _Branch = element as AbstractedTreeTrunk;
            subUnitsAmnt = 0;
            exportedSubUnitsAmnt = 0;

            foreach( var child in _Branch.Children )
            {
                int _SubUnitsAmnt = 0;
                int _ExportedSubUnitsAmnt = 0;

                CountExportSuccesses( child, out _SubUnitsAmnt, out _ExportedSubUnitsAmnt );
                subUnitsAmnt += _SubUnitsAmnt;
                exportedSubUnitsAmnt += _ExportedSubUnitsAmnt;
            }
        }


        /// <param name="PercentSuccess">Will put in it a number (from 0~100) of the code that have been well exported</param>
        /// <returns>False means "a fatal error occured, the process should stop now"</returns>
        private static bool ExportTheDevice(GenericExporter exporter, out int PercentSuccess)
        {
            // Retrieve device informations
            string _ProjectName = exporter.GetProjectName();
            string _DeviceName = exporter.GetDeviceName();
            // Lowercased name of the CPUType value, which is UNKNOW when the query failed.
            string _DeviceTemplate = exporter.GetDeviceCPUType().ToString().ToLower();
            string _Identifier = exporter.GetWorkbenchIdentifyingString();
            PercentSuccess = 0;

            // Generate the Code Hierarchy
            AbstractedTreeDevice _CodeTree = AbstractCodeHierarchy.NewDevice(
                _Identifier,                //Identifier
                _ProjectName,
                _DeviceName,
                _DeviceTemplate,
                null
            );

            // Held in a trunk variable because ExportFolders takes the folder by ref as
            // AbstractedTreeTrunk.
            AbstractedTreeTrunk _RootFolder = _CodeTree;

            // Export all user's program
            OutputFormatter.OutputProgressIndication("Exporting device's code...", 20);
            // The folder walk fills the 20 to 80 part of the progress range. If it returns false
            // (root without subfolders, or a folder failed) or an abort was requested, no
            // descriptor or zip is written, and the method still returns true with PercentSuccess
            // at 0.
            if (ExportFolders( ref exporter, exporter.GetRootFolder(), ref _RootFolder, 20, 80 ) == false || IsAbortRequested())
            {
                return true;
            }

            // Generate output files
            try
            {
                // A descriptor failure is reported but is not fatal; the zip is still produced
                // without it.
                OutputFormatter.OutputProgressIndication("Generating Code Hierarchy descriptor...", 85);
                string _CodeHierarchyContent = _CodeTree.ToCodeHierarchy();
                // Written into the temp folder so it lands in the archive; GetUniqFilePath renames
                // units that would take this name.
                File.WriteAllText(exporter.TempFolderPath + Path.DirectorySeparatorChar + "codeHierarchy.xml", _CodeHierarchyContent);
            }
            catch(Exception Except)
            {
                OutputFormatter.OutputException(Except);
                OutputFormatter.OutputProgressIndication("Failed to generate the Code Hierarchy descriptor", 255);
            }

            OutputFormatter.OutputProgressIndication("Generating final export", 90);
            try
            {
                string _ProjectNameWithoutExtension = Path.GetFileNameWithoutExtension(exporter.ProjectSourcePath);
                // Named after the project file and device, e.g. Line.prj with device Cpu1 gives
                // Line_Cpu1.zip, passed through UniqAndValidFileName within the project's folder.
                string _ZipFileName = FolderAndFilesUtils.UniqAndValidFileName(Path.GetDirectoryName(exporter.ProjectSourcePath), _ProjectNameWithoutExtension + "_" + _DeviceName + ".zip");
                // includeBaseDirectory false puts the temp folder's files at the root of the
                // archive.
                ZipFile.CreateFromDirectory(exporter.TempFolderPath, _ZipFileName, CompressionLevel.Fastest, false);

                OutputFormatter.OutputLowlevelStep("Export_Location");
                OutputFormatter.OutputInformation(_ZipFileName);
            }
            catch (Exception ex)
            {
                OutputFormatter.OutputException(ex);
                OutputFormatter.OutputFatalError("Failed to generate the final export file");
                // Only a failure to create the archive makes this method report a fatal error.
                return false;
            }

            
            // Output log
            int _SubUnitsAmnt = 0, _ExportedSubUnitsAmnt = 0;
            CountExportSuccesses( _CodeTree, out _SubUnitsAmnt, out _ExportedSubUnitsAmnt );
            // Integer division rounds down: 7 exported out of 9 gives 700 / 9 = 77; a tree with no
            // units gives 0 instead of dividing by zero.
            PercentSuccess = (_SubUnitsAmnt == 0 ? 0 : _ExportedSubUnitsAmnt * 100 / _SubUnitsAmnt);
            PercentSuccess = (PercentSuccess > 100 ? 100 : PercentSuccess);
            return true;
        }



        /// <param name="parentFolder">Where to search for sub-folders</param>
        /// <param name="abstractFolder">Where to create new sub-folders in the node</param>
        /// <param name="progressMin">Included</param>
        /// <param name="progressMax">Excluded</param>
        protected static bool ExportFolders( ref GenericExporter exporter, ExporterFolder parentFolder, ref AbstractedTreeTrunk abstractFolder, byte progressMin, byte progressMax )
        {
            // An abort counts as success here; the caller checks the abort flag itself.
            if (IsAbortRequested())
                return true;

            ExporterFolder[] Folders = null;

            // An enumeration failure is reported and then handled like a folder without
            // subfolders.
            try { Folders = exporter.EnumerateFolders(parentFolder); }
            catch(Exception Exc)    { OutputFormatter.OutputException(Exc); }

            // Marks this folder's range as done; returning false is what the bottom folders of the
            // walk return, and recursive callers ignore it.
            if (Folders == null || Folders.Length == 0)
            {
                OutputFormatter.OutputProgressIndication("Exported content of " + parentFolder.Name, progressMax);
                return false; //that folder was root or might not be a valid folder
            }

            // Splits the range between subfolders, truncating: 20 to 80 with 3 folders gives 20
            // each (20-40, 40-60, 60-80); with 7 folders the step is 8 and the last slice ends at
            // 76.
            byte ProgressIncrease = 0;
            if (Folders.Length != 0)
                ProgressIncrease = (byte)((progressMax - progressMin) / Folders.Length);

            for (int _FolderIndex = 0; _FolderIndex < Folders.Length && IsAbortRequested() == false; _FolderIndex++)
            {
                OutputFormatter.OutputProgressIndication("Exporting content of folder " + Folders[_FolderIndex], 255);
                try
                {
                    // Each workbench folder becomes a branch named by its ExporterFolder name,
                    // created before its units are read.
                    AbstractedTreeTrunk _NewAbstractFolder = abstractFolder.CreateBranch(Folders[_FolderIndex].ToString());	

                    //Get all POUs in folder
                    ExporterPOU[] ExportableUnits = null;
                    try { ExportableUnits = exporter.EnumeratePOUs(Folders[_FolderIndex]); }
                    catch (Exception Exc) { OutputFormatter.OutputException(Exc); }

                    if (ExportableUnits != null)
                    {
                        for (int _UnitIndex = 0; _UnitIndex < ExportableUnits.Length && IsAbortRequested() == false; _UnitIndex++)
                        {
                            OutputFormatter.OutputProgressIndication("Exporting Unit " + ExportableUnits[_UnitIndex], 255);
                            string _POUName = null;
                            UnitType _POUType = UnitType.UNKNOWN;
                            UnitLanguage _POULangage = UnitLanguage.UNKNOWN;
                            bool _POUIsProtected = false;
                            string _POUXMLFilename = null;
                            string _POUSCLFilename = null;
                            bool _POUExportationStatus = false;

                            try
                            {
                                _POUExportationStatus = exporter.ExportPOU(ExportableUnits[_UnitIndex], out _POUName, out _POUType, out _POULangage, out _POUIsProtected, out _POUXMLFilename, out _POUSCLFilename);
                            }
                            catch(Exception Exce)    { OutputFormatter.OutputException(Exce); }

                            // A unit enters the tree only with a name and a known type and
                            // language; ExportPOU's catch sets both to UNKNOWN, so units whose
                            // export threw are left out.
                            if (string.IsNullOrEmpty(_POUName) == false && _POUType != UnitType.UNKNOWN && _POULangage != UnitLanguage.UNKNOWN)
                            {
                                try
                                {
                                    // A failed export still adds a leaf, but without file names,
                                    // so CountExportSuccesses counts it as not exported.
                                    AbstractedTreeLeaf _Leaf = new AbstractedTreeLeaf(
                                        _POUName,                       //Name
                                        _POULangage.ToString(),         //Language
                                        _POUType.ToString(),            //Type
                                        _POUIsProtected,                //Protected/encrypted
                                        _POUExportationStatus ? _POUXMLFilename : null,        //XmlFilename
                                        _POUExportationStatus ? _POUSCLFilename : null );      //sclFilename
                                    _NewAbstractFolder.AddChild(_Leaf);
                                }
                                catch(Exception Exce)   { OutputFormatter.OutputException(Exce); }
                            }
                        }

                        // Recursion hands the subfolder its slice of this range; its result is
                        // ignored, and it only runs when listing the units did not throw.
                        ExportFolders( ref exporter, Folders[_FolderIndex], ref _NewAbstractFolder, (byte)(progressMin + ProgressIncrease * _FolderIndex), (byte)(progressMin + ProgressIncrease * (_FolderIndex + 1)) );
                    } // end of folders treating

                } catch( Exception _Except )
                {
                    OutputFormatter.OutputException( _Except );
                    // Any other exception while handling a folder, for example from CreateBranch,
                    // skips the remaining folders at this level and returns false.
                    return false;
                }

            } //end of folders loops

            // Also reached when an abort breaks the loop.
            return true;
        }
    }
}
