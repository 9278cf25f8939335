// The library's example caller over a stand-in workbench (see ExampleProject.cs): not a part of GenericUnits
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GenericUnits;
using GenericUnits.CodeImporters;

namespace Example
{
    public class ExampleResolver : GenericResolver
    {
        /// <returns>The names of the blocks that the exported block calls</returns>
        public override List<String> ResolveImplementation(String filePath, String sclFilePath, UnitType type)
        {
            try
            {
                String calls = (String)XElement.Load(filePath).Attribute("calls") ?? "";
                return calls.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
            }
            catch (XmlException)
            {
                return null;    // Not a block: the importer will refuse it
            }
        }
    }
}
