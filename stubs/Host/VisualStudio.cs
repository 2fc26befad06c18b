// Stand-in for Visual Studio 2008 itself, the host program, which is not rebuilt: a solution of
// projects with their build outputs, the solution and build events, the Test Manager, package
// loading with its load-key check, and the test window's run of tests through their adapter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Execution;
using Microsoft.VisualStudio.TestTools.Vsip;

namespace VisualStudioHost
{
    public class VisualStudio : IServiceProvider, IResultSink
    {
        public const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";

        private readonly List<Project> _projects = new List<Project>();
        private readonly Dictionary<Project, List<ProjectItem>> _items = new Dictionary<Project, List<ProjectItem>>();
        private readonly Dictionary<Project, Guid> _projectIds = new Dictionary<Project, Guid>();
        private readonly IdeObject _solutionEvents = IdeObject.Of(IdeObject.Create<SolutionEvents>());
        private readonly IdeObject _buildEvents = IdeObject.Of(IdeObject.Create<BuildEvents>());
        private readonly List<TestResultMessage> _results = new List<TestResultMessage>();
        private readonly IVsSolution _vsSolution = IdeObject.Create<IVsSolution>();

        public VisualStudio(string solutionName)
        {
            Tmi = new Tmi();
            Solution solution = IdeObject.Create<Solution>();
            IdeObject.Of(solution).Set("Projects", Collection<Projects>(_projects));
            Events events = IdeObject.Create<Events>();
            IdeObject.Of(events).Set("SolutionEvents", _solutionEvents).Set("BuildEvents", _buildEvents);
            DTE = IdeObject.Create<DTE>();
            IdeObject.Of(DTE).Set("Solution", solution).Set("Events", events);
            // GetProperty answers only VSPROPID_SolutionBaseName here, giving the name passed to
            // the constructor. Every other property returns E_NOTIMPL, whereas Visual Studio's
            // IVsSolution answers many more.
            IdeObject.Of(_vsSolution)
                .Answer("GetProjectOfUniqueName", args => Answer(args, 1, Hierarchy((string)args[0])))
                .Answer("GetProperty", args => (int)args[0] == (int)__VSPROPID.VSPROPID_SolutionBaseName
                    ? Answer(args, 1, solutionName) : VSConstants.E_NOTIMPL);
        }

