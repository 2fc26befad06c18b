using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.VisualStudio.TestTools.Common;
using NUnit.Core;
using NUnit.Util;

namespace NUnitForVSTS.NUnitTest
{
    /// <summary>
    /// Drives an NUnit TestLoader: loads an assembly and its tests in NUnit's own test domain, runs
    /// them, and hands the loader's events to the virtual methods that the subclasses override.
    /// </summary>
    internal abstract class TestLoaderEventDispatcher
    {
        private static readonly object servicesLock = new object();
        private static bool servicesStarted;

        private readonly TestLoader _loader = new TestLoader();
        private readonly ManualResetEvent _runFinished = new ManualResetEvent(false);

        protected TestLoaderEventDispatcher(Guid testRunId)
        {
            TestRunId = testRunId;
            StartServices();

            ITestEvents events = _loader.Events;
            events.TestLoaded += (sender, args) => TestIsLoaded(args.Test);
            events.TestStarting += (sender, args) => TestIsStarted(args.TestName);
            events.TestFinished += (sender, args) => TestIsFinished(args.Result);
            events.TestOutput += (sender, args) => WriteOutput(args.TestOutput);
            events.RunFinished += OnRunFinished;
        }

        public Guid TestRunId { get; private set; }

        /// <summary>The tests of the current load or run, keyed by NUnit's full test name.</summary>
        protected IDictionary<string, ITestElement> CurrentTests { get; set; }

        /// <summary>The assembly that the loader holds now.</summary>
        protected string LoadedLocationInLoader { get; private set; }

        /// <summary>
        /// Loads the assembly as the loader's project. A file that is missing or is no assembly
        /// throws here, as NUnit would only report it when its tests are loaded.
        /// </summary>
        protected void LoadAssemblyInLoader(string location)
        {
            if (!File.Exists(location))
                throw new FileNotFoundException("Could not find file '" + location + "'.", location);
            AssemblyName.GetAssemblyName(location);
            _loader.LoadProject(new string[] { location });
            LoadedLocationInLoader = location;
        }

        /// <summary>Loads the test with the given full name, or every test when it is empty.</summary>
        protected void LoadTest(string testName)
        {
            if (String.IsNullOrEmpty(testName))
                _loader.LoadTest();
            else
                _loader.LoadTest(testName);
        }

        protected bool AreTests()
        {
            return _loader.IsTestLoaded;
        }

        protected void UnloadTests()
        {
            _loader.UnloadTest();
            _loader.UnloadProject();
            LoadedLocationInLoader = null;
        }

        /// <summary>Runs the loaded tests that pass the filter and returns when the run has finished.</summary>
        protected void RunTests(ITestFilter filter)
        {
            _runFinished.Reset();
            _loader.RunTests(filter);
            _runFinished.WaitOne();
        }

        protected virtual void TestIsLoaded(ITest test)
        {
        }

        protected virtual void TestIsStarted(TestName testName)
        {
        }

        protected virtual void TestIsFinished(NUnit.Core.TestResult nunitResult)
        {
        }

        protected virtual void RunIsFinished(NUnit.Core.TestResult nunitResult)
        {
        }

        protected virtual void RunFinishedWithError(Exception exception)
        {
        }

        protected virtual void WriteOutput(TestOutput output)
        {
        }

        private void OnRunFinished(object sender, TestEventArgs args)
        {
            try
            {
                if (args.Exception != null)
                    RunFinishedWithError(args.Exception);
                else
                    RunIsFinished(args.Result);
            }
            finally
            {
                _runFinished.Set();
            }
        }

        /// <summary>NUnit's services, which every TestLoader uses, are set up once per process.</summary>
        private static void StartServices()
        {
            lock (servicesLock)
            {
                if (servicesStarted)
                    return;
                ServiceManager.Services.AddService(new SettingsService());
                ServiceManager.Services.AddService(new DomainManager());
                ServiceManager.Services.AddService(new ProjectService());
                ServiceManager.Services.AddService(new TestAgency());
                ServiceManager.Services.InitializeServices();
                servicesStarted = true;
            }
        }
    }
}
