// Stand-in for Visual Studio 2008's test framework (Microsoft.VisualStudio.QualityTools.Common),
// which is not served: the test element base, its identity and project data, the interfaces and
// the property attributes that a test type's element uses. Called members only, plain behaviour.
using System;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Xml;
using Microsoft.VisualStudio.TestTools.Common.Xml;

namespace Microsoft.VisualStudio.TestTools.Common
{
    public interface ITestElement
    {
        TestId Id { get; }
        string Name { get; }
        string HumanReadableId { get; }
        string Storage { get; }
        string Adapter { get; }
        TestType TestType { get; }
        ProjectData ProjectData { get; }
    }

    public interface IHostedTest { }
    public interface IVerifiable { }
    public interface IFastVisiblePropertyProvider { }
    public interface ITestElementResultTestPropertyProvider { }

    public interface IDataSourceBindingData
    {
        string DataConnectionString { get; set; }
        string DataProviderName { get; set; }
        string DataTableName { get; set; }
        ITestElement TestElement { get; }
    }

    [Serializable]
    public sealed class TestType
    {
        public TestType(Guid id) { Id = id; }
        public Guid Id { get; }
        public override bool Equals(object obj) { return obj is TestType other && other.Id == Id; }
        public override int GetHashCode() { return Id.GetHashCode(); }
        public override string ToString() { return Id.ToString(); }
    }

    [Serializable]
    public sealed class TestId
    {
        public TestId(Guid id) { Id = id; }
        public Guid Id { get; }
        public override bool Equals(object obj) { return obj is TestId other && other.Id == Id; }
        public override int GetHashCode() { return Id.GetHashCode(); }
        public override string ToString() { return Id.ToString(); }
    }

    [Serializable]
    public class ProjectData
    {
        public ProjectData(Guid projectId, string solutionName, string projectName, string projectRelativePath)
        {
            ProjectId = projectId;
            SolutionName = solutionName;
            ProjectName = projectName;
            ProjectRelativePath = projectRelativePath;
        }

        public Guid ProjectId { get; }
        public string SolutionName { get; }
        public string ProjectName { get; }
        public string ProjectRelativePath { get; }
        public override string ToString() { return ProjectName; }
    }

    /// <summary>The base of every test element: identity, name, storage and the Test View columns.</summary>
    [Serializable]
    public abstract class TestElement : ITestElement, ICloneable
    {
        protected TestId m_id;

        protected TestElement()
            : this(null, null)
        {
        }

        protected TestElement(string name, string description)
        {
            m_id = new TestId(Guid.NewGuid());
            Name = name;
            Description = description;
            Enabled = true;
            IsRunnable = true;
            IsAutomated = true;
        }

        protected TestElement(TestElement copy)
        {
            m_id = copy.m_id;
            Name = copy.Name;
            Description = copy.Description;
            Storage = copy.Storage;
            Owner = copy.Owner;
            Priority = copy.Priority;
            Enabled = copy.Enabled;
            IsRunnable = copy.IsRunnable;
            IsAutomated = copy.IsAutomated;
            ProjectData = copy.ProjectData;
        }

        public TestId Id { get { return m_id; } }
        public virtual string Name { get; set; }
        public string Description { get; set; }
        public string Storage { get; set; }
        public string Owner { get; set; }
        public int Priority { get; set; }
        public bool Enabled { get; set; }
        public bool IsRunnable { get; set; }
        public bool IsAutomated { get; set; }
        public bool IsModified { get; set; }
        public bool CreatedByUI { get; set; }
        public bool TimeoutVisible { get; set; }
        public string ErrorMessageForNonRunnable { get; set; }
        public string SourceFileName { get; set; }
        public ProjectData ProjectData { get; set; }
        public string SolutionName { get { return ProjectData?.SolutionName; } }
        public string ProjectName { get { return ProjectData?.ProjectName; } }
        public string ProjectRelativePath { get { return ProjectData?.ProjectRelativePath; } }

        public virtual string HumanReadableId { get { return Name; } }
        public abstract string Adapter { get; }
        public abstract bool CanBeAggregated { get; }
        public abstract bool IsLoadTestCandidate { get; }
        public abstract string ControllerPlugin { get; }
        public abstract bool ReadOnly { get; set; }
        public abstract TestType TestType { get; }
        public abstract ITestElement Copy { get; }
        public abstract object Clone();

        /// <summary>Writes the element's identity, name, storage and description as attributes.</summary>
        public virtual void Save(XmlElement element, XmlTestStoreParameters parameters)
        {
            element.SetAttribute("id", Id.Id.ToString());
            element.SetAttribute("name", Name);
            element.SetAttribute("storage", Storage);
            element.SetAttribute("description", Description);
        }

        public virtual void Load(XmlElement element, XmlTestStoreParameters parameters)
        {
            m_id = new TestId(new Guid(element.GetAttribute("id")));
            Name = element.GetAttribute("name");
            Storage = element.GetAttribute("storage");
            Description = element.GetAttribute("description");
        }

        /// <summary>Fills the columns that every test element has: Id and Name.</summary>
        public virtual void FillDataRow(DataRow row, string prefix)
        {
            row[prefix + "Id"] = Id.Id;
            row[prefix + "Name"] = Name;
        }
    }

    /// <summary>Names a field in the element's persisted form.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PersistenceElementNameAttribute : Attribute
    {
        public PersistenceElementNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyWindowAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GroupingPropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UserVisiblePropertyAttribute : Attribute
    {
        public UserVisiblePropertyAttribute(string id) { Id = new Guid(id); }
        public Guid Id { get; }
    }

    /// <summary>A property's name in the Test View, looked up in the given strongly typed resources.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TestCaseManagementDisplayNameAttribute : DisplayNameAttribute
    {
        private readonly Type _resourceType;
        private readonly string _name;

        public TestCaseManagementDisplayNameAttribute(Type resourceType, string name)
        {
            _resourceType = resourceType;
            _name = name;
        }

        public override string DisplayName { get { return LocalizedDescriptionAttribute.Lookup(_resourceType, _name); } }
    }

    /// <summary>A property's description, looked up in the given strongly typed resources.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type _resourceType;
        private readonly string _name;

        public LocalizedDescriptionAttribute(Type resourceType, string name)
        {
            _resourceType = resourceType;
            _name = name;
        }

        public override string Description { get { return Lookup(_resourceType, _name); } }

        internal static string Lookup(Type resourceType, string name)
        {
            PropertyInfo manager = resourceType.GetProperty("ResourceManager",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return ((ResourceManager)manager.GetValue(null, null)).GetString(name);
        }
    }
}

namespace Microsoft.VisualStudio.TestTools.Common.Xml
{
    /// <summary>How an element is stored: nothing is read from it here.</summary>
    public class XmlTestStoreParameters { }

    public interface IXmlTestStoreCustom
    {
        string ElementName { get; }
        string NamespaceUri { get; }
    }
}
