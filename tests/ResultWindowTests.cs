/*
 * Runs the failing sample test through the simulated IDE, then sites the NUnit package and shows
 * results through its ITestService, reading the text of the tool window's TextBox. It checks that
 * a failed result shows its assertion message and a stack trace naming the test, and that a result
 * which was not executed shows a fixed message naming the test instead.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.TestTools.Common;
using Microsoft.VisualStudio.TestTools.Tips;
using NUnitForVSTS;
using VisualStudioHost;
using Xunit;

namespace Tests
{
    public class ResultWindowTests
    {
        [Fact]
        public void TestServiceShowsAResultInTheResultWindowAndAResultItCannotShowAsItsResourceString()
        {
            VisualStudio ide = new VisualStudio("Solution");
            Tip tip = ide.CreateTip(typeof(NUnitTestPackage));
            ITestElement failing = DiscoverTests.Load(DiscoverTests.Sample).Single(test => test.Name == "FailsAnAssertion");
            // Single fails unless the run returned exactly one result for the one test.
            TestResult result = ide.Run(tip, new[] { failing }).Single();

            // The using block disposes the package once the checks are done.
            using (NUnitTestPackage package = PackageTests.Site(ide))
            {
                ITestService service = (ITestService)package.GetService(typeof(ITestService));
                service.ShowTestResult(result);
                TextBox view = (TextBox)package.FindToolWindow(typeof(NUnitTestResultViewWindow), 0, false).Window;
                Assert.True(view.Visible);
                Assert.Contains("two and two", view.Text);
                // If "Stack trace:" is absent, IndexOf gives -1 and Substring throws, so this line
                // also checks that the heading is present.
                Assert.Contains("FailsAnAssertion", view.Text.Substring(view.Text.IndexOf("Stack trace:")));

                // A new result that was never run, marked NotExecuted, stands for a result that
                // the window cannot show.
                service.ShowTestResult(new UnitTestResult("here", Guid.NewGuid(), failing) { Outcome = TestOutcome.NotExecuted });
                Assert.Equal("The test result for 'FailsAnAssertion' can't be created, because the test was not executed", view.Text);
            }
        }
    }
}
