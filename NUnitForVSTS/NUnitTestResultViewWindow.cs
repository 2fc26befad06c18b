/*
 * Shows one test result as plain text in a read-only tool window. ShowResult builds the text
 * through Describe and puts it into the text box that Window hands to the host. A result that is
 * not a UnitTestResult, or whose outcome is not yet final, gets a resource message formatted with
 * the test's name. Any other result gets the full details, one labelled line or block each.
 */
namespace NUnitForVSTS
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Windows.Forms;

    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.TestTools.Common;

    using NUnitForVSTS.Properties;

    /// <summary>
    /// Tool window showing one NUnit test result: test name, outcome, error message, stack trace,
    /// standard output and standard error.
    /// </summary>
    public sealed class NUnitTestResultViewWindow : ToolWindowPane
    {
        /// <summary>
        /// The box is read-only, does not wrap and scrolls both ways, so stack-trace and output
        /// lines keep their own layout.
        /// </summary>
        private readonly TextBox _view = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            WordWrap = false,
            ScrollBars = ScrollBars.Both
        };

        public NUnitTestResultViewWindow()
        {
            Caption = "NUnit Test Result";
        }

        /// <summary>
        /// The host places this control in the window's frame. The same text box is returned every
        /// time, so text set later by ShowResult appears in the frame that is already open.
        /// </summary>
        public override object Window
        {
            get { return _view; }
        }

        internal void ShowResult(TestResult result)
        {
            _view.Text = Describe(result);
        }

        // A result that is no unit test result, or that has no outcome yet, gets its resource
        // string instead of the details.
        private static string Describe(TestResult result)
        {
            UnitTestResult unitResult = result as UnitTestResult;
            // Order matters here: a result that is not a UnitTestResult is reported as invalid
            // before its outcome is checked at all.
            if (unitResult == null)
                return Format(Resources.InvalidTestResult, result);
            if (result.Outcome == TestOutcome.NotExecuted)
                return Format(Resources.ResultsForNotExecutedTest, result);
            if (result.Outcome == TestOutcome.InProgress || result.Outcome == TestOutcome.Pending)
                return Format(Resources.ResultsForIncompleteTest, result);

            StringBuilder text = new StringBuilder();
            text.AppendLine("Test: " + result.Test.HumanReadableId);
            text.AppendLine("Outcome: " + result.Outcome);
            // ErrorInfo's message is used when ErrorInfo is set, and the plain ErrorMessage only
            // otherwise.
            text.AppendLine("Error message: " + (result.ErrorInfo != null ? result.ErrorInfo.Message : result.ErrorMessage));
            text.AppendLine("Stack trace:");
            text.AppendLine(unitResult.ErrorStackTrace);
            text.AppendLine("Standard output:");
            text.AppendLine(unitResult.StdOut);
            text.AppendLine("Standard error:");
            text.AppendLine(unitResult.StdErr);
            return text.ToString();
        }

        private static string Format(string format, TestResult result)
        {
            // Each resource format gets the test's name as {0}. The current UI culture is used
            // because the text is shown to the user.
            return String.Format(CultureInfo.CurrentUICulture, format, result.Test.Name);
        }
    }
}
