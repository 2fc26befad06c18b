/*
 * Shows a test result by getting the package's result tool window (instance 0, created on first
 * request), putting the result's text into it and then showing its frame.
 */
namespace NUnitForVSTS
{
    using System;

    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.TestTools.Common;
    using Microsoft.VisualStudio.TestTools.Tips;

    using NUnitForVSTS.Properties;

    /// <summary>The package's ITestService: shows an NUnit test result in the result window.</summary>
    internal class NUnitTestService : ITestService
    {
        private readonly Package _package;

        public NUnitTestService(Package package)
        {
            _package = package;
        }

        public void ShowTestResult(TestResult result)
        {
            NUnitTestResultViewWindow window =
                _package.FindToolWindow(typeof(NUnitTestResultViewWindow), 0, true) as NUnitTestResultViewWindow;
            // When no window or no frame can be had, a NotSupportedException with the resource
            // message is thrown instead.
            if (window == null || window.Frame == null)
                throw new NotSupportedException(Resources.ResultWindowCouldNotBeCreated);

            window.ShowResult(result);
            // The text is set before Show, so the window opens with the new result. A failing
            // HRESULT from Show becomes an exception.
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }
    }
}
