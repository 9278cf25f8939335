/*
 * Adds the export side of a workbench bridge on top of GenericCodeProcessor. Each public method
 * checks that a project or device is selected, calls a protected abstract Implementation method,
 * logs the call, and turns implementation exceptions into fallback values instead of letting them
 * stop the export. Missing state or a null argument throws InvalidOperationException instead.
 * Folders and units travel as ExporterFolder and ExporterPOU objects, and their opaque components
 * are passed back to the implementations. Device queries and folder and unit listing need
 * OpenProject and SetDevice first.
 */
using GenericUnits.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using GenericUnits.CodeHierarchy;

namespace GenericUnits.CodeExporters
{
	public abstract class GenericExporter : GenericCodeProcessor
	{
		#region PUBLIC INTERFACE
        public string GetProjectName()
		{
            // Only the missing-project case throws; a failing implementation yields null after
            // being reported and logged.
            if (ProjectInstance == null)
            {
                Log.AppendLine("GetProjectName (e): No project selected, cannot get name", "GetProjectName");
                throw new InvalidOperationException("Cannot retrieve the project name from an invalid project instance");
            }

            try { return GetProjectNameImplementation(ProjectInstance); }
            catch (Exception _Except)
            {
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("GetProjectName (e): " + _Except.ToString(), "GetProjectName");
                return null;
            }
        }

        public string GetDeviceName()
        {
            if (DeviceInstance == null)
            {
                Log.AppendLine("GetDeviceName (e): No Device selected, cannot get name", "GetDeviceName");
                throw new InvalidOperationException("Cannot retrieve the device name from an invalid device instance");
            }

            try { return GetDeviceNameImplementation(DeviceInstance); }
            catch (Exception _Except)
            {
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("GetDeviceName (e): " + _Except.ToString(), "GetDeviceName");
                return null;
            }
        }

        public string GetDeviceSubtype()
        {
            if (DeviceInstance == null)
            {
                Log.AppendLine("GetDeviceSubtype (e): No Device selected, cannot get SubType", "GetDeviceSubtype");
                throw new InvalidOperationException("Cannot retrieve the device subtype from an invalid device instance");
            }

            try { return GetDeviceSubtypeImplementation(DeviceInstance); }
            catch (Exception _Except)
            {
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("GetDeviceSubtype (e): " + _Except.ToString(), "GetDeviceSubtype");
                return null;
            }
        }

        public CPUType GetDeviceCPUType()
        {
            if (DeviceInstance == null)
            {
                Log.AppendLine("GetDeviceCPUType (e): No Device selected, cannot get CPU Type", "GetDeviceCPUType");
                throw new InvalidOperationException("Cannot retrieve the device CPU type from an invalid device instance");
            }

            // UNKNOW is the fallback, and DefaultEntryPoint lowercases it into the device template
            // string.
            try { return GetDeviceCPUTypeImplementation(DeviceInstance); }
            catch (Exception _Except)
            {
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("GetDeviceCPUType (e): " + _Except.ToString(), "GetDeviceCPUType");
                return CPUType.UNKNOW;
            }
        }

        public string GetWorkbenchIdentifyingString()
        {
            // No project check here, so this also works before OpenProject; the base
            // implementation ignores projectInstance and reads the setup folder.
            try { return GetWorkbenchIdentifyingStringImplementation(ProjectInstance); }
            catch (Exception _Except)
            {
                OutputFormatter.OutputException(_Except);
                Log.AppendLine("GetWorkbenchIdentifyingStringImplementation (e): " + _Except.ToString(), "GetWorkbenchIdentifyingString");
                return "Unknown (error)";
            }
        }

        /// <summary>
        /// The Dramevio-Exporter will output a default structure as:
        /// - Device/CPU name root folder
        /// - program unit folder
        /// - hardware configuration file part
        /// 
        /// This method can change that structure, should be called after @see OpenProject and @see SetDevice
        /// </summary>
        public virtual ExporterFolder GetRootFolder()
        {
            // The selected device's component is the root of the folder walk; if GetDeviceName
            // returns null or no device is set, the ExporterFolder constructor throws.
            return new ExporterFolder(GetDeviceName(), DeviceInstance);
        }

