/*
 * Represents a single item in the code tree as one self-closing XML element, and builds it back
 * from a reader positioned on such an element. The element name is the upper-cased Type. Export
 * state, file paths and protection are carried as attributes.
 */
namespace GenericUnits.CodeHierarchy {
    using System;
    using System.Xml;
    using System.Security;

    public class AbstractedTreeLeaf : AbstractedTreeElement {

        public String Language { get; private set; }
        public String Type { get; private set; }
        public String XmlFilename { get; private set; }
        public String SclFilename { get; private set; }
        public bool IsSCL { get { return !String.IsNullOrEmpty(SclFilename);} }
        public bool IsProtected { get; private set; }

        public AbstractedTreeLeaf(String name, String Language, String Type, bool KnowHowProtected = false, String XmlFilename = null, String SclFilename = null) : base(name) {
            // Language and Type are required. A leaf read from XML without a language attribute
            // reaches this check and throws unless its tag is the TT or UDT name.
            if (String.IsNullOrEmpty(Language) || String.IsNullOrEmpty(Type)) {
                throw new InvalidOperationException("Neither of the following parameters should be null or empty: name, langage, type");
            }
            this.Language = Language;
            this.Type = Type;
            this.XmlFilename = XmlFilename;
            this.SclFilename = SclFilename;
            this.IsProtected = KnowHowProtected;
        }

        public override string ToCodeHierarchy() {
            // A missing XmlFilename produces exportstate "error" and no file attribute. sclsource
            // appears only when an SCL file is set, and protected is always written as "yes" or
            // "no".
            return ("<" + SecurityElement.Escape(Type.ToUpper()) + " name=\"" + SecurityElement.Escape(Name) + "\" language=\"" + SecurityElement.Escape(Language) + "\"" + " exportstate=\"" + (String.IsNullOrEmpty(XmlFilename)?"error":"ok") + "\"" + (String.IsNullOrEmpty(XmlFilename) ? "" : " file=\"" + SecurityElement.Escape(XmlFilename) + "\"") + (IsSCL?" sclsource=\""+ SecurityElement.Escape(SclFilename) + "\"":"") + " protected=\"" + (IsProtected ? "yes" : "no") +"\" />");
        }
    
        public static AbstractedTreeLeaf FromCodeHierarchy(ref XmlReader XmlCode) {
            String language = XmlCode.GetAttribute("language");
            // Only the exact value "yes" marks the leaf as protected. A missing attribute or any
            // other value gives false.
            bool isProtected = (XmlCode.GetAttribute("protected") != null ? XmlCode.GetAttribute("protected").Equals("yes") : false);
            if(String.IsNullOrEmpty(language)) {
                String type = XmlCode.Name;
                // Without a language attribute, a tag named after the TT or UDT language supplies
                // its own name as the language. Type is always the tag name as read.
                if(type.Equals(UnitLanguage.TT.ToString())) {
                    language = UnitLanguage.TT.ToString();
                } else if(type.Equals(UnitLanguage.UDT.ToString())) {
                    language = UnitLanguage.UDT.ToString();
                }
            }
            return new AbstractedTreeLeaf(XmlCode.GetAttribute("name"), language, XmlCode.Name, isProtected, XmlCode.GetAttribute("file"), XmlCode.GetAttribute("sclsource"));
        }
    }
}
