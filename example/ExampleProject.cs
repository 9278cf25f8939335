// The library's example caller over a stand-in workbench: not a part of GenericUnits
// The stand-in workbench project is one plain XML file:
//  <Project name="...">
//    <Device name="..." cputype="CPUType name" subtype="...">
//      <Folder name="...">                        (folders nest)
//        <Block name="..." type="UnitType name" language="UnitLanguage name" protected="true|false" calls="name, name">code</Block>
using System;
using System.Linq;
using System.Xml.Linq;

namespace Example
{
    public static class ExampleProject
    {
        public static string[] ListDevices(object projectInstance)
        {
            return ((XDocument)projectInstance).Root.Elements("Device").Select(d => (string)d.Attribute("name")).ToArray();
        }

        public static XElement GetDevice(object projectInstance, int position)
        {
            return ((XDocument)projectInstance).Root.Elements("Device").ElementAt(position);
        }
    }
}
