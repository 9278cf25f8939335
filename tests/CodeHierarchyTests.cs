/*
 * Checks the round trip between a device tree built in memory and its code-hierarchy text. A tree
 * written by ToCodeHierarchy must parse back through FromCodeHierarchyString into the same text,
 * the same device fields and the same layout of trunks and leaves. The other two tests feed
 * hand-written hierarchy text: one where tag tables and data types carry no language attribute,
 * and one whose elements are not closed.
 */
using System;
using GenericUnits.CodeHierarchy;
using Xunit;

namespace GenericUnits.Tests
{
    public class CodeHierarchyTests
    {
        [Fact]
        public void WrittenHierarchyReadsBackAsTheSameTree()
        {
            // The ampersand in the name and the angle brackets in the branch name below are
            // characters XML must escape, so the read-back shows they survive writing and reading.
            AbstractedTreeDevice _Device = AbstractCodeHierarchy.NewDevice("V15", "Plant & Co", "PLC_1", "tia", "safety");
            AbstractedTreeTrunk _Blocks = _Device.CreateBranch("Program <blocks>");
            _Blocks.AddChild(new AbstractedTreeLeaf("Main", "SCL", "OB", true, "Main.xml", "Main.scl"));
            // Motor gets no file names and no protection flag, so the read-back checks the
            // defaults: not protected, no XML file, and not SCL since its language is LADDER.
            _Blocks.CreateBranch("Motors").AddChild(new AbstractedTreeLeaf("Motor", "LADDER", "FB"));
            // An empty branch must still come back as a trunk with no children.
            _Device.CreateBranch("Empty");
            string _Written = _Device.ToCodeHierarchy();

            AbstractedTreeDevice _Read = AbstractCodeHierarchy.FromCodeHierarchyString(_Written);

            Assert.Equal(_Written, _Read.ToCodeHierarchy());
            // The version 2.1 is never passed to NewDevice; the test expects the reader to report
            // it for text the writer produced, unlike the hand-written text of the next test,
            // which yields 2.
            Assert.Equal(new[] { "PLC_1", "Plant & Co", "tia", "V15", "safety", "2.1" }, new[] { _Read.DeviceName, _Read.Name, _Read.CPUType, _Read.WorkbenchVersion, _Read.Extension, _Read.Version });
            AbstractedTreeTrunk _ReadBlocks = (AbstractedTreeTrunk)_Read.Children[0];
            AbstractedTreeLeaf _Main = (AbstractedTreeLeaf)_ReadBlocks.Children[0];
            AbstractedTreeLeaf _Motor = (AbstractedTreeLeaf)((AbstractedTreeTrunk)_ReadBlocks.Children[1]).Children[0];
            Assert.Equal(new object[] { "Program <blocks>", "Main", "SCL", "OB", true, "Main.xml", "Main.scl" }, new object[] { _ReadBlocks.Name, _Main.Name, _Main.Language, _Main.Type, _Main.IsProtected, _Main.XmlFilename, _Main.SclFilename });
            Assert.Equal(new object[] { "Motor", "FB", false, null, false }, new object[] { _Motor.Name, _Motor.Type, _Motor.IsProtected, _Motor.XmlFilename, _Motor.IsSCL });
            Assert.Empty(((AbstractedTreeTrunk)_Read.Children[1]).Children);
            // Assert.Same requires the trunk's parent to be the read device object itself, not an
            // equal copy.
            Assert.Same(_Read, _ReadBlocks.Parent);
        }

        [Fact]
        public void ReadingTakesTheLanguageOfTagTablesAndDataTypesFromTheirTag()
        {
            // TT and UDT carry no language attribute here, so the reader is expected to take the
            // language from the element name.
            AbstractedTreeDevice _Read = AbstractCodeHierarchy.FromCodeHierarchyString(
                "<Device name='PLC_1' cputype='tia'><Project name='Plant' /><Portal identifier='V15' tooltarget='TIA' />" +
                "<Folder name='Data'><TT name='Tags' file='Tags.xml' /><UDT name='Motor' file='Motor.xml' /></Folder></Device>");

            AbstractedTreeTrunk _Data = (AbstractedTreeTrunk)_Read.Children[0];
            Assert.Equal(new[] { "TT", "UDT" }, new[] { ((AbstractedTreeLeaf)_Data.Children[0]).Language, ((AbstractedTreeLeaf)_Data.Children[1]).Language });
            Assert.Equal("2", _Read.Version);
        }

        [Fact]
        public void ReadingABrokenHierarchyGivesNoDevice()
        {
            // The Folder element is never closed, so the text is not well-formed XML; the reader
            // is expected to return null rather than throw.
            Assert.Null(AbstractCodeHierarchy.FromCodeHierarchyString("<Device name='PLC_1'><Folder name='Data'><FB name='Motor' language='SCL' /></Device>"));
        }
    }
}
