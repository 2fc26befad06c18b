/*
 * Runs the chosen tests of one test class through NUnit and turns NUnit's events into
 * UnitTestResults. ExecuteTestForClass maps each test's class and method name to its element,
 * loads the class, runs it through a name filter and returns the results that the event overrides
 * filled in. TestIsStarted creates the current result, output events fill the shared stdout and
 * stderr buffers, and TestIsFinished copies outcome, timing and buffers into that result. An error
 * inside a handler, or a setup or teardown failure, marks every result created so far as failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Microsoft.VisualStudio.TestTools.Common;
using NUnit.Core;
using NUnit.Core.Filters;

namespace NUnitForVSTS.NUnitTest
{
    internal class TestLoaderExecutionEventDispatcher : TestLoaderEventDispatcher
    {
        private IDictionary<ITestElement, UnitTestResult> _testResults;
        private UnitTestResult _currentTestResult;
        private StringBuilder _error = new StringBuilder();
        private StringBuilder _stdOut = new StringBuilder();

        public TestLoaderExecutionEventDispatcher(Guid testRunId)
            : base(testRunId)
        {

        }

        public IDictionary<ITestElement, UnitTestResult> ExecuteTestForClass(List<UnitTest> testClass)
        {
            // Every call starts with fresh results, current result, test map and output buffers.
            // An empty list returns an empty dictionary without loading anything.
            _testResults = new Dictionary<ITestElement, UnitTestResult>();
            _currentTestResult = null;
            if (testClass.Count == 0)
            {
                return _testResults;
            }
            CurrentTests = new Dictionary<string, ITestElement>();
            _error = new StringBuilder();
            _stdOut = new StringBuilder();
            // Only the first test's CodeBase is loaded for the whole list, so every test in it
            // must come from the same assembly.
            LoadAssemblyInLoader(testClass[0].CodeBase);
            
            SimpleNameFilter filter = new SimpleNameFilter();

            foreach (UnitTest test in testClass)
            {
                string fullName = test.FullyQualifiedClassName + "." + test.Name;
                // The key must equal the full name NUnit reports in TestIsStarted, e.g. class
                // Ns.Fixture and test Adds give Ns.Fixture.Adds. A repeated name makes Add throw.
                CurrentTests.Add(fullName, test);
                filter.Add(fullName);
            }

            // Only the first test's class is loaded.
            LoadTest(testClass[0].FullyQualifiedClassName);

            if (AreTests())
            {
                RunTests(filter);
                UnloadTests();
            }
            else
            {
                // When nothing loaded, each requested test still gets a NotRunnable result rather
                // than none.
                foreach (UnitTest test in testClass)
                {
                    UnitTestResult result = ResultFactory.CreateResult(test, this.TestRunId);
                    result.Outcome = TestOutcome.NotRunnable;
                    _testResults.Add(test, result);
                }
            }

            return _testResults;
        }

        protected override void TestIsStarted(TestName testName)
        {
            // Until the started test is found, no result is current, so its finish changes none.
            _currentTestResult = null;
            try
            {
                // An unknown name throws KeyNotFoundException and a second start of the same test
                // throws ArgumentException; either way the catch marks every result so far as
                // failed.
                ITestElement test = CurrentTests[testName.FullName];
                _currentTestResult = ResultFactory.CreateResult(test, this.TestRunId);
                _testResults.Add(test, _currentTestResult);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(AppDomain.CurrentDomain.Id);
                WriteErrorSituation(ex.Message, ex.StackTrace);
            }
        }

        protected override void RunIsFinished(NUnit.Core.TestResult nunitResult)
        {
            base.RunIsFinished(nunitResult);
            try
            {
                // A setup or teardown failure belongs to no single test, so it is written into
                // every result.
                if (nunitResult.IsFailure && (nunitResult.FailureSite == FailureSite.TearDown || nunitResult.FailureSite == FailureSite.SetUp))
                {
                    WriteErrorSituation(nunitResult.Message, nunitResult.StackTrace);
                }
            }
            catch (Exception ex)
            {
                WriteErrorSituation(ex.Message, ex.StackTrace);
            }
        }
        protected override void RunFinishedWithError(Exception exception)
        {
            try
            {
                // The text joins the shared stderr buffer, which TestIsFinished copies into a
                // result.
                if (exception != null && _error != null)
                {
                    _error.AppendLine(exception.Message);
                    _error.AppendLine(exception.StackTrace);
                }

            }
            catch (Exception ex)
            {
                WriteErrorSituation(ex.Message, ex.StackTrace);
            }
        }

        protected override void TestIsFinished(NUnit.Core.TestResult nunitResult)
        {
            try
            {
                if (_currentTestResult == null)
                    return;
                // Passed only on success; a result that is neither failure nor success also counts
                // as Failed.
                if (nunitResult.IsFailure)
                {
                    _currentTestResult.Outcome = TestOutcome.Failed;
                }
                else if (nunitResult.IsSuccess)
                {
                    _currentTestResult.Outcome = TestOutcome.Passed;
                }
                else
                {
                    _currentTestResult.Outcome = TestOutcome.Failed;
                }
                _currentTestResult.EndTime = DateTime.Now;
                // NUnit's Time is in seconds, e.g. 0.25 gives 250 ms, and the start time is set
                // that far back from now.
                _currentTestResult.Duration = TimeSpan.FromMilliseconds(nunitResult.Time * 1000);
                _currentTestResult.StartTime = _currentTestResult.EndTime - _currentTestResult.Duration;

            
                if (nunitResult.StackTrace != null)
                {
                    _currentTestResult.ErrorInfo = new TestResultErrorInfo(nunitResult.Message);
                    _currentTestResult.ErrorStackTrace = nunitResult.StackTrace;
                }

                if (nunitResult.Message != null)
                {
                    _currentTestResult.AddTextMessage(nunitResult.Message);
                }

                // The buffers are reset only per ExecuteTestForClass call, so each result receives
                // all output written in the run up to its finish.
                _currentTestResult.StdErr = _error.ToString();
                _currentTestResult.StdOut = _stdOut.ToString();
            }
            catch (Exception ex)
            {
                WriteErrorSituation(ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets every result created so far to Failed and adds the message. When a stack trace is
        /// present, it and the message become the error info.
        /// </summary>
        private void WriteErrorSituation(String message, String stacktrace)
        {
            if (_testResults != null)
            {
                foreach (KeyValuePair<ITestElement, UnitTestResult> result in _testResults)
                {
                    UnitTestResult testResult = result.Value;
                    testResult.Outcome = TestOutcome.Failed;
                    if (stacktrace != null)
                    {
                        testResult.ErrorInfo = new TestResultErrorInfo(message);
                        testResult.ErrorStackTrace = stacktrace;
                    }

                    if (message != null)
                    {
                        testResult.AddTextMessage(message);
                    }
                }
            }
        }

        protected override void WriteOutput(TestOutput output)
        {
            try
            {
                // Error and Out text is buffered until a test finishes. Trace text goes straight
                // to the current result and is dropped when none is current. Any other type is
                // treated as stdout.
                switch (output.Type)
                {
                    case TestOutputType.Error:
                        if (_error != null)
                        {
                            _error.AppendLine(output.Text);
                        }
                        break;
                    case TestOutputType.Out:
                        if (_stdOut != null)
                        {
                            _stdOut.AppendLine(output.Text);
                        }
                        break;
                    case TestOutputType.Trace:
                        if (_currentTestResult != null)
                        {
                            _currentTestResult.TraceInfo.AppendTrace(output.Text);
                        }
                        break;
                    default:
                        if (_stdOut != null)
                        {
                            _stdOut.AppendLine(output.Text);
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                WriteErrorSituation(e.Message, e.StackTrace);
            }
        }
    }
}
