/*
 * A named folder node that holds an ordered list of child elements, which can be nested folders or
 * leaves. It writes itself as an indented Folder element. It also parses one Folder element
 * recursively, so folders become trunks and any other tag becomes an AbstractedTreeLeaf.
 */
namespace GenericUnits.CodeHierarchy {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Security;

    public class AbstractedTreeTrunk : AbstractedTreeElement {

        public List<AbstractedTreeElement> Children { get; private set; }

        public AbstractedTreeTrunk(String Name) : base(Name) {
            Children = new List<AbstractedTreeElement>();
        }

        public AbstractedTreeTrunk CreateBranch(String Name) {
            AbstractedTreeTrunk Child = new AbstractedTreeTrunk(Name);
            AddChild(Child);
            return Child;
        }
        public void AddChild(AbstractedTreeElement Child) {
            if(Child == null) {
                throw new InvalidOperationException("child paramenter cannot be null");
            }
            // Each child gets this trunk as its Parent before it is listed, so the parent link and
            // the Children list stay consistent.
            Child.Parent = this;
            Children.Add(Child);
        }

        protected String ChildrenCodeHieriarchy() {
            String output = "";
            foreach(AbstractedTreeElement child in Children) {
                String s = child.ToCodeHierarchy();
                if(child is AbstractedTreeTrunk) {
                    // Each nesting level adds one space to the child's inner lines. For example,
                    // folder B holding leaf X renders as "<Folder name="B">\r\n <X
                    // .../>\r\n</Folder>". Inside A it becomes "\r\n <Folder name="B">\r\n  <X
                    // .../>\r\n </Folder>". A leaf is a single line, so only its prefix is
                    // indented.
                    s = s.Replace("\r\n", "\r\n ");
                }
                output += "\r\n " + s;
            }
            return output;
        }

        public override string ToCodeHierarchy() {
            String output = "<Folder name=\"" + SecurityElement.Escape(Name) + "\">";
            output += ChildrenCodeHieriarchy();
            output += "\r\n</Folder>";
            return output;
        }

        protected static void FromCodeHierarchyReadChildren(ref XmlReader XmlCode, AbstractedTreeTrunk TElement, String XmlTag) {
            AbstractedTreeElement.NextXmltag(ref XmlCode);
            // Stops only on the closing tag named XmlTag. A nested Folder is consumed through its
            // own closing tag by the recursive call, so that tag never ends this loop.
            while(XmlCode.Name != XmlTag || XmlCode.NodeType != XmlNodeType.EndElement) {
                if(XmlCode.Name == "Folder") {
                    TElement.AddChild(FromCodeHierarchy(ref XmlCode));
                } else {
                    TElement.AddChild(AbstractedTreeLeaf.FromCodeHierarchy(ref XmlCode));
                }
                AbstractedTreeElement.NextXmltag(ref XmlCode);
            }
        }

        public static AbstractedTreeTrunk FromCodeHierarchy(ref XmlReader XmlCode) {
            // Only works when XmlCode is positioned on the beginning of the Device Folder
            AbstractedTreeTrunk treeTrunk = new AbstractedTreeTrunk(XmlCode.GetAttribute("name"));
            FromCodeHierarchyReadChildren(ref XmlCode, treeTrunk, "Folder");
            return treeTrunk;
        }
    }
}
