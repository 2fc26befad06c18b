namespace NUnitForVSTS
{
    using System;

    using EnvDTE;
    using Microsoft.VisualStudio.TestTools.Common;
    using NUnitForVSTS.NUnitTest;

    /// <summary>
    /// The host's services as the package uses them: the Test Manager, the IDE and the NUnit Tip.
    /// </summary>
    public class ServiceProvider
    {
        private readonly IServiceProvider _provider;
        private Tip _tip;

        public ServiceProvider(IServiceProvider provider)
        {
            Check.NotNull(provider, "provider");
            _provider = provider;
        }

        /// <summary>Gets the Test Manager's store of tests, or null outside a test-enabled host.</summary>
        public ITmi Tmi
        {
            get { return GetService<ITmi>(typeof(ITmi)); }
        }

        public DTE DTE
        {
            get { return GetService<DTE>(typeof(DTE)); }
        }

        /// <summary>Gets the Tip that loads NUnit tests into the Test Manager; made on first use.</summary>
        public Tip Tip
        {
            get
            {
                if (_tip == null)
                    _tip = new NUnitTestTip(Tmi);
                return _tip;
            }
        }

        public T GetService<T>(Type serviceType) where T : class
        {
            return _provider.GetService(serviceType) as T;
        }
    }
}
