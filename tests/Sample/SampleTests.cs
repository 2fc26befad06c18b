/*
 * Provides NUnit fixtures that the adapter tests load and run, each method giving one distinct
 * outcome or output.
 */
using System;
using NUnit.Framework;

namespace SampleTests
{
    [TestFixture]
    public class Calculations
    {
        [Test]
        public void Passes()
        {
            Assert.AreEqual(4, 2 + 2);
        }

        [Test]
        public void FailsAnAssertion()
        {
            // Because 2 + 2 is 4, this assertion always fails with the message "two and two".
            Assert.AreEqual(5, 2 + 2, "two and two");
        }

        [Test]
        public void Throws()
        {
            throw new InvalidOperationException("thrown by the test");
        }

        [Test]
        public void WritesOutput()
        {
            Console.Out.WriteLine("to standard output");
            Console.Error.WriteLine("to standard error");
        }

        /// <summary>
        /// The Ignore attribute keeps this method out of the run results.
        /// </summary>
        [Test, Ignore("not run")]
        public void Ignored()
        {
        }
    }

    [TestFixture]
    public class BrokenFixture
    {
        /// <summary>
        /// Throwing here makes every test in the fixture fail, even though their bodies are empty.
        /// </summary>
        [TestFixtureSetUp]
        public void SetUpFixture()
        {
            throw new InvalidOperationException("fixture set-up failed");
        }

        [Test]
        public void First()
        {
        }

        [Test]
        public void Second()
        {
        }
    }
}