        /// <summary>
        /// The method to get folders and sub folders must be implemented to return a type of folder brielly know to the Bridge, if the folders is not listed by this Bridge (e.g. a Library folder) then this method must return null.
        /// @see GetRootFolder for the default structure and @see SetDevice for the target of this method
        /// </summary>
        public virtual ExporterFolder[] EnumerateFolders(ExporterFolder parent)
        {
            if (parent == null)
            {
                Log.AppendLine("EnumerateFolders (e): No parent provided", "EnumerateFolders");
                throw new InvalidOperationException("Parent parameter cannot be null");
            }

            List<ExporterFolder> Result = new List<ExporterFolder>();
            // Each key becomes a folder's display name and its value the component passed to later
            // calls; the result follows the dictionary's enumeration order.
            Dictionary<string, object> _Folders = EnumerateFoldersImplementation(parent.WorkbenchStandardComponent);
            foreach(var f in _Folders.Keys)
            {
                Result.Add(new ExporterFolder(f, _Folders[f]));
                Log.AppendLine("EnumerateFolders: From " + parent.Name + ", got folder=" + f, "EnumerateFolders");
            }
            return Result.ToArray();
        }

        public virtual ExporterPOU[] EnumeratePOUs(ExporterFolder parent)
        {
            if (parent == null)
            {
                Log.AppendLine("EnumeratePOUs (e): No parent provided", "EnumeratePOUs");
                throw new InvalidOperationException("Parent parameter cannot be null");
            }

            List<ExporterPOU> Result = new List<ExporterPOU>();
            Dictionary<string, object> _POUs = EnumerateExportablePOUImplementation(parent.WorkbenchStandardComponent);
            foreach (var _POU in _POUs.Keys)
            {
                // The parent folder's component is stored with each unit, so
                // ExportPOUImplementation receives the folder the unit came from.
                Result.Add(new ExporterPOU(_POU, _POUs[_POU], parent.WorkbenchStandardComponent));
                Log.AppendLine("EnumeratePOUs: From " + parent.Name + ", got POU=" + _POU, "EnumeratePOUs");
            }
            return Result.ToArray();
        }

        public virtual bool ExportPOU(ExporterPOU POUEntity, out string POUName, out UnitType POUType, out UnitLanguage POULangage, out bool POUProtected, out string POUXMLFile, out string POUSCLFile)
        {
            if (POUEntity == null)
            {
                Log.AppendLine("ExportPOU (e): No POUEntity provided", "ExportPOU");
                throw new InvalidOperationException("POUEntity parameter cannot be null");
            }

            try
            {
                Log.AppendLine("ExportPOU: Exporting " + POUEntity.Name, "ExportPOU");
                // Files are written into TempFolderPath, whose content becomes the zip; the unit's
                // name, type, language, protection and file names come back through the out
                // parameters.
                return ExportPOUImplementation(POUEntity.WorkbenchStandardComponent, POUEntity.WorkbenchStandardComponentParent, TempFolderPath, out POUName, out POUType, out POULangage, out POUProtected, out POUXMLFile, out POUSCLFile);
            }
            catch (Exception Except)
            {
                // On failure the name is kept, but type and language are UNKNOWN and both file
                // names are null, so DefaultEntryPoint adds no leaf for this unit.
                Log.AppendLine("ExportPOU (e): " + Except.ToString(), "ExportPOU");
                POUName = POUEntity.Name;
                POUType = UnitType.UNKNOWN;
                POULangage = UnitLanguage.UNKNOWN;
                POUProtected = false;
                POUXMLFile = null;
                POUSCLFile = null;
                return false;
            }
        }
        #endregion


        #region VIRTUALS
        /// @see GetProjectName
        protected abstract string GetProjectNameImplementation(object projectInstance);

        /// @see GetDeviceName
        protected abstract string GetDeviceNameImplementation(object deviceInstance);

        /// @see GetDeviceSubtype
        protected abstract string GetDeviceSubtypeImplementation(object deviceInstance);

        /// @see GetDeviceCPUType
        protected abstract CPUType GetDeviceCPUTypeImplementation(object deviceInstance);

        /// @see EnumerateFolders
        protected abstract Dictionary<string, object> EnumerateFoldersImplementation(object unknowKindParentFolder);    //key is name of generated folder

        /// @see EnumeratePOUs
        protected abstract Dictionary<string, object> EnumerateExportablePOUImplementation(object unknowKindParentFolder);    //key is name of the POU

        /// @see ExportPOU
        protected abstract bool ExportPOUImplementation(object POUEntity, object POUParent, string targetFolder, out string POUName, out UnitType POUType, out UnitLanguage POULangage, out bool POUProtected, out string POUXMLFile, out string POUSCLFile);
        #endregion
    }
}
