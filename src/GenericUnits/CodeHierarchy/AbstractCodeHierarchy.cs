/*
 * Builds an AbstractedTreeDevice, either as a new empty device or by parsing code-hierarchy XML.
 * The XML can come from a file path or from a string, and the string variant hands off to the path
 * variant through a temporary file. Any parsing failure is reported and then comes back as null
 * instead of being thrown.
 */
namespace GenericUnits.CodeHierarchy {
    using System;
    using System.Xml;
    using System.IO;
    using Utils;
    public class AbstractCodeHierarchy {
        public static AbstractedTreeDevice NewDevice(String WorbenchVersionIdentifier, String ProjectName = null, String DeviceName = null, String CpuType = null, String Extension = null) {
            return new AbstractedTreeDevice(WorbenchVersionIdentifier, ProjectName, DeviceName, CpuType, Extension);
        }

        public static AbstractedTreeDevice FromCodeHierarchy(String CodeHierarchyXmlPath) {
            XmlReader code = null;
            AbstractedTreeDevice device = null;
            try {
                code = XmlReader.Create(CodeHierarchyXmlPath);
                device = AbstractedTreeDevice.FromCodeHierarchy(ref code);
            } catch(Exception e) {
                OutputFormatter.OutputException(e);
                device = null;
            }
            // The reader stays null if XmlReader.Create threw, so this check skips Close in that
            // case and closes it in every other case.
            if(code != null) {
                code.Close();
            }
            return device;
        }

        public static AbstractedTreeDevice FromCodeHierarchyString(String CodeHierarchyXmlContent) {
            String tmpFilePath = Path.GetTempFileName();
            File.WriteAllText(tmpFilePath, CodeHierarchyXmlContent);
            AbstractedTreeDevice device = FromCodeHierarchy(tmpFilePath);
            // FromCodeHierarchy catches its own exceptions, so a failed parse still reaches this
            // deletion.
            File.Delete(tmpFilePath);
            return device;
        }
    }
}
