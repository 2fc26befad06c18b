using System;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Common.Xml;

namespace NUnitForVSTS.NUnitTest
{
    /// <summary>
    /// Test element for one NUnit test method. The Guid on this class is the same string used for
    /// NUnitTestType below.
    /// </summary>
    [Serializable]
    [Guid("D6AF2CAE-AD69-4f6b-94E9-14E2609E2389")]
        public class UnitTest : TestElement, IHostedTest,
            IXmlTestStoreCustom, IVerifiable, IFastVisiblePropertyProvider,
            ITestElementResultTestPropertyProvider, IDataSourceBindingData
        {
            /// <summary>
            /// Gets the NUnit test type.
            /// </summary>
            public static readonly TestType NUnitTestType = new TestType(new Guid("D6AF2CAE-AD69-4f6b-94E9-14E2609E2389"));

            // Flag to indicate that the test is readonly.
            private bool _readonly;

            // The fully qualified class name for the test class.
            private string _fullyQualifiedClassName;

            // The codebase for the assembly (dll) where the test class is contained within.
            [PersistenceElementName("codeBase")]
            private string _codeBase;

            // DataSourcebase properties
            private string _dataConnectionString;
            private string _dataProviderName;
            private string _dataTableName;

            /// <summary>
            /// Initializes a new unit test instance
            /// </summary>
            private UnitTest()
            {
                // Fields start as empty strings, not null, so ClassName and Namespace can call
                // LastIndexOf without a null check.
                IsModified = true;
                _fullyQualifiedClassName = String.Empty;
                CodeBase = String.Empty;
            }

            /// <summary>
            /// Initializes a new instance of the unit test class.
            /// </summary>
            /// <param name="copy">The test to copy.</param>
            private UnitTest(UnitTest copy)
                : base(copy)
            {
                // Copies only the fields this class adds; the base copy constructor copies the
                // rest. Any new field must be copied here too, or Clone and Copy will drop it.
                this._codeBase = copy._codeBase;
                this.FullyQualifiedClassName = copy.FullyQualifiedClassName;
                this.DataTableName = copy.DataTableName;
                this.DataProviderName = copy.DataProviderName;
                this.DataConnectionString = copy.DataConnectionString;
            }

            /// <summary>
            /// Initializes a new instance of the unit test class.
            /// </summary>
            /// <param name="test">The test reflection information.</param>
            /// <param name="storage">The location of the source of the test.</param>
            public UnitTest(NUnit.Core.ITest test, string storage) :
                base((test == null || test.TestName == null) ? null : test.TestName.Name, String.Empty)
            {
                // The base call above runs before these checks, so it does its own null guarding;
                // these checks then throw for a null test, TestName or storage.
                Check.NotNull(test, "test");
                Check.NotNull(test.TestName, "test.TestName");
                Check.NotNull(storage, "storage");

                // Keeps the text after the last dot, e.g. "Ns.Fixture.Method" becomes "Method". A
                // name without a dot is kept whole.
                string potentialName = test.TestName.Name ?? String.Empty;
                int lastIndexOfDot = potentialName.LastIndexOf('.');
                if (lastIndexOfDot > -1)
                {
                    potentialName = potentialName.Substring(lastIndexOfDot + 1);
                }
                Name = potentialName;
                // Everything before the last dot of the full name is the class, e.g.
                // "Ns.Fixture.Method" gives "Ns.Fixture". A full name without a dot gives an empty
                // class name.
                int lastIndexOfDotInFullName = test.TestName.FullName.LastIndexOf('.');
                if (lastIndexOfDotInFullName > -1)
                {
                    _fullyQualifiedClassName = test.TestName.FullName.Substring(0, lastIndexOfDotInFullName);
                }
                else
                {
                    _fullyQualifiedClassName = String.Empty;
                }
                _codeBase = storage;
            
                // The id is derived from the full name, so the same test gets the same TestId each
                // time its assembly is read.
                this.m_id = new TestId(HashUtility.GuidFromString(test.TestName.FullName));
                this.Storage = storage;
            }

            /// <summary>
            /// Gets the Type of the adapter that handles the tests.
            /// </summary>
            public override string Adapter
            {
                get
                {
                    // This value is also written to the saved XML as adapterTypeName.
                    return typeof(NUnitTestAdapter).AssemblyQualifiedName;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the test can be aggregated in bigger tests.
            /// </summary>
            public override bool CanBeAggregated
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Gets a value indicating whether the test can be a load test.
            /// </summary>
            public override bool IsLoadTestCandidate
            {
                get
                {
                    return true;
                }
            }

            /// <summary>
            /// Returns a copy of the test
            /// </summary>
            public override object Clone()
            {
                // Returns a new instance made by the copy constructor, never this instance.
                return this.Copy;
            }

            /// <summary>
            /// Gets the Controller plugin type. If null, then the test is not supported to run in Controller.
            /// </summary>
            public override string ControllerPlugin
            {
                get { return null; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the test is readonly.
            /// </summary>
            public override bool ReadOnly
            {
                get
                {
                    return _readonly;
                }

                set
                {
                    this._readonly = value;
                }
            }

            /// <summary>
            /// Gets the test type.
            /// </summary>
            public override TestType TestType
            {
                get
                {
                    return NUnitTestType;
                }
            }

            /// <summary>
            /// Gets and returns a copy of the test.
            /// </summary>
            public override ITestElement Copy
            {
                get { return new UnitTest(this); }
            }

            /// <summary>
            /// Gets fully qualified of UnitTest.
            /// </summary>
            [TestCaseManagementDisplayName(typeof(Properties.Resources), "UnitTest_FullyQualifiedClassName")]
            [System.ComponentModel.Design.HelpKeyword("vs.test.unit.properties.fullclassname")]
            [LocalizedDescription(typeof(Properties.Resources), "UnitTest_FullyQualifiedClassName_PropertyDescription")]
            [PropertyWindow]
            [UserVisibleProperty("{B85E5129-BAAB-4ea1-8F05-E37BC6E989B9}")]
            [GroupingProperty]
            public string FullyQualifiedClassName
            {
                get { return _fullyQualifiedClassName; }
                private set { _fullyQualifiedClassName = value; }
            }

            /// <summary>
            /// Gets or sets CodeBase for the unit test.
            /// </summary>
            public string CodeBase
            {
                get
                {
                    return _codeBase;
                }

                private set
                {
                    _codeBase = value;
                }
            }

            /// <summary>
            /// Gets class name of UnitTest.
            /// </summary>
            [UserVisibleProperty("{8343AD7E-406C-49ab-9D78-ED8A840C55B0}")]
            [TestCaseManagementDisplayName(typeof(Properties.Resources), "UnitTest_ClassName")]
            [LocalizedDescription(typeof(Properties.Resources), "UnitTest_ClassName_PropertyDescription")]
            [GroupingProperty]
            [System.ComponentModel.Design.HelpKeyword("vs.test.unit.properties.classname")]
            [PropertyWindow]
            public string ClassName
            {
                get
                {
                    // A dot at position 0 counts as no dot here, unlike the constructor's check.
                    // "Ns.Fixture" gives "Fixture", and a name without a dot is returned whole.
                    string fullName = this.FullyQualifiedClassName;
                    int lastDotIndex = fullName.LastIndexOf('.');
                    if (lastDotIndex > 0)
                    {
                        return fullName.Substring(lastDotIndex + 1);
                    }
                    else return fullName;
                }
            }

            /// <summary>
            /// Gets Namespace of UnitTest.
            /// </summary>
            [UserVisibleProperty("{B42AE199-8A19-4806-B5CD-6B5A06282FDC}")]
            [System.ComponentModel.Design.HelpKeyword("vs.test.unit.properties.namespace")]
            [LocalizedDescription(typeof(Properties.Resources), "UnitTest_Namespace_PropertyDescription")]
            [PropertyWindow]
            [GroupingProperty]
            [TestCaseManagementDisplayName(typeof(Properties.Resources), "UnitTest_Namespace")]
            public string Namespace
            {
                get
                {
                    string fullName = this.FullyQualifiedClassName;
                    // "Ns.Sub.Fixture" gives "Ns.Sub". A class without a dot, or with its only dot
                    // at position 0, gives an empty namespace.
                    int lastDotIndex = fullName.LastIndexOf('.');
                    if (lastDotIndex > 0)
                    {
                        return fullName.Substring(0, lastDotIndex);
                    }
                    else return String.Empty;
                }
            }

            /// <summary>
            /// Gets human readable identifier for the test.
            /// </summary>
            [System.ComponentModel.DefaultValue("")]
            [UserVisibleProperty("{A9405AE6-9AC6-4f0e-A03F-7AFE45F6FDB7}")]
            [PropertyWindow]
            [TestCaseManagementDisplayName(typeof(Properties.Resources), "TestElement_HumanReadableId")]
            public override string HumanReadableId
            {
                get
                {
                    // This is the same "class.name" key that ExecuteTestForClass builds for its
                    // filter. An empty class name gives ".Method".
                    return this.FullyQualifiedClassName + "." + this.Name;
                }
            }

            /// <summary>
            /// Gets or sets name of the test.
            /// </summary>
            [TestCaseManagementDisplayName(typeof(Properties.Resources), "TestElement_Name")]
            [System.ComponentModel.ReadOnly(true)]
            [UserVisibleProperty("{A9405AE6-9AC6-4f0e-A03F-7AFE45F6FCB7}")]
            [System.ComponentModel.DefaultValue("")]
            [PropertyWindow]
            public override string Name
            {
                get
                {
                    return base.Name;
                }

                set
                {
                    base.Name = value;
                }
            }

            /// <summary>
            /// Saves the test, including its test method information, to an XML element.
            /// </summary>
            /// <param name="element">The test element to set custom storage as XML node.</param>
            /// <param name="parameters">Contains variety of arguments used to persist the element e.g. Storage location and IsDataBound information.</param>
            public override void Save(XmlElement element, XmlTestStoreParameters parameters)
            {
                // The base content is written first. The TestMethod child is added only when none
                // exists yet, so saving the same element twice does not duplicate it.
                base.Save(element, parameters);
                try
                {
                    XmlDocument ownerDocument = element.OwnerDocument ;
                    // ".//" matches TestMethod at any depth below the element, not only direct
                    // children.
                    if (element.SelectNodes(".//TestMethod", new XmlNamespaceManager(ownerDocument.NameTable)).Count == 0)
                    {
                        XmlNode testMethodNode = ownerDocument.CreateNode(XmlNodeType.Element, "TestMethod", element.NamespaceURI);

                        // The attribute names codeBase, className and name must match the ones
                        // Load reads back.
                        XmlAttribute codebaseAttrib = ownerDocument.CreateAttribute("codeBase");
                        codebaseAttrib.Value = CodeBase;

                        XmlAttribute adapterName = ownerDocument.CreateAttribute("adapterTypeName");
                        adapterName.Value = Adapter;

                        XmlAttribute className = ownerDocument.CreateAttribute("className");
                        className.Value = FullyQualifiedClassName;

                        XmlAttribute name = ownerDocument.CreateAttribute("name");
                        name.Value = Name;

                        testMethodNode.Attributes.Append(codebaseAttrib);
                        testMethodNode.Attributes.Append(adapterName);
                        testMethodNode.Attributes.Append(className);
                        testMethodNode.Attributes.Append(name);
                    
                        element.AppendChild(testMethodNode); 
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed. The base content stays saved, but without
                    // a TestMethod child.
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    Trace.WriteLine(ex.Message);
                    Trace.WriteLine(ex.StackTrace);
                }
        }

        /// <summary>
        /// Loads the test, including its test method information, from an XML element.
        /// </summary>
        /// <param name="element">The test element from which the test is loaded.</param>
        /// <param name="parameters">Contains variety of arguments used to persist the element e.g. Storage location and IsDataBound information.</param>
        public override void Load(System.Xml.XmlElement element, XmlTestStoreParameters parameters)
        {
            Trace.WriteLine("NUNITELEMENT: BEFORE LOAD");
            XmlDocument ownerDocument = element.OwnerDocument;
            // The TestMethod children are read and removed before base.Load runs, so base.Load
            // receives the element without them. An attribute that is absent leaves the current
            // value unchanged.
            foreach (XmlNode testMethodNode in element.SelectNodes(".//TestMethod", new XmlNamespaceManager(ownerDocument.NameTable)))
            {
                XmlAttribute codebaseAttrib = testMethodNode.Attributes["codeBase"];
                if (codebaseAttrib != null)
                {
                    CodeBase = codebaseAttrib.InnerText;
                }
                XmlAttribute classNameAttrib = testMethodNode.Attributes["className"];
                if (classNameAttrib != null)
                {
                    FullyQualifiedClassName = classNameAttrib.InnerText;
                }
                XmlAttribute testNameAttrib = testMethodNode.Attributes["name"];
                if (testNameAttrib != null)
                {
                    Name = testNameAttrib.InnerText;
                }
                element.RemoveChild(testMethodNode);
            }
            base.Load(element, parameters);
            Trace.WriteLine("NUNITELEMENT: AFTER LOAD"); 
        }

        #region IXmlTestStoreCustom Members

        /// <summary>
        /// Gets a string value of XmlNode name.
        /// </summary>
        public string ElementName
        {
            get { return "UnitTest"; }
        }

        /// <summary>
        /// Gets a string value of XmlNode namespace.
        /// </summary>
        public string NamespaceUri
        {
            // Empty, so the element and its TestMethod child carry no XML namespace and the
            // unprefixed XPath in Save and Load finds the child.
            get { return String.Empty; }
        }

        #endregion

        /// <summary>
        /// Serialized the properties in a data row
        /// </summary>
        /// <param name="row">The row in which to populate the properties.</param>
        public void FillDataRow(DataRow row)
        {
            Trace.WriteLine("NUNITELEMENT: BEFORE FILLROW");
            // A row that holds no UnitTest yet is new. It gets a clone, so later changes to this
            // instance do not reach the row, and the base fills its columns once.
            UnitTest test = row["object_column"] as UnitTest;
            if (test == null)
            {
                row["object_column"] = this.Clone();
                base.FillDataRow(row, String.Empty);
            }

            // After that only columns whose value differs are rewritten (see ChangeValue).
            ChangeValue(row, "ClassName", this.ClassName);
            ChangeValue(row, "Namespace", this.Namespace);
            ChangeValue(row, "HumanReadableId", this.HumanReadableId);
            ChangeValue(row, "Owner", this.Owner);
            ChangeValue(row, "CreatedByUI", this.CreatedByUI);
            ChangeValue(row, "SolutionName", this.SolutionName);
            ChangeValue(row, "Enabled", this.Enabled);
            ChangeValue(row, "ProjectData", this.ProjectData);
            ChangeValue(row, "IsRunnable", this.IsRunnable);
            ChangeValue(row, "Name", this.Name);
            ChangeValue(row, "TestType", this.TestType);
            ChangeValue(row, "TimeoutVisible", this.TimeoutVisible);
            ChangeValue(row, "CanBeAggregated", this.CanBeAggregated);
            ChangeValue(row, "IsAutomated", this.IsAutomated);
            ChangeValue(row, "ProjectName", this.ProjectName);
            ChangeValue(row, "Priority", this.Priority);
            ChangeValue(row, "ErrorMessageForNonRunnable", this.ErrorMessageForNonRunnable);
            ChangeValue(row, "ProjectRelativePath", this.ProjectRelativePath);
            ChangeValue(row, "SourceFileName", this.SourceFileName);
            ChangeValue(row, "Storage", this.Storage);
            ChangeValue(row, "Description", this.Description);

            Trace.WriteLine("NUNITELEMENT: AFTER FILLROW");
        }

        #region Private methods

        /// <summary>
        /// Util method which set value to DataRow cell if value differ.
        /// </summary>
        /// <typeparam name="T">Value type that can be everything</typeparam>
        /// <param name="row">DataRow instance.</param>
        /// <param name="parameter">Name of cell.</param>
        /// <param name="value">Value of cell.</param>
        private static void ChangeValue<T>(DataRow row, string parameter, T value)
        {
            // A null value is skipped, so a null can never clear a cell. A DBNull cell is always
            // filled. Other cells are compared by their ordinal ToString text, e.g. true and
            // "True" count as equal, and are reassigned only on a difference.
            if (value != null)
            {
                object oldValue = row[parameter];
                if (oldValue is DBNull)
                {
                    row[parameter] = value;
                }
                else if (!string.Equals(oldValue.ToString(), value.ToString(), StringComparison.Ordinal))
                {
                    row[parameter] = value;
                }
            }

        }
        #endregion

        #region IDataSourceBindingData Members

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        public string DataConnectionString
        {
            get
            {
                return this._dataConnectionString;
            }
            set
            {
                this._dataConnectionString = value;
            }
        }

        /// <summary>
        /// Gets or sets the provider name
        /// </summary>
        public string DataProviderName
        {
            get
            {
                return this._dataProviderName;
            }
            set
            {
                this._dataProviderName = value;
            }
        }

        /// <summary>
        /// Gets or sets the table name
        /// </summary>
        public string DataTableName
        {
            get
            {
                return this._dataTableName;
            }
            set
            {
                this._dataTableName = value;
            }
        }

        /// <summary>
        /// Gets the test element that is bound to the data source
        /// </summary>
        public ITestElement TestElement
        {
            get
            {
                return this;
            }
        }

        #endregion
    }
}
