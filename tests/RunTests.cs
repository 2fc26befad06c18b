/*
 * Tests the NUnit adapter through a hosted Visual Studio instance. The first test loads the sample
 * assembly's tests through a tip, runs them, and checks each outcome and the captured output. The
 * second test runs copies of a test whose assembly path or class no longer resolves. The third
 * test calls the tip's MergeResults directly on hand-built results, with no IDE involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Exceptions;
using NUnitForVSTS;
using NUnitForVSTS.NUnitTest;
using VisualStudioHost;
using Xunit;

namespace Tests
{
    public class RunTests
    {
        [Fact]
        public void AdapterRunsEachTestAndHandsItsResultToTheHost()
        {
            VisualStudio ide = new VisualStudio("Tests");
            Tip tip = ide.CreateTip(typeof(NUnitTestPackage));
            // The tip loads the sample tests and the Tmi registers them, so GetTests returns them
            // for the run below.
            ide.Tmi.AddOrUpdateTests(tip.Load(DiscoverTests.Sample, null, new DiscoverTests.Warnings()));

            // Results are keyed by test name, so ToDictionary throws if two sample tests share a
            // name.
            Dictionary<string, UnitTestResult> results = ide.Run(tip, ide.Tmi.GetTests())
                .Cast<UnitTestResult>().ToDictionary(result => result.Test.Name);

            // The sample declares seven test methods, and the six names read below fill the count,
            // so Ignored yields no result.
            Assert.Equal(6, results.Count);
            Assert.Equal(TestOutcome.Passed, results["Passes"].Outcome);
            Assert.True(results["Passes"].Duration > TimeSpan.Zero);
            Assert.Equal(TestOutcome.Failed, results["FailsAnAssertion"].Outcome);
            // The message carries the assertion's own text "two and two", preceded by two spaces.
            Assert.StartsWith("  two and two", results["FailsAnAssertion"].ErrorInfo.Message);
            Assert.Contains("FailsAnAssertion", results["FailsAnAssertion"].ErrorStackTrace);
            Assert.Equal(TestOutcome.Failed, results["Throws"].Outcome);
            // The exception text arrives as the single text message, not through ErrorInfo.
            Assert.Contains("thrown by the test", results["Throws"].TextMessages.Single());
            Assert.Contains("to standard output", results["WritesOutput"].StdOut);
            Assert.Contains("to standard error", results["WritesOutput"].StdErr);
            // First and Second have empty bodies, so they fail only because BrokenFixture's
            // fixture set-up throws.
            Assert.Equal(TestOutcome.Failed, results["First"].Outcome);
            Assert.Equal(TestOutcome.Failed, results["Second"].Outcome);
        }

        [Fact]
        public void AdapterReportsATestWhoseAssemblyIsGoneAsAnErrorAndOneWhoseClassIsGoneAsNotRunnable()
        {
            VisualStudio ide = new VisualStudio("Tests");
            Tip tip = ide.CreateTip(typeof(NUnitTestPackage));
            // Two copies of one sample test are made: one points at an assembly path that does not
            // exist, and the other names a class the assembly lacks.
            UnitTest test = DiscoverTests.Load(DiscoverTests.Sample).First();
            UnitTest moved = (UnitTest)test.Clone();
            // CodeBase is set through reflection, not through a direct property assignment.
            typeof(UnitTest).GetProperty("CodeBase").SetValue(moved, "/nowhere/SampleTests.dll");
            UnitTest renamed = (UnitTest)test.Clone();
            typeof(UnitTest).GetProperty("FullyQualifiedClassName").SetValue(renamed, "SampleTests.Gone");

            // Outcomes are compared in input order: the missing assembly gives Error, and the
            // missing class gives NotRunnable.
            Assert.Equal(new[] { TestOutcome.Error, TestOutcome.NotRunnable },
                ide.Run(tip, new[] { moved, renamed }).Select(result => result.Outcome).ToArray());
        }

        [Fact]
        public void MergeResultsAggregatesKeepsOnlyTheOutcomeWithoutAnInMemoryResultAndRejectsOtherMessages()
        {
            NUnitTestTip tip = new NUnitTestTip(new Tmi());
            UnitTest test = DiscoverTests.Load(DiscoverTests.Sample).First();
            Guid runId = Guid.NewGuid();
            // The in-memory result from "here" says Failed, while each wire result from "there"
            // says Passed and carries StdOut.
            UnitTestResult inMemory = new UnitTestResult("here", runId, test) { Outcome = TestOutcome.Failed };
            Func<UnitTestResult> wire = () => new UnitTestResult("there", runId, test) { Outcome = TestOutcome.Passed, StdOut = "out" };

            // When merged, the in-memory outcome wins, and the wire result's output is added to
            // it.
            TestResult merged = tip.MergeResults(inMemory, wire());
            Assert.Equal(TestOutcome.Failed, merged.Outcome);
            Assert.Equal("out", ((UnitTestResult)merged).StdOut);

            // With no in-memory result, only the wire outcome and computer name survive, and
            // StdOut is dropped.
            TestResult fresh = tip.MergeResults(null, wire());
            Assert.Equal(TestOutcome.Passed, fresh.Outcome);
            Assert.Equal("there", fresh.ComputerName);
            Assert.Null(((UnitTestResult)fresh).StdOut);

            // A message that is not a UnitTestResult is rejected with EqtDataException.
            Assert.Throws<EqtDataException>(() => tip.MergeResults(inMemory, new Message()));
        }

        /// <summary>
        /// This is a minimal non-result message, used only to trigger the rejection above.
        /// </summary>
        private class Message : TestResultMessage
        {
            public Message() : base("there", null) { }
        }
    }
}
