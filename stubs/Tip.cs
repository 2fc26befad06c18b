// Stand-in for Visual Studio 2008's test framework (Microsoft.VisualStudio.QualityTools.Common,
// .Vsip and the execution side), which is not served: the Tip base, the Test Manager's store of
// tests (ITmi), warnings, the test type's registration attributes, the result service and the
// adapter's contract with the host. Called members only, plain behaviour.
using System;
using System.Collections;
using Microsoft.VisualStudio.TestTools.Common;

namespace Microsoft.VisualStudio.TestTools.Common
{
    /// <summary>A test type's discovery and result merging.</summary>
    public abstract class Tip
    {
        public abstract TestType TestType { get; }
        public abstract ICollection Load(string location, ProjectData projectData, IWarningHandler warningHandler);
        public abstract void Save(ITestElement[] tests, string location, ProjectData projectData);
        public abstract TestResult MergeResults(TestResult inMemory, TestResultMessage fromTheWire);
    }

    /// <summary>The Test Manager's store of the tests that the Test View lists.</summary>
    public interface ITmi
    {
        ITestElement[] GetTests();
        void AddOrUpdateTests(ICollection tests);
        void ReleaseTests(ICollection tests);
    }

    public interface IWarningHandler
    {
        void Write(object sender, WarningEventArgs ea);
    }

    [Serializable]
    public class WarningEventArgs : EventArgs
    {
        public WarningEventArgs(string warning) { Warning = warning; }
        public string Warning { get; }
    }
}

namespace Microsoft.VisualStudio.TestTools.Exceptions
{
    [Serializable]
    public class EqtDataException : Exception
    {
        public EqtDataException(string message) : base(message) { }
    }
}

namespace Microsoft.VisualStudio.TestTools.Vsip
{
    /// <summary>Registers a test type: its element, its Tip, the file extensions it reads.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RegisterTestTypeNoEditorAttribute : Attribute
    {
        public RegisterTestTypeNoEditorAttribute(Type testType, Type tipType, string[] extensions, int[] iconIds, int nameId)
        {
            TestType = testType;
            TipType = tipType;
            Extensions = extensions;
            IconIds = iconIds;
            NameId = nameId;
        }

        public Type TestType { get; }
        public Type TipType { get; }
        public string[] Extensions { get; }
        public int[] IconIds { get; }
        public int NameId { get; }
    }

    /// <summary>Names the Tip that the test framework creates for a test type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideTipAttribute : Attribute
    {
        public ProvideTipAttribute(Type testType, Type tipType)
        {
            TestType = testType;
            TipType = tipType;
        }

        public Type TestType { get; }
        public Type TipType { get; }
    }

    /// <summary>Names a service that the package provides for a test type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideServiceForTestTypeAttribute : Attribute
    {
        public ProvideServiceForTestTypeAttribute(Type testType, Type serviceType)
        {
            TestType = testType;
            ServiceType = serviceType;
        }

        public Type TestType { get; }
        public Type ServiceType { get; }
    }
}

namespace Microsoft.VisualStudio.TestTools.Tips
{
    /// <summary>The service a test type's package provides: the host calls it when a user opens a result.</summary>
    public interface ITestService
    {
        void ShowTestResult(TestResult result);
    }
}

namespace Microsoft.VisualStudio.TestTools.Execution
{
    /// <summary>Where an adapter hands its results to the host.</summary>
    public interface IResultSink
    {
        void AddResult(TestResultMessage result);
    }

    /// <summary>A run as the host hands it to an adapter.</summary>
    public class RunContext
    {
        public RunContext(Guid runId, IResultSink resultSink)
        {
            RunId = runId;
            ResultSink = resultSink;
        }

        public Guid RunId { get; }
        public IResultSink ResultSink { get; }
    }

    /// <summary>Runs the tests of one test type; the host creates it from ITestElement.Adapter.</summary>
    public interface ITestAdapter
    {
        void Initialize(RunContext runContext);
        void Run(ITestElement testElement);
        void Cleanup();
    }
}
