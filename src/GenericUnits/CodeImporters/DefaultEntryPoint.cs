namespace GenericUnits.CodeImporters {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Diagnostics;
    using Utils;
    using CodeHierarchy;

    public class DefaultEntryPoint : GenericDefaultEntryPoint {
        /// <summary>
        /// Select the device of the project which should be targeted for the case where is is more than one device in the project
        /// </summary>
        /// <param name="importer">The generic Importer</param>
        private static bool SelectTheDevice(GenericImporter importer) {
            OutputFormatter.OutputLowlevelStep("Devices_Finding");
            OutputFormatter.OutputProgressIndication("Finding devices (may take a while)...", 10);
            String[] devices = importer.ListDevices();
            int deviceNumber = 0;
            // A null or empty list is fatal. With exactly one device, index 0 is used without
            // asking.
            if(devices == null || devices.Length == 0) {
                OutputFormatter.OutputFatalError("There is no device inside the project, cannot proceed with exportation");
                return false;
            } else if(devices.Length > 1) {
                deviceNumber = ReadDeviceNumber(devices);
            }
            // -1 from ReadDeviceNumber means no selection, and SetDevice is then not called.
            return deviceNumber != -1 && importer.SetDevice(deviceNumber);
        }

        /// <summary>
        /// Return the virtual location of a leaf inside the abstracted tree (i.e. the names of the elements from the device down to the leaf)
        /// </summary>
        /// <param name="leaf">The leaf which correspond to a POU file</param>
        private static String[] GetVirtualLoc(AbstractedTreeLeaf leaf) {
            AbstractedTreeElement parent = leaf;
            List<String> foldersHierarchy = new List<string>();
            // The walk stops below the device, so its name is excluded while the leaf's own name
            // is kept. Insert(0) puts the root first: Device > A > B > Leaf gives
            // ["A","B","Leaf"].
            while(parent != null && !(parent is AbstractedTreeDevice)) {
                foldersHierarchy.Insert(0, parent.Name);
                parent = parent.Parent;
            }
            return foldersHierarchy.ToArray();
        }

        /// <summary>
        /// Guess the type of the POU upon its name
        /// </summary>
        /// <param name="leaf">The leaf of the abstracted tree which correspond to the POU file</param>
        private static UnitType GetStandardUnitType(AbstractedTreeLeaf leaf) {
            // The default rule is to use the node name as the unit type
            if(String.IsNullOrEmpty(leaf.Type)) {
                return UnitType.UNKNOWN;
            }
            foreach(UnitType type in Enum.GetValues(typeof(UnitType))) {
                // Case-insensitive match against the enum names. A type with no match falls
                // through to UNKNOWN.
                if(type.ToString().ToLower().Equals(leaf.Type.ToLower())) {
                    return type;
                }
            }
            return UnitType.UNKNOWN;
        }

        /// <summary>
        /// Tell whether the given file path resolves to a location inside the given base folder
        /// </summary>
        /// <param name="baseFilePath">The base folder</param>
        /// <param name="filePath">The file path to check</param>
        private static bool IsInsideFolder(String baseFilePath, String filePath) {
            try {
                // A trailing separator is appended so a sibling such as "C:\tmp\xy" does not match
                // base "C:\tmp\x". GetFullPath resolves ".." segments, so names that climb out of
                // the base are rejected. Any path error counts as outside.
                String baseFull = Path.GetFullPath(baseFilePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                String fileFull = Path.GetFullPath(filePath);
                return fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            } catch(Exception) {
                return false;
            }
        }

        /// <summary>
        /// Parse the code hierarchy to collect all the POU files inside the abstracted tree for further
        /// resolution
        /// </summary>
        /// <param name="codeHierarchy">The abstracted tree</param>
        /// <param name="resolver">The resolver instance</param>
        /// <param name="baseFilePath">The root path where the files of the ZIP are available</param>
        private static void DoTheCollectionForResolution(AbstractedTreeTrunk codeHierarchy, ref GenericResolver resolver, String baseFilePath) {
            foreach(AbstractedTreeElement x in codeHierarchy.Children) {
                if(x is AbstractedTreeTrunk) {
                    DoTheCollectionForResolution(x as AbstractedTreeTrunk, ref resolver, baseFilePath);
                } else {
                    AbstractedTreeLeaf leaf = (AbstractedTreeLeaf)x;
                    String fullPathFile = (baseFilePath + Path.DirectorySeparatorChar) + leaf.XmlFilename;
                    String fullSclPathFile = String.IsNullOrEmpty(leaf.SclFilename) ? null : (baseFilePath + Path.DirectorySeparatorChar) + leaf.SclFilename;
                    String[] virtualLocation = GetVirtualLoc(leaf);
                    UnitType type = GetStandardUnitType(leaf);

                    if(fullPathFile != null && IsInsideFolder(baseFilePath, fullPathFile) && File.Exists(fullPathFile)) {
                        // A missing or out-of-base SCL file only drops the SCL part, and the POU
                        // is still collected. A missing main XML file skips the leaf entirely.
                        if(fullSclPathFile != null && (!IsInsideFolder(baseFilePath, fullSclPathFile) || !File.Exists(fullSclPathFile))) {
                            OutputFormatter.OutputInformation("Cannot find the file " + fullSclPathFile + " for resolution (will not be submitted)");
                            fullSclPathFile = null;
                        }
                        resolver.Collect(fullPathFile, virtualLocation, leaf.Name, type, fullSclPathFile);
                    } else {
                        OutputFormatter.OutputInformation("Cannot find the file " + fullPathFile + " for resolution");
                    }
                }
            }
        }

        /// <summary>
        /// Process the entire importation of the given files in ZIP
        /// </summary>
        protected static void ImportationProcess(String APXXPath, String ZIPPath, GenericImporter importer, GenericResolver resolver = null) {
            // Clears any abort left from an earlier run so it does not stop this one.
            ResetAbortionState();

            OutputFormatter.OutputProgressIndication("Importation starting...", 2);
            // Extracting ZIP
            try {
                ZipFile.ExtractToDirectory(ZIPPath, importer.TempFolderPath);
            } catch(Exception e) {
                OutputFormatter.OutputException(e);
                OutputFormatter.OutputFatalError("Cannot extract the ZIP file to import its content");
                return;
            }
            // Getting the abstracted tree (i.e. file hierarchy)
            AbstractedTreeDevice codeHierarchy = AbstractCodeHierarchy.FromCodeHierarchy(importer.TempFolderPath + Path.DirectorySeparatorChar + "codeHierarchy.xml");
            // Null means the hierarchy could not be read; that error was already reported while
            // loading.
            if(codeHierarchy == null || codeHierarchy.Children.Count == 0) {
                OutputFormatter.OutputFatalError("Cannot find any file to import");
                return;
            }
            if(resolver == null) {
                resolver = new DefaultResolver();
            }
            OutputFormatter.OutputProgressIndication("Running the Workbench API", 5);
            importer.SetProject(APXXPath);
            // Checked before opening the project, so an abort here leaves nothing to close.
            if(IsAbortRequested()) {
                return; // Abortion has been requested, simply return
            }
            if(!importer.OpenProject()) {
                OutputFormatter.OutputFatalError("Cannot open the project at " + APXXPath);
                return;
            }
            OutputFormatter.OutputProgressIndication("Project Opened", 10);
            int percentOfImportedFiles = 0;
            // If no device is selected, nothing is imported, but the project is still closed and
            // 0% is reported.
            if(SelectTheDevice(importer)) {
                OutputFormatter.OutputProgressIndication("Device selected, resolving the POUs", 12);

                DoTheCollectionForResolution(codeHierarchy, ref resolver, importer.TempFolderPath);
                resolver.Resolve();

                OutputFormatter.OutputProgressIndication("Resolved " + resolver.Collected.Count + " POUs", 15);

                OutputFormatter.OutputProgressIndication("Importing POUs...", 0xff);
                ResolverPOUList pous = resolver.GetResolvedPOUsList();
                int imported = 0;
                int importProgress = 15;
                foreach(ResolverPOU pou in pous) {
                    if(IsAbortRequested()) {
                        break; // Abortion has been requested, break the import loop
                    }
                    OutputFormatter.OutputInformation("Try to import " + pou.POUName);
                    if(importer.Import(pou)) {
                        pous.SucessfullyHandled(pou);
                        imported++;
                        // Integer division: with 10 collected POUs each success adds 7, so all
                        // succeeding ends at 85. Above 75 POUs the step is 0 and progress stays at
                        // 15.
                        importProgress += (75 / resolver.Collected.Count);
                        OutputFormatter.OutputProgressIndication("Imported " + pou.POUName, (byte)importProgress);
                    } else {
                        pous.FailedToHandle(pou);
                    }
                }
                OutputFormatter.OutputProgressIndication("Imported " + imported + " on " + resolver.Collected.Count, 0xff);
                Thread.Sleep(2000);
                // Truncated percentage over the collected count, e.g. 7 of 9 gives 77. The zero
                // check avoids division by zero.
                percentOfImportedFiles = resolver.Collected.Count == 0 ? 0 : imported * 100 / resolver.Collected.Count;
            } // End of importation
            OutputFormatter.OutputLowlevelStep("Project_Closing");
            OutputFormatter.OutputProgressIndication("Closing the project...", 90);
            importer.CloseProject();
            OutputFormatter.OutputLowlevelStep("Import_Location");
            OutputFormatter.OutputInformation(APXXPath);
            OutputFormatter.OutputProgressIndication("Finished, imported " + percentOfImportedFiles + "% of the code", 100);

            OutputFormatter.OutputLowlevelStep("Job_Done");
        }

        /// <summary>
        /// Entry point of the generic importer
        /// </summary>
        public static void Main(String[] args, GenericImporter importer, GenericResolver resolver = null) {
            NoCrashReportOnFailure();
            HandleCTRLC();

            // When the default handler accepts the arguments, it has dealt with them and no import
            // runs.
            if(!HandleDefaultArgs(args, importer)) {
                // Exactly two arguments are expected: the project path, then the ZIP path.
                if(args == null || args.Length != 2) {
                    OutputFormatter.OutputFatalError("Parameters are not provided as expected");
                    return;
                }

                if(!File.Exists(args[0])) {
                    OutputFormatter.OutputFatalError("Invalid file path: " + args[0]);
                } else if(!File.Exists(args[1])) {
                    OutputFormatter.OutputFatalError("Invalid File path: " + args[1]);
                } else {
                    ImportationProcess(args[0], args[1], importer, resolver);
                }
                // Reached after an import or after a bad path, so the process always stays up
                // until an abort is requested.
                WaitUntilAbortRequest();
            }
        }
    }
}
