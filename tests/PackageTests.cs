using System;
using System.IO;
using System.Linq;
using EnvDTE;
using Microsoft.VisualStudio.TestTools.Common;
using NUnitForVSTS;
using VisualStudioHost;
using Xunit;

// NUnit captures the console of the whole process while it runs tests, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PackageTests
    {
        /// <summary>Visual Studio refuses the package, which has no load key; the test sites it itself.</summary>
        internal static NUnitTestPackage Site(VisualStudio ide)
        {
            // LoadPackage must throw InvalidOperationException; if it does not, Site fails the
            // test before siting anything.
            Assert.Throws<InvalidOperationException>(() => ide.LoadPackage(typeof(NUnitTestPackage)));
            NUnitTestPackage package = new NUnitTestPackage();
            package.SetSite(ide);
            return package;
        }

        [Fact]
        public void PackageReloadsAProjectsTestsOnSolutionOpenAndOnASuccessfulBuild()
        {
            VisualStudio ide = new VisualStudio("Solution");
            Project project = ide.AddProject("SampleTests.csproj", DiscoverTests.Sample, ide.AddSolutionFolder("Folder"));
            using (Site(ide))
            {
                ide.OpenSolution();
                ITestElement[] tests = ide.Tmi.GetTests();
                // Opening the solution loads the project's assembly, which gives six tests.
                Assert.Equal(6, tests.Length);
                Assert.All(tests, test => Assert.Equal("SampleTests.csproj", test.ProjectData.ProjectRelativePath));
                Assert.All(tests, test => Assert.Equal("Solution", test.ProjectData.SolutionName));
                Assert.All(tests, test => Assert.NotEqual(Guid.Empty, test.ProjectData.ProjectId));

                // A build of a project that is no longer in the solution leaves the tests.
                IdeObject.Of(ide.DTE.Events.BuildEvents).Raise("OnBuildProjConfigDone", "Removed.csproj", "Debug", "Any CPU", "Debug", true);
                Assert.Equal(6, ide.Tmi.GetTests().Length);

                // The project's output now points to the stubs assembly, which gives no NUnit
                // tests.
                ide.SetOutput(project, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VisualStudioStubs.dll"));
                // A build passed false leaves the six tests in place.
                ide.Build(project, false);
                Assert.Equal(6, ide.Tmi.GetTests().Length);
                // A build passed true reloads from the new output, so the store empties.
                ide.Build(project, true);
                Assert.Empty(ide.Tmi.GetTests());
            }
        }

        [Fact]
        public void AboutBoxNamesThePackage()
        {
            using (NUnitTestPackage package = Site(new VisualStudio("Solution")))
            {
                string name, details, id;
                package.OfficialName(out name);
                package.ProductDetails(out details);
                package.ProductID(out id);
                // The name, details and id are compared together, in that order.
                Assert.Equal(new[] { "NUnit Tests for Visual Studio", "NUnit Tests integration in Visual Studio", "Version 1.0" },
                    new[] { name, details, id });
            }
        }
    }
}
