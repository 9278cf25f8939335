// The library's example caller over a stand-in workbench (see ExampleProject.cs): not a part of GenericUnits
using System;
using System.Linq;
using System.Xml.Linq;
using GenericUnits.CodeImporters;

namespace Example
{
    public class ExampleImporter : GenericImporter
    {
        protected override object OpenProjectImplementation(string ProjectPath)
        {
            return XDocument.Load(ProjectPath);
        }

        protected override bool CloseProjectImplementation(object projectInstance)
        {
            ((XDocument)projectInstance).Save(ProjectSourcePath);
            return true;
        }

        protected override string[] ListDevicesImplementation(object projectInstance)
        {
            return ExampleProject.ListDevices(projectInstance);
        }

        protected override object GetDeviceImplementation(string name, int position, object projectInstance)
        {
            return ExampleProject.GetDevice(projectInstance, position);
        }

        // Code, tag tables and data types all go in the device's folders
        protected override object GetCodeRootFolderImplementation(Object deviceInstance)
        {
            return deviceInstance;
        }

        protected override object GetTagTablesRootFolderImplementation(Object deviceInstance)
        {
            return deviceInstance;
        }

        protected override object GetUDTRootFolderImplementation(Object deviceInstance)
        {
            return deviceInstance;
        }

        /// <param name="foldersHierarchy">The folders from the root folder down to the block, ending with the block's name</param>
        public override bool ImportImplementation(Object rootFolder, String[] foldersHierarchy, String xmlFilePath, String sclFilePath = null)
        {
            XElement block = XElement.Load(xmlFilePath);
            if (block.Name != "Block")
                return false;

            XElement folder = (XElement)rootFolder;
            foreach (String name in foldersHierarchy.Take(foldersHierarchy.Length - 1))
            {
                XElement subFolder = folder.Elements("Folder").FirstOrDefault(f => (String)f.Attribute("name") == name);
                if (subFolder == null)
                {
                    subFolder = new XElement("Folder", new XAttribute("name", name));
                    folder.Add(subFolder);
                }
                folder = subFolder;
            }

            // A block name is unique in the device: the imported block replaces the one of the same name
            ((XElement)rootFolder).Descendants("Block").Where(b => (String)b.Attribute("name") == (String)block.Attribute("name")).Remove();
            folder.Add(block);
            return true;
        }
    }
}
