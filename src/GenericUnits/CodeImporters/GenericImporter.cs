namespace GenericUnits.CodeImporters {
    using System;
    using Utils;

    public abstract class GenericImporter : GenericCodeProcessor {
        // File Structure root folders of the API
        private object CodeRootFolder;
        private object TagTablesRootFolder;
        private object UDTRootFolder;

        public GenericImporter() : base() {
            Initialize();
        }

        /// <summary>
        /// Abstract method to implement in the API specific code. It should retrieve the CodeRootFolder object
        /// </summary>
        /// <param name="deviceInstance">The device instance</param>
        /// <returns>The code root folder object</returns>
        protected abstract object GetCodeRootFolderImplementation(Object deviceInstance);

        /// <summary>
        /// Abstract method to implement in the API specific code. It should retrieve the TagTablesRootFolder object
        /// </summary>
        /// <param name="deviceInstance">The device instance</param>
        /// <returns>The code root folder object</returns>
        protected abstract object GetTagTablesRootFolderImplementation(Object deviceInstance);

        /// <summary>
        /// Abstract method to implement in the API specific code. It should retrieve the UDTRootFolder object
        /// </summary>
        /// <param name="deviceInstance">The device instance</param>
        /// <returns>The code root folder object</returns>
        protected abstract object GetUDTRootFolderImplementation(Object deviceInstance);

        /// <summary>
        /// Abstract method which should be implemented for the actual import of the selected pou file (supposed to be imported) and with the given hierarchy
        /// Should be called by the Import method and not directly
        /// Take a look at Import for a direct usage
        /// </summary>
        /// <param name="rootFolder">The root folder which should receive the POU</param>
        /// <param name="foldersHierarchy">The POU virtual location</param>
        /// <param name="xmlFilePath">The POU XML file path</param>
        /// <param name="sclFilePath">Optional POU SCL file path, set it to null if there is none</param>
        public abstract bool ImportImplementation(Object rootFolder, String[] foldersHierarchy, String xmlFilePath, String sclFilePath = null);

        protected override void Initialize() {
            base.Initialize();
            CodeRootFolder = null;
            TagTablesRootFolder = null;
            UDTRootFolder = null;
        }

        public override bool SetDevice(int position) {
            if(base.SetDevice(position)) {
                // Initializing root folder objects
                try {
                    CodeRootFolder = GetCodeRootFolderImplementation(DeviceInstance);
                    TagTablesRootFolder = GetTagTablesRootFolderImplementation(DeviceInstance);
                    UDTRootFolder = GetUDTRootFolderImplementation(DeviceInstance);
                } catch(Exception e) {
                    OutputFormatter.OutputException(e);
                    Log.AppendLine("SetDevice (e): " + e.ToString(), "SetDevice");
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Import a given POU inside the project (this uses POU type to selection appropriate destination folder)
        /// </summary>
        /// <param name="pou">The POU to be imported</param>
        public virtual bool Import(ResolverPOU pou) {
            Log.AppendLine("Import " + pou.POUName, "Import");
            return Import(pou.POUType, pou.POUVirtualLocation, pou.POUFilePath, pou.POUSclFilePath);
        }

        /// <summary>
        /// Import a given POU inside the project (this uses POU type to selection appropriate destination folder)
        /// </summary>
        /// <param name="type">The POU data/code type</param>
        /// <param name="foldersHierarchy">The POU location/hierarchy</param>
        /// <param name="xmlFilePath">The exported POU XML file path</param>
        /// <param name="sclFilePath">The exported POU SCL file path (optional)</param>
        public virtual bool Import(UnitType type, String[] foldersHierarchy, String xmlFilePath, String sclFilePath = null) {
            if(foldersHierarchy == null || String.IsNullOrEmpty(xmlFilePath)) {
                throw new InvalidOperationException("Neither holdersHierarchy nor xmlFilePath can be null");
            }
            Object destinationFolder = null;
            switch(type) {
                case UnitType.UDT:
                destinationFolder = UDTRootFolder;
                break;
                case UnitType.TT:
                destinationFolder = TagTablesRootFolder;
                break;
                default:
                destinationFolder = CodeRootFolder;
                break;
            }
            bool ret;
            if(destinationFolder != null) {
                try {
                    ret = ImportImplementation(destinationFolder, foldersHierarchy, xmlFilePath, sclFilePath);
                } catch(Exception e) {
                    OutputFormatter.OutputException(e);
                    Log.AppendLine("Import (e): " + e.ToString(), "Import");
                    ret = false;
                }
            } else {
                OutputFormatter.OutputInformation("No valid root folders for POU datatype " + type.ToString() + " have been provided by the importer");
                Log.AppendLine("Import (e): Failed to find a root folder for the POU datatype " + type.ToString() + " (POU file name is " + xmlFilePath + ")", "Import");
                return false;
            }
            return ret;
        }
    }
}
