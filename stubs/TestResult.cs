// Stand-in for Visual Studio 2008's test framework (Microsoft.VisualStudio.QualityTools.Common and
// the unit test type's object model), which is not served: test results, their outcomes and the
// outcome aggregation. Called members only, plain behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.VisualStudio.TestTools.Common
{
    /// <summary>Outcomes, the most severe first: an aggregation keeps the most severe.</summary>
    public enum TestOutcome
    {
        /// <summary>
        /// This stub lists seven outcomes. The framework's TestOutcome also has others, such as
        /// Timeout, Aborted and Inconclusive.
        /// </summary>
        Error,
        Failed,
        NotRunnable,
        NotExecuted,
        Passed,
        InProgress,
        Pending
    }

    public static class TestOutcomeHelper
    {
        public static TestOutcome GetAggregationOutcome(TestResult[] results)
        {
            return results.Min(result => result.Outcome);
        }
    }

    [Serializable]
    public sealed class TestResultId
    {
        public TestResultId(Guid runId, TestId testId)
        {
            RunId = runId;
            TestId = testId;
        }

        public Guid RunId { get; }
        public TestId TestId { get; }
    }

    /// <summary>What an adapter sends back to the host, and the base of every result.</summary>
    [Serializable]
    public abstract class TestResultMessage
    {
        protected TestResultMessage(string computerName, TestResultId id)
        {
            ComputerName = computerName;
            Id = id;
        }

        public string ComputerName { get; }
        public TestResultId Id { get; }
    }

    [Serializable]
    public class TestResultErrorInfo
    {
        public TestResultErrorInfo(string message) { Message = message; }
        public string Message { get; }
    }

    [Serializable]
    public class TraceInfo
    {
        private readonly StringBuilder _trace = new StringBuilder();
        public void AppendTrace(string text) { _trace.Append(text); }
        public override string ToString() { return _trace.ToString(); }
    }

    [Serializable]
    public abstract class TestResult : TestResultMessage
    {
        protected TestResult(string computerName, Guid runId, ITestElement test)
            : base(computerName, new TestResultId(runId, test.Id))
        {
            Test = test;
            Outcome = TestOutcome.Pending;
        }

        protected TestResult(TestResult copy)
            : base(copy.ComputerName, copy.Id)
        {
            Test = copy.Test;
            Outcome = copy.Outcome;
            ErrorMessage = copy.ErrorMessage;
            ErrorInfo = copy.ErrorInfo;
            StartTime = copy.StartTime;
            EndTime = copy.EndTime;
            Duration = copy.Duration;
            TextMessages.AddRange(copy.TextMessages);
        }

        public ITestElement Test { get; }
        public TestOutcome Outcome { get; set; }
        public string ErrorMessage { get; set; }
        public TestResultErrorInfo ErrorInfo { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration { get; set; }
        public List<string> TextMessages { get; } = new List<string>();
        public void AddTextMessage(string message) { TextMessages.Add(message); }
    }

    /// <summary>The result of one unit test, with its stack trace and captured output.</summary>
    [Serializable]
    public class UnitTestResult : TestResult
    {
        public UnitTestResult(string computerName, Guid runId, ITestElement test)
            : base(computerName, runId, test) { }

        public UnitTestResult(TestResult copy)
            : base(copy)
        {
            if (copy is UnitTestResult unit)
            {
                ErrorStackTrace = unit.ErrorStackTrace;
                StdOut = unit.StdOut;
                StdErr = unit.StdErr;
                TraceInfo = unit.TraceInfo;
            }
        }

        public string ErrorStackTrace { get; set; }
        public string StdOut { get; set; }
        public string StdErr { get; set; }
        public TraceInfo TraceInfo { get; private set; } = new TraceInfo();
    }
}
