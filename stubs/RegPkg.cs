// Stand-in for RegPkg, the Visual Studio SDK's package registration tool (namespace
// Microsoft.VisualStudio.Tools), which is not served. It does the real work on the registry:
// Register writes <root>\Packages\{guid} for each package class of the file, Unregister removes it.
using System;
using System.Reflection;
using Microsoft.VisualStudio.Shell;
using Microsoft.Win32;

namespace Microsoft.VisualStudio.Tools
{
    public static class RegPkg
    {
        public class ParseResult
        {
            public string registryRoot;
            public string fileName;
            public RegistrationMethod registrationMethod;
        }

        public static void Register(ParseResult options)
        {
            Assembly assembly = Assembly.LoadFrom(options.fileName);
            foreach (Type package in PackageTypes(assembly))
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PackageKey(options, package)))
                {
                    key.SetValue("Class", package.FullName);
                    if (options.registrationMethod == RegistrationMethod.CodeBase)
                        key.SetValue("CodeBase", options.fileName);
                    else
                        key.SetValue("Assembly", assembly.FullName);
                }
            }
        }

        public static void Unregister(ParseResult options)
        {
            foreach (Type package in PackageTypes(Assembly.LoadFrom(options.fileName)))
                Registry.LocalMachine.DeleteSubKeyTree(PackageKey(options, package), false);
        }

        private static Type[] PackageTypes(Assembly assembly)
        {
            return Array.FindAll(assembly.GetTypes(), type => type.IsSubclassOf(typeof(Package)) && !type.IsAbstract);
        }

        private static string PackageKey(ParseResult options, Type package)
        {
            return options.registryRoot + "\\Packages\\" + package.GUID.ToString("B");
        }
    }
}
