/*
 * Checks what discovery yields when the sample test assembly is loaded through the Tip that the
 * simulated Visual Studio host creates for the NUnit test package. Load builds that Tip, passes it
 * fixed project data and casts every returned element to UnitTest. ResultWindowTests reuses Load
 * and Sample. One case checks a readable assembly: the test names, the class, namespace and
 * storage data, and ids that stay the same across loads. The other checks that a file that cannot
 * be loaded gives no tests and exactly one warning that names it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.Common;
using NUnitForVSTS;
using NUnitForVSTS.NUnitTest;
using VisualStudioHost;
using Xunit;

namespace Tests
{
    public class DiscoverTests
    {
        /// <summary>
        /// Resolved against the test run's base directory, so SampleTests.dll has to be copied next
        /// to the test binaries.
        /// </summary>
        internal static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleTests.dll");

        /// <summary>
        /// Without a handler, the warnings go to a fresh Warnings that no caller can read, so a
        /// test that checks warnings passes its own. Cast&lt;UnitTest&gt; throws
        /// InvalidCastException if the Tip returns any other kind of element.
        /// </summary>
        internal static List<UnitTest> Load(string location, IWarningHandler warnings = null)
        {
            Tip tip = new VisualStudio("Tests").CreateTip(typeof(NUnitTestPackage));
            ProjectData data = new ProjectData(Guid.Empty, "Tests", "SampleTests", "SampleTests.csproj");
            return tip.Load(location, data, warnings ?? new Warnings()).Cast<UnitTest>().ToList();
        }

        [Fact]
        public void LoadReturnsOneUnitTestPerTestThatIsNotIgnored()
        {
            List<UnitTest> tests = Load(Sample);

            // The names are sorted before the comparison because the order that Load returns is
            // not part of the contract. ClassName is the short class name, without the namespace
            // that FullyQualifiedClassName carries.
            Assert.Equal(new[] { "BrokenFixture.First", "BrokenFixture.Second", "Calculations.FailsAnAssertion",
                "Calculations.Passes", "Calculations.Throws", "Calculations.WritesOutput" },
                tests.Select(test => test.ClassName + "." + test.Name).OrderBy(name => name));
            UnitTest passes = tests.Single(test => test.Name == "Passes");
            Assert.Equal("SampleTests.Calculations", passes.FullyQualifiedClassName);
            Assert.Equal("SampleTests", passes.Namespace);
            Assert.Equal("SampleTests.Calculations.Passes", passes.HumanReadableId);
            Assert.Equal(Sample, passes.CodeBase);
            Assert.Equal(Sample, passes.Storage);
            Assert.Equal("SampleTests.csproj", passes.ProjectData.ProjectRelativePath);
            Assert.Equal(UnitTest.NUnitTestType, passes.TestType);
            // A second, separate load must give the same Id for the same test, so the id has to
            // come from something stable rather than the fresh Guid that TestElement's default
            // constructor draws.
            Assert.Equal(passes.Id, Load(Sample).Single(test => test.Name == "Passes").Id);
        }

        [Fact]
        public void LocationThatCannotBeLoadedGivesAWarningAndNoTests()
        {
            Warnings warnings = new Warnings();

            Assert.Empty(Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Missing.dll"), warnings));
            // Assert.Single fails unless exactly one warning arrived, and that warning must
            // contain the missing file's name.
            Assert.Contains("Missing.dll", Assert.Single(warnings.Received));
        }

        /// <summary>
        /// Keeps every warning's text in the order it arrives, so a test can count the warnings and
        /// read them.
        /// </summary>
        internal class Warnings : IWarningHandler
        {
            public List<string> Received { get; } = new List<string>();

            public void Write(object sender, WarningEventArgs ea)
            {
                Received.Add(ea.Warning);
            }
        }
    }
}
