// The library's example caller over a stand-in workbench (see ExampleProject.cs): not a part of GenericUnits
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GenericUnits;
using GenericUnits.CodeExporters;

namespace Example
{
    /// <summary>
    /// Adapts GenericExporter to a project kept as one XML document: the project instance is the
    /// loaded XDocument, devices and folders are XElements, and each Block element is one exported
    /// unit. Folder and block enumeration return dictionaries keyed by the name attribute whose
    /// values are the elements themselves, which later calls cast back to XElement. Exporting a
    /// block saves its element to its own file and reports its metadata from the block's
    /// attributes.
    /// </summary>
    public class ExampleExporter : GenericExporter
    {
        protected override object OpenProjectImplementation(string ProjectPath)
        {
            return XDocument.Load(ProjectPath);
        }

        protected override bool CloseProjectImplementation(object projectInstance)
        {
            return true;    // Nothing changed, nothing to save
        }

        protected override string[] ListDevicesImplementation(object projectInstance)
        {
            return ExampleProject.ListDevices(projectInstance);
        }

        protected override object GetDeviceImplementation(string name, int position, object projectInstance)
        {
            // The name is ignored, so the device is found by its position among the Device
            // elements alone.
            return ExampleProject.GetDevice(projectInstance, position);
        }

        protected override string GetOpennessSetupFolderImplementation()
        {
            return null;    // The stand-in workbench has no Openness setup
        }

        protected override string GetProjectNameImplementation(object projectInstance)
        {
            // The explicit string conversion gives null for a missing attribute instead of
            // throwing.
            return (string)((XDocument)projectInstance).Root.Attribute("name");
        }

        protected override string GetDeviceNameImplementation(object deviceInstance)
        {
            return (string)((XElement)deviceInstance).Attribute("name");
        }

        protected override string GetDeviceSubtypeImplementation(object deviceInstance)
        {
            return (string)((XElement)deviceInstance).Attribute("subtype");
        }

        protected override CPUType GetDeviceCPUTypeImplementation(object deviceInstance)
        {
            // A missing cputype attribute, or text that is not a CPUType member name, makes
            // Enum.Parse throw.
            return (CPUType)Enum.Parse(typeof(CPUType), (string)((XElement)deviceInstance).Attribute("cputype"));
        }

        protected override Dictionary<string, object> EnumerateFoldersImplementation(object unknowKindParentFolder)
        {
            // Only direct child folders are listed, and two siblings with the same name make
            // ToDictionary throw.
            return ((XElement)unknowKindParentFolder).Elements("Folder").ToDictionary(f => (string)f.Attribute("name"), f => (object)f);
        }

        protected override Dictionary<string, object> EnumerateExportablePOUImplementation(object unknowKindParentFolder)
        {
            return ((XElement)unknowKindParentFolder).Elements("Block").ToDictionary(b => (string)b.Attribute("name"), b => (object)b);
        }

        protected override bool ExportPOUImplementation(object POUEntity, object POUParent, string targetFolder, out string POUName, out UnitType POUType, out UnitLanguage POULangage, out bool POUProtected, out string POUXMLFile, out string POUSCLFile)
        {
            XElement _Block = (XElement)POUEntity;
            POUName = (string)_Block.Attribute("name");
            POUType = (UnitType)Enum.Parse(typeof(UnitType), (string)_Block.Attribute("type"));
            POULangage = (UnitLanguage)Enum.Parse(typeof(UnitLanguage), (string)_Block.Attribute("language"));
            // A missing protected attribute counts as false, while text other than true or false
            // throws.
            POUProtected = ((bool?)_Block.Attribute("protected") ?? false);
            // The block's code stays inside its XML, so no separate SCL file is produced.
            POUSCLFile = null;

            string _File = GetUniqFilePath(POUName + ".xml");
            // The Block element becomes the saved file's root, which is the root element name
            // ExampleImporter requires.
            _Block.Save(_File);
            POUXMLFile = Path.GetFileName(_File);    // Relative to the export folder
            return true;
        }
    }
}
