using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.VisualStudio.TestTools.Common;

namespace NUnitForVSTS.NUnitTest
{
    /// <summary>Reads the NUnit tests of a built assembly as test elements.</summary>
    internal class SourceFileExplorer
    {
        /// <summary>
        /// Returns one UnitTest per NUnit test of the assembly that is not ignored. A location that
        /// can't be loaded is reported to the warning handler and gives no tests.
        /// </summary>
        public ICollection Read(string location, ProjectData projectData, IWarningHandler warningHandler)
        {
            try
            {
                TestLoaderDiscoverEventDispatcher dispatcher = new TestLoaderDiscoverEventDispatcher(Guid.NewGuid());
                return new List<ITestElement>(dispatcher.DiscoverTests(location, projectData));
            }
            catch (Exception ex)
            {
                warningHandler.Write(this, new WarningEventArgs(
                    String.Format(CultureInfo.CurrentCulture, "{0}: {1}", location, ex.Message)));
                return new List<ITestElement>();
            }
        }
    }
}
