/*
 * Builds UnitTestResult objects stamped with this machine's name and the given run id. The error
 * overloads build on CreateResult, each adding fields to what the simpler one sets.
 */
using System;
using Microsoft.VisualStudio.TestTools.Common;

namespace NUnitForVSTS.NUnitTest
{
    internal static class ResultFactory
    {
        public static UnitTestResult CreateErrorResult(UnitTest nunitTest, Exception e, Guid testRunId)
        {
            // Reuses the message overload, so Outcome is already Error; this overload then adds
            // the exception's message as error info and its stack trace.
            UnitTestResult result = CreateErrorResult(nunitTest, e.Message, testRunId);
            result.ErrorInfo = new TestResultErrorInfo(e.Message);
            result.ErrorStackTrace = e.StackTrace;
            result.ErrorMessage = e.Message;

            return result;
        }

        public static UnitTestResult CreateErrorResult(UnitTest nunitTest, String message, Guid testRunId)
        {
            UnitTestResult result = CreateResult(nunitTest, testRunId);
            result.Outcome = TestOutcome.Error;
            result.ErrorMessage = message;
            return result;
        }

        public static UnitTestResult CreateResult(ITestElement test, Guid testRunId)
        {
            return new UnitTestResult(Environment.MachineName, testRunId, test);
        }
    }
}
