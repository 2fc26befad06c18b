// Part of the stand-in for Visual Studio 2008 (the host program): the Test Manager's store of the
// tests that the Test View lists, kept in memory by test id.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.TestTools.Common;

namespace VisualStudioHost
{
    public class Tmi : ITmi
    {
        private readonly Dictionary<TestId, ITestElement> _tests = new Dictionary<TestId, ITestElement>();

        public ITestElement[] GetTests()
        {
            return _tests.Values.ToArray();
        }

        public void AddOrUpdateTests(ICollection tests)
        {
            foreach (ITestElement test in tests)
                _tests[test.Id] = test;
        }

        public void ReleaseTests(ICollection tests)
        {
            foreach (ITestElement test in tests)
                _tests.Remove(test.Id);
        }
    }
}
