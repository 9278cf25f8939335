/*
 * Builds the root of a code tree for one device and converts it to and from an XML description.
 * ToCodeHierarchy writes a Device element with Project, Tool and Portal header elements and then
 * the inherited folder children. FromCodeHierarchy reads those same elements back and hands each
 * Folder to AbstractedTreeTrunk.FromCodeHierarchy. The two directions share PortalTarget: it stays
 * null after construction, is filled in by the first ToCodeHierarchy call or by parsing, and
 * decides what Version reports.
 */
namespace GenericUnits.CodeHierarchy {
    using System;
    using System.Xml;
    using System.Security;
    using System.Reflection;

    public class AbstractedTreeDevice : AbstractedTreeTrunk {

        public String DeviceName { get; private set; }
        public String CPUType { get; private set; }
        public String WorkbenchVersion { get; private set; }
        public String PortalTarget { get; private set; }
        public String Extension { get; private set; }
        /// <summary>
        /// Derived only from PortalTarget and Extension. For example, a device that was just
        /// constructed has a null PortalTarget and reports "1". After a target is set with an empty
        /// Extension it reports "2", and with a non-empty Extension it reports "2.1".
        /// </summary>
        public String Version {
            get {
                if(String.IsNullOrEmpty(PortalTarget)) {
                    return "1";
                } else if(String.IsNullOrEmpty(Extension)) {
                    return "2";
                } else {
                    return "2.1";
                }
            }
        }

        /// <summary>
        /// Every null or empty argument is replaced by a placeholder, and Extension is normalised
        /// to "". The exported XML therefore always has non-empty name, cputype and identifier
        /// values.
        /// </summary>
        public AbstractedTreeDevice(String WorkbenchVersion = null, String ProjectName = null, String DeviceName = null, String CPUType = null, String Extension = null) : base((String.IsNullOrEmpty(ProjectName) ? "Unknow Project" : ProjectName)) {
            this.WorkbenchVersion = (String.IsNullOrEmpty(WorkbenchVersion) ? "V13SP1" : WorkbenchVersion);
            this.DeviceName = (String.IsNullOrEmpty(DeviceName) ? "Unknow Station" : DeviceName);
            this.CPUType = (String.IsNullOrEmpty(CPUType) ? "Unknow Device" : CPUType);
            this.Extension = (String.IsNullOrEmpty(Extension) ? "" : Extension);
            PortalTarget = null;
        }

        public override string ToCodeHierarchy() {
            // Return an XML describing the items of the devices
            String output = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n";
            output += "<Device name=\"" + SecurityElement.Escape(DeviceName) + "\" cputype=\"" + SecurityElement.Escape(CPUType) + "\">\r\n";
            output += "<Project name=\"" + SecurityElement.Escape(Name) + "\" />\r\n";

            //Append the tool signature using the current assembly
            String toolName = AppDomain.CurrentDomain.FriendlyName.Substring(0, AppDomain.CurrentDomain.FriendlyName.IndexOf("."));
            String releaseFlag = "yes"; // yes if it's a real release
            // The tool version is the entry assembly's version, and toolName is the domain
            // friendly name up to its first dot.
            output += ("<Tool name=\"" + SecurityElement.Escape(toolName) + "\" version=\"" + SecurityElement.Escape(Assembly.GetEntryAssembly().GetName().Version.ToString()) + "\" release=\"" +releaseFlag+"\" />\n");

            // Append Portal device definition
            String toolTarget = (PortalTarget == null ? toolName.ToLower().Replace("exporter", "").Replace("importer", "").ToUpper() : PortalTarget);
            // The target is derived once and then cached. For a friendly name such as
            // "AbcExporter.exe", toolName is "AbcExporter", and removing "exporter" gives "ABC".
            // Later calls reuse the cached value, and Version stops reporting "1" from then on.
            PortalTarget = toolTarget;
            // The extension attribute is written only when Extension is non-empty, which is what
            // FromCodeHierarchy reads back.
            output += "<Portal identifier=\"" + SecurityElement.Escape(WorkbenchVersion) + "\" tooltarget=\"" + toolTarget + "\"" + (String.IsNullOrEmpty(Extension) ? "" : " extension=\"" + SecurityElement.Escape(Extension) + "\"") + " />";
            // All the children of the Device corresponds to Project Folder and project items
            output += ChildrenCodeHieriarchy();
            output += "\r\n</Device>";
            return output;
        }

        /// <summary>
        /// Walks the sibling tags from the opening Device tag until the reader next sits on a node
        /// named Device, which is the closing tag. Header attributes are collected into locals on
        /// the way.
        /// </summary>
        public static AbstractedTreeDevice FromCodeHierarchy(ref XmlReader XmlCode) {
            // Only works when XmlCode is positioned on the beginning of the Device Folder
            AbstractedTreeElement.NextXmltag(ref XmlCode);
            AbstractedTreeDevice device = null;
            String deviceName = null, CPUType = null, projectName = null, portalTarget = null, portalVersion = null, extension = null;
            do {
                if(XmlCode.Name.Equals("Device")) {
                    deviceName = XmlCode.GetAttribute("name");
                    CPUType = XmlCode.GetAttribute("cputype");
                } else if(XmlCode.Name.Equals("Project")) {
                    projectName = XmlCode.GetAttribute("name");
                } else if(XmlCode.Name.Equals("Portal")) {
                    portalVersion = XmlCode.GetAttribute("identifier");
                    portalTarget = XmlCode.GetAttribute("tooltarget");
                    extension = XmlCode.GetAttribute("extension");
                } else if(XmlCode.Name.Equals("Folder")) {
                    if(device == null) {
                        // The device is created lazily at the first Folder, so the Project and
                        // Portal headers must come before any Folder to be used here. The values
                        // are overwritten after the loop in any case.
                        device = new AbstractedTreeDevice(portalVersion, projectName, deviceName, CPUType, null);
                    }
                    // The trunk parser reads up to that folder's own closing tag, so the following
                    // NextXmltag continues with the next sibling.
                    device.AddChild(AbstractedTreeTrunk.FromCodeHierarchy(ref XmlCode));
                }
                AbstractedTreeElement.NextXmltag(ref XmlCode);
            } while(!XmlCode.Name.Equals("Device"));
            // All header values are reassigned from what was parsed. This replaces the
            // constructor's placeholders, including an Extension and PortalTarget that may be null
            // when the attributes are absent.
            device.CPUType = CPUType;
            device.DeviceName = deviceName;
            device.Name = projectName;
            device.PortalTarget = portalTarget;
            device.WorkbenchVersion = portalVersion;
            device.Extension = extension;
            return device;
        }
    }
}
