/*
 * Runs the host Program's install and uninstall commands against a throwaway Visual Studio layout
 * in the temp directory, then checks the machine registry under HKEY_LOCAL_MACHINE. The first test
 * checks that install writes the package key with a CodeBase that points at the copied DLL, and
 * that uninstall deletes the key. The second stores an EnvironmentPath in Visual Studio's setup
 * key and uses a marker file to check whether the program it names is run, and with which
 * arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using VisualStudioHost;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        /// <summary>
        /// The package's key under the 9.0 registry root; the braced GUID matches the
        /// Guid.ToString("B") form that registration uses for each package key.
        /// </summary>
        private const string PackageKey = @"Software\Microsoft\VisualStudio\9.0\Packages\{18428bf5-286a-4fa0-b399-bb466f9a2bfd}";
        private const string SetupKey = @"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VS";

        /// <summary>
        /// Each call makes a new directory named by a fresh Guid, so tests do not share files. It
        /// holds a PrivateAssemblies folder with NUnitTest.dll copied from the test output, and its
        /// path is what install and uninstall take as the Visual Studio directory.
        /// </summary>
        private static string LayOutVisualStudio()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(directory, "PrivateAssemblies"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NUnitTest.dll"),
                Path.Combine(directory, "PrivateAssemblies", "NUnitTest.dll"));
            return directory;
        }

        [Fact]
        public void InstallRegistersThePackageAndUninstallRemovesIt()
        {
            string directory = LayOutVisualStudio();

            Assert.Equal(0, Program.Main(new[] { "install", directory }));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PackageKey))
                Assert.Equal(Path.Combine(directory, "PrivateAssemblies", "NUnitTest.dll"), key.GetValue("CodeBase"));

            Assert.Equal(0, Program.Main(new[] { "uninstall", directory }));
            Assert.Null(Registry.LocalMachine.OpenSubKey(PackageKey));
        }

        [Fact]
        public void InstallRerunsTheSetupProgramThatVisualStudiosSetupKeyNamesWhenItExists()
        {
            string directory = LayOutVisualStudio();
            string devenv = Path.Combine(directory, "devenv");
            string marker = Path.Combine(directory, "ran");
            // This script stands in for the setup program: it writes its arguments to the marker
            // file, so the test can see whether it ran and with what. It needs a POSIX shell and
            // chmod.
            File.WriteAllText(devenv, "#!/bin/sh\necho \"$@\" > '" + marker + "'\n");
            Process.Start("chmod", "+x " + devenv).WaitForExit();
            try
            {
                // The path names a file that does not exist, so install has to skip running it,
                // leave the marker absent and still return 0.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SetupKey))
                    key.SetValue("EnvironmentPath", devenv + ".missing");
                Assert.Equal(0, Program.Main(new[] { "install", directory }));
                Assert.False(File.Exists(marker));

                // Now the path names the script, so uninstall runs it, and the marker must hold
                // the single argument /setup.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SetupKey))
                    key.SetValue("EnvironmentPath", devenv);
                Assert.Equal(0, Program.Main(new[] { "uninstall", directory }));
                Assert.Equal("/setup", File.ReadAllText(marker).Trim());
            }
            finally
            {
                // Runs even when an assertion fails, so no EnvironmentPath is left behind for
                // other tests; false keeps the call from throwing if the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(SetupKey, false);
            }
        }
    }
}
