using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Execution;

namespace NUnitForVSTS.NUnitTest
{
    /// <summary>
    /// Runs NUnit tests for the host's test execution: the adapter that UnitTest.Adapter names.
    /// Each result goes to the run's result sink.
    /// </summary>
    public class NUnitTestAdapter : ITestAdapter
    {
        private RunContext _runContext;

        public void Initialize(RunContext runContext)
        {
            _runContext = runContext;
        }

        /// <summary>
        /// Runs one test as a class run of its own. A test whose assembly can't be loaded gets an
        /// error result.
        /// </summary>
        public void Run(ITestElement testElement)
        {
            UnitTest test = (UnitTest)testElement;
            IDictionary<ITestElement, UnitTestResult> results;
            try
            {
                TestLoaderExecutionEventDispatcher dispatcher = new TestLoaderExecutionEventDispatcher(_runContext.RunId);
                results = dispatcher.ExecuteTestForClass(new List<UnitTest> { test });
            }
            catch (Exception ex)
            {
                results = new Dictionary<ITestElement, UnitTestResult>();
                results.Add(test, ResultFactory.CreateErrorResult(test, ex, _runContext.RunId));
            }

            foreach (UnitTestResult result in results.Values)
                _runContext.ResultSink.AddResult(result);
        }

        public void Cleanup()
        {
            _runContext = null;
        }
    }
}