        public Tmi Tmi { get; }
        public DTE DTE { get; }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(ITmi))
                return Tmi;
            if (serviceType == typeof(DTE))
                return DTE;
            if (serviceType == typeof(SVsSolution))
                return _vsSolution;
            return null;
        }

        /// <summary>Adds a project whose build outputs the given assembly, to the solution or into a solution folder.</summary>
        public Project AddProject(string uniqueName, string outputAssembly, Project solutionFolder = null)
        {
            Project project = NewProject(uniqueName, CSharpProjectKind);
            SetOutput(project, outputAssembly);
            Add(project, solutionFolder);
            return project;
        }

        public Project AddSolutionFolder(string name)
        {
            Project folder = NewProject(name, EnvDTE80.ProjectKinds.vsProjectKindSolutionFolder);
            Add(folder, null);
            return folder;
        }

        /// <summary>Points the project's active configuration at another build output.</summary>
        public void SetOutput(Project project, string outputAssembly)
        {
            string fullPath = Path.GetDirectoryName(Path.GetFullPath(outputAssembly)) + Path.DirectorySeparatorChar;
            IdeObject.Of(project).Set("Properties", PropertySet(("FullPath", fullPath), ("OutputFileName", Path.GetFileName(outputAssembly))));
            Configuration configuration = IdeObject.Create<Configuration>();
            // OutputPath is empty here, so the whole output directory sits in the project's
            // FullPath. In a real C# project, FullPath is the project folder and OutputPath is the
            // relative build folder, such as bin\Debug\.
            IdeObject.Of(configuration).Set("Properties", PropertySet(("OutputPath", "")));
            ConfigurationManager manager = IdeObject.Create<ConfigurationManager>();
            IdeObject.Of(manager).Set("ActiveConfiguration", configuration);
            IdeObject.Of(project).Set("ConfigurationManager", manager);
        }

        public void OpenSolution()
        {
            _solutionEvents.Raise("Opened");
        }

        public void Build(Project project, bool success)
        {
            // The event always reports the Debug configuration and the Any CPU platform, whatever
            // the project uses. Visual Studio passes the configuration and platform that were
            // actually built.
            _buildEvents.Raise("OnBuildProjConfigDone", project.UniqueName, "Debug", "Any CPU", "Debug", success);
        }

        /// <summary>
        /// Loads a package as Visual Studio 2008 does without the SDK: it needs a valid package load
        /// key in the package's resources. This stand-in can verify none, so it refuses every package.
        /// </summary>
        public void LoadPackage(Type packageType)
        {
            ProvideLoadKeyAttribute loadKey = packageType.GetCustomAttribute<ProvideLoadKeyAttribute>();
            string resource = packageType.Assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith("VSPackage.resources"));
            string key = loadKey == null || resource == null ? null
                : new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), packageType.Assembly).GetString(loadKey.ResourceId.ToString());
            if (key == null)
                throw new InvalidOperationException("Package '" + packageType.FullName + "' has no package load key (resource "
                    + loadKey?.ResourceId + "): Visual Studio refuses to load it.");
            throw new InvalidOperationException("Package '" + packageType.FullName + "': its package load key can't be verified here, so Visual Studio refuses to load it.");
        }

        /// <summary>Creates the Tip that the package registers for its test type, with the Test Manager.</summary>
        public Tip CreateTip(Type packageType)
        {
            return (Tip)Activator.CreateInstance(packageType.GetCustomAttribute<ProvideTipAttribute>().TipType, Tmi);
        }

        /// <summary>Runs each test through the adapter it names, and merges each result through the Tip.</summary>
        public List<TestResult> Run(Tip tip, IEnumerable<ITestElement> tests)
        {
            Guid runId = Guid.NewGuid();
            List<TestResult> merged = new List<TestResult>();
            foreach (ITestElement test in tests)
            {
                ITestAdapter adapter = (ITestAdapter)Activator.CreateInstance(Type.GetType(test.Adapter, true));
                _results.Clear();
                adapter.Initialize(new RunContext(runId, this));
                adapter.Run(test);
                adapter.Cleanup();
                foreach (TestResultMessage result in _results)
                    merged.Add(tip.MergeResults(new UnitTestResult(Environment.MachineName, runId, test), result));
            }
            return merged;
        }

        void IResultSink.AddResult(TestResultMessage result)
        {
            _results.Add(result);
        }

        private Project NewProject(string uniqueName, string kind)
        {
            Project project = IdeObject.Create<Project>();
            _items[project] = new List<ProjectItem>();
            _projectIds[project] = Guid.NewGuid();
            IdeObject.Of(project).Set("UniqueName", uniqueName).Set("Name", Path.GetFileNameWithoutExtension(uniqueName))
                .Set("Kind", kind).Set("ProjectItems", Collection<ProjectItems>(_items[project]));
            return project;
        }

        private void Add(Project project, Project solutionFolder)
        {
            if (solutionFolder == null)
            {
                _projects.Add(project);
                return;
            }
            ProjectItem item = IdeObject.Create<ProjectItem>();
            IdeObject.Of(item).Set("SubProject", project);
            _items[solutionFolder].Add(item);
        }

        private IVsHierarchy Hierarchy(string uniqueName)
        {
            Project project = _projectIds.Keys.FirstOrDefault(candidate => candidate.UniqueName == uniqueName);
            if (project == null)
                return null;
            IVsHierarchy hierarchy = IdeObject.Create<IVsHierarchy>();
            // The hierarchy answers only the project-id GUID of its root item. Any other item or
            // property gives E_NOTIMPL, unlike a real project hierarchy.
            IdeObject.Of(hierarchy).Answer("GetGuidProperty", args => (uint)args[0] == VSConstants.VSITEMID_ROOT
                && (int)args[1] == (int)__VSHPROPID.VSHPROPID_ProjectIDGuid ? Answer(args, 2, _projectIds[project]) : VSConstants.E_NOTIMPL);
            return hierarchy;
        }

        private static object Answer(object[] args, int outIndex, object value)
        {
            args[outIndex] = value;
            return value == null ? VSConstants.E_FAIL : VSConstants.S_OK;
        }

        private static T Collection<T>(IEnumerable items) where T : class
        {
            T collection = IdeObject.Create<T>();
            IdeObject.Of(collection).Answer("GetEnumerator", args => items.GetEnumerator());
            return collection;
        }

        private static Properties PropertySet(params (string Name, object Value)[] values)
        {
            Properties properties = IdeObject.Create<Properties>();
            IdeObject.Of(properties).Answer("Item", args =>
            {
                Property property = IdeObject.Create<Property>();
                IdeObject.Of(property).Set("Value", values.First(value => value.Name == (string)args[0]).Value);
                return property;
            });
            return properties;
        }
    }
}
