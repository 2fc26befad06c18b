using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Exceptions;

namespace NUnitForVSTS.NUnitTest
{
    /// <summary>
    /// Tip for NUnit tests: it discovers tests through SourceFileExplorer and merges run results.
    /// Save does nothing.
    /// </summary>
    public class NUnitTestTip : Tip
    {
        private ITmi _tmi;
        public NUnitTestTip(ITmi tmi)
        {
            _tmi = tmi;
        }
        
        /// <summary>
        /// Gets the test type of tip.
        /// </summary>
        public override TestType TestType
        {
            get { return UnitTest.NUnitTestType; }
        }

        /// <summary>
        /// Loads NUnit tests from the file specified in the location parameter
        /// </summary>
        /// <param name="location">The test location to discover.</param>
        /// <param name="projectData">The project data to apply to the test.</param>
        /// <param name="warningHandler">The warning handler.</param>
        /// <returns>Collection of ITestElement satisfying input location.</returns>
        public override ICollection Load(String location, ProjectData projectData, IWarningHandler warningHandler)
        {
            SourceFileExplorer explorer = new SourceFileExplorer();
            ICollection nunitTests = explorer.Read(location, projectData, warningHandler);
            Trace.WriteLine(
            String.Format(CultureInfo.CurrentUICulture,
                VSPackage.NUnitTestTip_AmountTestsLoaded, nunitTests.Count));
            return nunitTests;
        }

        /// <summary>
        /// Saving the tests is not supported; this does nothing.
        /// </summary>
        /// <param name="tests">Test list to save.</param>
        /// <param name="location">Test location to save to.</param>
        /// <param name="projectData">Project data.</param>
        public override void Save(ITestElement[] tests, String location, ProjectData projectData)
        {
        }

        /// <summary>
        /// Merges a test result coming from the adapter.
        /// </summary>
        /// <param name="inMemory">The in memory test result.</param>
        /// <param name="fromTheWire">The test result that came back from remote execution.</param>
        /// <returns>The merged result in the requested runtype format.</returns>
        public override TestResult MergeResults(TestResult inMemory, TestResultMessage fromTheWire)
        {
            // A message from the wire that is not a TestResult is rejected with EqtDataException.
            TestResult result = fromTheWire as TestResult;
            if (fromTheWire == null || result == null)
            {
                throw new EqtDataException("MergeResults");
            }

            if (!(result is UnitTestResult))
            {
                // Results are always returned as UnitTestResult.
                result = new UnitTestResult(result);
            }

            if (inMemory == null)
            {
                // With no in-memory result, a fresh result keeps only the wire's computer, run id,
                // test and outcome. All other wire data is dropped.
                TestResult newResult = new UnitTestResult(fromTheWire.ComputerName,
                    fromTheWire.Id.RunId, result.Test);
                newResult.Outcome = result.Outcome;
                return newResult;
            }
            else if (fromTheWire != null)
            {
                if (inMemory != null)
                {
                    // The outcome is the aggregate of the in-memory and wire results.
                    result.Outcome = TestOutcomeHelper.GetAggregationOutcome(new TestResult[] { inMemory, result });
                }

                return result;
            }
            else
            {
                return inMemory;
            }
        }
    }
}
