/*
 * Registers an assembly through RegPkg for Visual Studio 9.0 on install and unregisters it on
 * uninstall, then reruns the IDE's setup. Both Install and Uninstall call the base class first,
 * build the same description from the "path" install parameter, and end with RunSetup. RunSetup
 * finds the IDE executable in the local machine registry and waits for "devenv /setup" to finish.
 */
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Tools;
using Microsoft.Win32;

namespace NUnitInstaller{
    /// <summary>
    /// RunInstaller(true) lets installer tools discover this class and run its Install and
    /// Uninstall overrides.
    /// </summary>
    [RunInstaller(true)]
    public class InstallerClass : Installer{
        protected override void Dispose(bool disposing){
            if(disposing && components != null){
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private System.ComponentModel.IContainer components = null;
        
        private void InitializeComponent(){
            components = new System.ComponentModel.Container();
        }
        
        public InstallerClass(){
            InitializeComponent();
        }
        public override void Install(IDictionary stateSaver){
            base.Install(stateSaver);
            RegPkg.Register(GetParseResult());
            RunSetup();
        }
        public override void Uninstall(IDictionary savedState){
            base.Uninstall(savedState);
            RegPkg.Unregister(GetParseResult());
            RunSetup();
        }
        private RegPkg.ParseResult GetParseResult()
        {
            // The installer must supply "path"; a null value makes Path.Combine throw. For
            // example, "C:\X" gives "C:\X\PrivateAssemblies\NUnitTest.dll".
            string path = Context.Parameters["path"];          
            return new RegPkg.ParseResult()
            {
                registryRoot = "Software\\Microsoft\\VisualStudio\\9.0",
                fileName = Path.Combine(Path.Combine(path, "PrivateAssemblies"), "NUnitTest.dll"),
                registrationMethod = RegistrationMethod.CodeBase
            };
        }
        private void RunSetup()
        {
            RegistryKey sRegKey = Registry.LocalMachine.OpenSubKey(
                      @"SOFTWARE\Microsoft\VisualStudio\9.0\Setup\VS");
            string sEnvPath = null;                
            if(sRegKey != null){
                sEnvPath = sRegKey.GetValue("EnvironmentPath") as string;
                sRegKey.Close();
                // A missing key, an empty value or a nonexistent file skips setup without raising
                // an error.
                if(!string.IsNullOrEmpty(sEnvPath)){
                    if(File.Exists(sEnvPath)){
                        using(Process devenv = Process.Start(sEnvPath, "/setup"))
                            if(devenv != null) devenv.WaitForExit();
                    }
                }
            }
        }
    }
}
