/*
 * Checks that a discovered UnitTest survives an XML save and load, that Clone copies its values
 * into a separate object, and that FillDataRow writes a copy of the test plus its name parts into
 * a test-view row.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using Microsoft.VisualStudio.TestTools.Common.Xml;
using NUnitForVSTS.NUnitTest;
using Xunit;

namespace Tests
{
    public class UnitTestStoreTests
    {
        [Fact]
        public void SavedTestLoadsBackAndItsCloneAndTestViewRowCarryItsValues()
        {
            UnitTest test = DiscoverTests.Load(DiscoverTests.Sample).Single(candidate => candidate.Name == "Passes");
            XmlDocument document = new XmlDocument();
            XmlElement element = (XmlElement)document.AppendChild(document.CreateElement(test.ElementName, test.NamespaceUri));
            test.Save(element, new XmlTestStoreParameters());
            // Saving twice into the same element still yields a single TestMethod element.
            test.Save(element, new XmlTestStoreParameters());
            Assert.Equal(1, element.GetElementsByTagName("TestMethod").Count);

            // Passing true to CreateInstance lets it use a non-public parameterless constructor.
            UnitTest loaded = (UnitTest)Activator.CreateInstance(typeof(UnitTest), true);
            loaded.Load(element, new XmlTestStoreParameters());
            Assert.Equal(test.Id, loaded.Id);
            Assert.Equal(test.HumanReadableId, loaded.HumanReadableId);
            Assert.Equal(test.CodeBase, loaded.CodeBase);

            UnitTest clone = (UnitTest)test.Clone();
            Assert.NotSame(test, clone);
            Assert.Equal(new[] { test.HumanReadableId, test.CodeBase }, new[] { clone.HumanReadableId, clone.CodeBase });

            DataTable table = new DataTable();
            // The table is defined by hand with every column FillDataRow may write, all typed as
            // object.
            foreach (string column in "object_column Id Name ClassName Namespace HumanReadableId Owner CreatedByUI SolutionName Enabled ProjectData IsRunnable TestType TimeoutVisible CanBeAggregated IsAutomated ProjectName Priority ErrorMessageForNonRunnable ProjectRelativePath SourceFileName Storage Description".Split(' '))
                table.Columns.Add(column, typeof(object));
            DataRow row = table.NewRow();
            test.FillDataRow(row);
            // The row holds a separate UnitTest copy, not the original instance.
            Assert.IsType<UnitTest>(row["object_column"]);
            Assert.NotSame(test, row["object_column"]);
            // HumanReadableId is namespace, class and method joined by dots, and the Id column
            // holds the inner Id of test.Id.
            Assert.Equal(new object[] { "Calculations", "SampleTests", "SampleTests.Calculations.Passes", test.Id.Id },
                new[] { row["ClassName"], row["Namespace"], row["HumanReadableId"], row["Id"] });
        }
    }
}
