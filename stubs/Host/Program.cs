// Stand-in for Visual Studio 2008 itself (devenv and its test window), the host program, which is
// not rebuilt. Commands:
//   run ASSEMBLY...        loads the NUnit tests of each assembly through the package's Tip, runs
//                          each through its adapter and prints name, outcome and first message line
//   open ASSEMBLY...       opens a solution of one project per assembly, upon which the package is
//                          autoloaded: Visual Studio 2008 refuses it without a package load key
//   install DIR            runs the installer's custom action with path=DIR
//   uninstall DIR          runs its uninstall
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TestTools.Common;
using NUnitForVSTS;
using NUnitInstaller;

namespace VisualStudioHost
{
    public static class Program
    {
        // The context that exists as soon as a solution is open (UICONTEXT_SolutionExists).
        private static readonly Guid SolutionExists = new Guid("f1536ef8-92ec-443c-9ed7-fdadf150da82");

        public static int Main(string[] args)
        {
            string[] operands = args.Skip(1).ToArray();
            try
            {
                switch (args.FirstOrDefault())
                {
                    case "run" when operands.Length > 0:
                        return Run(operands);
                    case "open" when operands.Length > 0:
                        return Open(operands);
                    case "install" when operands.Length == 1:
                        RunInstaller(operands[0], true);
                        return 0;
                    case "uninstall" when operands.Length == 1:
                        RunInstaller(operands[0], false);
                        return 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            Console.Error.WriteLine("usage: VisualStudioHost run ASSEMBLY... | open ASSEMBLY... | install DIR | uninstall DIR");
            return 2;
        }

        private static int Run(string[] assemblies)
        {
            VisualStudio ide = new VisualStudio("Tests");
            Tip tip = ide.CreateTip(typeof(NUnitTestPackage));
            foreach (string assembly in assemblies)
            {
                string name = Path.GetFileNameWithoutExtension(assembly);
                ide.Tmi.AddOrUpdateTests(tip.Load(Path.GetFullPath(assembly),
                    new ProjectData(Guid.Empty, "Tests", name, name), new ConsoleWarnings()));
            }

            foreach (TestResult result in ide.Run(tip, ide.Tmi.GetTests()))
            {
                string message = result.TextMessages.FirstOrDefault() ?? result.ErrorMessage ?? "";
                Console.WriteLine("{0}  {1}  {2}", result.Test.HumanReadableId, result.Outcome,
                    message.Split('\n')[0].Trim());
            }
            return 0;
        }

        private static int Open(string[] assemblies)
        {
            VisualStudio ide = new VisualStudio("Tests");
            foreach (string assembly in assemblies)
                ide.AddProject(Path.GetFileNameWithoutExtension(assembly) + ".csproj", assembly);

            foreach (ProvideAutoLoadAttribute autoLoad in typeof(NUnitTestPackage).GetCustomAttributes<ProvideAutoLoadAttribute>())
            {
                if (autoLoad.LoadGuid == SolutionExists)
                    ide.LoadPackage(typeof(NUnitTestPackage));
            }
            ide.OpenSolution();
            return 0;
        }

        /// <summary>Runs the custom action as Windows Installer does, with the parameter path.</summary>
        private static void RunInstaller(string directory, bool install)
        {
            InstallerClass installer = new InstallerClass();
            installer.Context = new InstallContext();
            installer.Context.Parameters["path"] = Path.GetFullPath(directory);
            if (install)
                installer.Install(new Hashtable());
            else
                installer.Uninstall(new Hashtable());
        }

        private class ConsoleWarnings : IWarningHandler
        {
            public void Write(object sender, WarningEventArgs ea)
            {
                Console.Error.WriteLine("warning: " + ea.Warning);
            }
        }
    }
}
