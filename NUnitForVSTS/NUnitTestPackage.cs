/*
 * Registers a Visual Studio package that supplies the NUnit test service and keeps the test list
 * in step with the solution's build output. Initialize publishes the static instance and the
 * service provider, then subscribes to solution-open and build-done events. Opening a solution
 * refreshes every project found in the tree, and a successful project build refreshes just that
 * project. A refresh first releases the project's NUnit test elements from the test manager, then
 * loads tests again from the project's output assembly through the tip. All helpers read Services,
 * so they can only run after Initialize has set it.
 */
namespace NUnitForVSTS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using EnvDTE;
    using EnvDTE80;

    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TestTools.Common;
    using Microsoft.VisualStudio.TestTools.Vsip;
    using Microsoft.VisualStudio.TestTools.Tips;

    using System.ComponentModel.Design;
    using System.IO;
    using VSConstants = Microsoft.VisualStudio.VSConstants;

    using NUnitForVSTS.NUnitTest;
    using NUnitTestElement = NUnitForVSTS.NUnitTest.UnitTest;

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    ///
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </summary>

    [ProvideToolWindowAttribute(typeof(NUnitTestResultViewWindow), Orientation=ToolWindowOrientation.Left, Style=VsDockStyle.MDI)]
    [InstalledProductRegistration(true, "NUnit Test for VSTS", null, null)]
    [PackageRegistration(UseManagedResourcesOnly = true, RegisterUsing = RegistrationMethod.CodeBase)]
    [ProvideAutoLoad("{f1536ef8-92ec-443c-9ed7-fdadf150da82}")]
    [ProvideLoadKey("Standard", "1.0", "NUnit Test for VSTS", "Sample Vendor", 1)]
    [Guid("18428BF5-286A-4fa0-B399-BB466F9A2BFD")]
    [RegisterTestTypeNoEditorAttribute(typeof(NUnitTestElement), typeof(NUnitTestTip), new string[] { ".exe", ".dll" },
        new int[] { 102, 102 }, 101)]
    [ProvideTip(typeof(NUnitTestElement), typeof(NUnitTestTip))]
    [ProvideServiceForTestType(typeof(NUnitTestElement), typeof(ITestService))]
    [ComVisible(true)]
    [DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\9.0")]
    public sealed class NUnitTestPackage : Package, IVsInstalledProduct
    {
        // Set in Initialize and cleared in Dispose; Instance reads it.
        private static NUnitTestPackage instance;
        // These fields hold the DTE event objects for as long as the package lives, so the
        // handlers attached in Initialize stay referenced.
        private BuildEvents buildEvents;
        private SolutionEvents solutionEvents;
        private ServiceProvider _serviceProvider;
        public ServiceProvider Services
        {
            get { return _serviceProvider; }
            private set { _serviceProvider = value; }
        }

        internal static NUnitTestPackage Instance
        {
            get
            {
                // Debug.Assert only fires in debug builds; a release build returns null here if
                // the package isn't initialized.
                System.Diagnostics.Debug.Assert(instance != null, "Package needs to be created before Instance is called.");
                return instance;
            }
        }

        /// <summary>
        /// Hooks the solution and build events and provides the result service for the NUnit test
        /// type.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            instance = this;
            // Created before the event hookups below, because every event handler reaches the DTE,
            // the test manager and the tip through Services.
            Services = new ServiceProvider(this);
            ((IServiceContainer)this).AddService(typeof(ITestService), CreateTestService);

            Events events = Services.DTE.Events;
            solutionEvents = events.SolutionEvents;
            solutionEvents.Opened += OnSolutionOpened;
            solutionEvents.ProjectAdded += OnProjectAdded;
            buildEvents = events.BuildEvents;
            // Only the build-done event refreshes tests after a build; the ProjectAdded handler is
            // attached but has an empty body.
            buildEvents.OnBuildProjConfigDone += OnBuildProjConfigDone;
        }

        // Callback passed to AddService; the service container calls it to create the ITestService
        // object.
        private object CreateTestService(IServiceContainer container, Type serviceType)
        {
            return new NUnitTestService(this);
        }

        private void OnProjectAdded(Project project)
        {
        }

        private void OnSolutionOpened()
        {
            IEnumerable<Project> projects = FindAllProjects();
            foreach (Project proj in projects)
                RefreshTests(proj);
        }

        private void OnBuildProjConfigDone(string project, string projectConfig, string platform, string solutionConfig, bool success)
        {
            // A failed build leaves the existing tests untouched. FindProject returns null for an
            // unknown name, which both refresh steps then ignore.
            if (success)
                RefreshTests(FindProject(project));
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the service and clears the static instance only on an explicit dispose, not
            // when finalizing.
            if (disposing)
            {
                ((IServiceContainer)this).RemoveService(typeof(ITestService));
                instance = null;
            }
            base.Dispose(disposing);
        }

        private void RefreshTests(Project project)
        {
            // Removal comes first because AddOrUpdateTests only adds or replaces, so a test method
            // deleted from the assembly would otherwise stay listed.
            RemoveNUnitTests(project);
            AddNUnitTests(project);
        }

        private void RemoveNUnitTests(Project project)
        {
            ITmi tmi = Services.Tmi;
            // A build of a project that the lookup can't find in the solution removes nothing.
            if (tmi != null && project != null)
            {
                ArrayList elements = new ArrayList();
                // Matches NUnit elements whose project-relative path equals the project's unique
                // name; if UniqueName is null, every NUnit test in the solution is released.
                IEnumerable<ITestElement> nunitTests = tmi.GetTests()
                    .Where(test => test is NUnitTestElement
                    && (project.UniqueName == null || test.ProjectData.ProjectRelativePath == project.UniqueName));

                foreach (ITestElement element in nunitTests)
                    elements.Add(element);

                // ReleaseTests is called only when at least one element matched.
                if (elements.Count > 0)
                    tmi.ReleaseTests(elements);
            }
        }

        private void AddNUnitTests(Project project)
        {
            Solution solution = Services.DTE.Solution;
            ITmi tmi = Services.Tmi;

            if (solution != null && tmi != null && project != null)
            {
                // Falls back to Guid.Empty when the hierarchy lookup fails, so tests are still
                // added with an empty project id.
                Guid projectId = GetProjectId(project);
                String solutionName = GetSolutionName();
                ProjectData projectData = new ProjectData(projectId, solutionName, project.Name, project.UniqueName);
                string path = GetProjectTargetPath(project);

                // A null or empty path means the output location couldn't be read, and nothing is
                // loaded.
                if (!string.IsNullOrEmpty(path))
                {
                    string extension = Path.GetExtension(path);
                    // Exact, case-sensitive comparison against the same two extensions listed in
                    // the test-type registration attribute.
                    if (extension == ".dll" || extension == ".exe")
                        UpdateTests(tmi, path, projectData);
                }
            }
        }
        
        // Depth-first search over top-level projects and their nested sub-projects, returning the
        // first hit or null. A null name matches the first project visited.
        private Project FindProject(string projectUniqueName)
        {
            Solution solution = Services.DTE.Solution;
            foreach (Project proj in solution.Projects)
            {
                // No kind check here, so a solution folder whose unique name matches is returned
                // as well.
                if (projectUniqueName == null || proj.UniqueName == projectUniqueName)
                    return proj;

                Project project = FindProject(projectUniqueName, proj.ProjectItems);
                if (project != null)
                    return project;
            }

            return null;
        }

        private Project FindProject(string projectUniqueName, ProjectItems parent)
        {
            // Only items that carry a SubProject are followed, which is how projects nested in
            // solution folders are reached.
            foreach (ProjectItem item in parent)
            {
                if (item.SubProject != null)
                {
                    if (projectUniqueName == null || item.SubProject.UniqueName == projectUniqueName)
                        return item.SubProject;
                    Project project = FindProject(projectUniqueName, item.SubProject.ProjectItems);
                    if (project != null)
                        return project;
                }
            }

            return null;
        }

        private IEnumerable<Project> FindAllProjects()
        {
            List<Project> projects = new List<Project>();

            Solution solution = Services.DTE.Solution;
            foreach (Project proj in solution.Projects)
            {
                // Solution folders are left out of the list but still searched, so a project
                // inside folder Tests is listed while Tests itself is not.
                if (proj.Kind != EnvDTE80.ProjectKinds.vsProjectKindSolutionFolder)
                {
                    projects.Add(proj);
                }
                    
                FindAllProjects(projects, proj.ProjectItems);
            }

            return projects;
        }

        private void FindAllProjects(ICollection<Project> projects, ProjectItems parent)
        {
            foreach (ProjectItem item in parent)
            {
                Project proj = item.SubProject;
                if (proj != null)
                {
                    if (proj.Kind != EnvDTE80.ProjectKinds.vsProjectKindSolutionFolder)
                        projects.Add(proj);
                    FindAllProjects(projects, proj.ProjectItems);
                }
            }
        }

        private Guid GetProjectId(Project project)
        {
            try
            {
                IVsHierarchy hierarchy = GetVsHierarchyFromProject(project);
                Guid projectId;
                // The HRESULT is ignored; a null hierarchy throws here and the catch below turns
                // that into Guid.Empty.
                hierarchy.GetGuidProperty(VSConstants.VSITEMID_ROOT, (int)__VSHPROPID.VSHPROPID_ProjectIDGuid, out projectId);
                return projectId;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        private IVsHierarchy GetVsHierarchyFromProject(Project project)
        {
            IVsSolution solution = Services.GetService<IVsSolution>(typeof(SVsSolution));
            IVsHierarchy ivsHierarchy;
            solution.GetProjectOfUniqueName(project.UniqueName, out ivsHierarchy);
            return ivsHierarchy;
        }

        private string GetSolutionName()
        {
            IVsSolution solution = Services.GetService<IVsSolution>(typeof(SVsSolution));
            object solutionName;
            // Reads the solution's base name; the HRESULT is not checked before the cast.
            solution.GetProperty((int)__VSPROPID.VSPROPID_SolutionBaseName, out solutionName);
            return (string)solutionName;
        }

        private void UpdateTests(ITmi tmi, string storage, ProjectData projectData)
        {
            // Load warnings go only to trace output through WarningHandler.
            IWarningHandler warningHandler = new WarningHandler();
            // The tip reads the tests from the assembly at storage and tags each one with
            // projectData, which ties it to the project for later removal.
            var tests = Services.Tip.Load(storage, projectData, warningHandler);
            tmi.AddOrUpdateTests(tests);
        }

        private string GetProjectTargetPath(Project project)
        {
            try
            {
                // The output path comes from the active configuration, while the project directory
                // and file name come from the project's own properties.
                Configuration config = project.ConfigurationManager.ActiveConfiguration;
                if (config != null)
                {
                    string path = (string)project.Properties.Item("FullPath").Value;
                    string outputPath = (string)config.Properties.Item("OutputPath").Value;
                    string outputFileName = (string)project.Properties.Item("OutputFileName").Value;

                    // Example: FullPath src\Lib\, OutputPath bin\Debug\ and OutputFileName Lib.dll
                    // give src\Lib\bin\Debug\Lib.dll. If OutputPath is rooted, Path.Combine
                    // returns it and drops the project directory.
                    return Path.Combine(Path.Combine(path, outputPath), outputFileName);
                }
            }
            catch (Exception)
            { 
            }
            // Reached when there is no active configuration or any property lookup throws, for
            // example in a project type without these properties.
            return null;
        }

        #region IVsInstalledProduct
        public int IdBmpSplash(out uint pIdBmp)
        {
            // Zero reports no splash bitmap.
            pIdBmp = 0;
            return VSConstants.S_OK;
        }

        public int IdIcoLogoForAboutbox(out uint pIdIco)
        {
            // The same resource id the test-type registration attribute gives for the file icons.
            pIdIco = 102;
            return VSConstants.S_OK;
        }

        public int OfficialName(out string pbstrName)
        {
            pbstrName = "NUnit Tests for Visual Studio";
            return VSConstants.S_OK;
        }

        public int ProductDetails(out string pbstrProductDetails)
        {
            pbstrProductDetails = "NUnit Tests integration in Visual Studio";
            return VSConstants.S_OK;
        }

        public int ProductID(out string pbstrPID)
        {
            pbstrPID = "Version 1.0";
            return VSConstants.S_OK;
        }
        #endregion
    }

    /// <summary>
    /// Passed to Tip.Load; Trace.Write sends each warning's text to the trace listeners with no
    /// line break added.
    /// </summary>
    [Serializable]
    internal class WarningHandler : IWarningHandler
    {
        public void Write(object sender, WarningEventArgs ea)
        {
            System.Diagnostics.Trace.Write(ea.Warning);
        }
    }
}
