/*
 * Finds the NUnit tests in an assembly that are not ignored and wraps each as a UnitTest.
 * DiscoverTests loads the assembly through the base class and asks it to load the tests. The
 * TestIsLoaded override then converts the loaded tree into CurrentTests, keyed by full test name.
 * _data carries the project data only while DiscoverTests runs, so the conversion must happen
 * inside that call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio.TestTools.Common;
using NUnit.Core;

namespace NUnitForVSTS.NUnitTest
{
    internal class TestLoaderDiscoverEventDispatcher : TestLoaderEventDispatcher
    {
        private ProjectData _data;

        public TestLoaderDiscoverEventDispatcher(Guid testRunId)
            : base(testRunId)
        {

        }

        protected override void TestIsLoaded(NUnit.Core.ITest test)
        {
            base.TestIsLoaded(test);
            ConvertLoadedTest(test, LoadedLocationInLoader, _data);
        }

        public IEnumerable<ITestElement> DiscoverTests(string location, ProjectData data)
        {
            _data = data;
            CurrentTests = new Dictionary<string, ITestElement>();
            LoadAssemblyInLoader(location);
            LoadTest(String.Empty);

            if (AreTests())
            {
                UnloadTests();
            }

            _data = null;
            return CurrentTests.Values;
        }

        private void ConvertLoadedTest(ITest test, string location, ProjectData data)
        {
            // Depth-first walk with an explicit stack. Suites add only their children, and ignored
            // leaves are left out but still searched for children.
            Stack<ITest> tests = new Stack<ITest>();
            tests.Push(test);

            while (tests.Count != 0)
            {
                test = tests.Pop();
                if (!test.IsSuite)
                {
                    if (test.RunState != RunState.Ignored)
                    {
                        Trace.WriteLine("Test: " + test.TestName.FullName + " Converted");
                        UnitTest unitTest = new UnitTest(test, location);
                        unitTest.ProjectData = data;
                        unitTest.Storage = location;
                        // Add throws if two tests share a full name, so a duplicate stops the
                        // conversion.
                        CurrentTests.Add(test.TestName.FullName, unitTest);
                    }
                }

                if (test.Tests != null)
                {
                    foreach (ITest currentTest in test.Tests)
                    {
                        tests.Push(currentTest);
                    }
                }
            }
        }
    }
}
