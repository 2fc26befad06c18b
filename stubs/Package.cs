// Stand-in for the package framework of the Visual Studio SDK (Microsoft.VisualStudio.Shell's
// Package, ToolWindowPane and the registration attributes a package wears). The served
// Microsoft.VisualStudio.Shell.15.0 needs WPF when a package is sited, which does not run here.
// Plain behaviour: a package is sited with a service provider, keeps its own services and creates
// its tool windows in a Windows Forms frame.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IServiceProvider, IServiceContainer, IDisposable
    {
        private ServiceContainer _services = new ServiceContainer();
        private readonly Dictionary<Type, ToolWindowPane> _toolWindows = new Dictionary<Type, ToolWindowPane>();

        /// <summary>Sites the package in the host, whose services it falls back on, and initializes it.</summary>
        public void SetSite(IServiceProvider site)
        {
            _services = new ServiceContainer(site);
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        public object GetService(Type serviceType)
        {
            return _services.GetService(serviceType);
        }

        void IServiceContainer.AddService(Type serviceType, object serviceInstance) { _services.AddService(serviceType, serviceInstance); }
        void IServiceContainer.AddService(Type serviceType, object serviceInstance, bool promote) { _services.AddService(serviceType, serviceInstance, promote); }
        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback) { _services.AddService(serviceType, callback); }
        void IServiceContainer.AddService(Type serviceType, ServiceCreatorCallback callback, bool promote) { _services.AddService(serviceType, callback, promote); }
        void IServiceContainer.RemoveService(Type serviceType) { _services.RemoveService(serviceType); }
        void IServiceContainer.RemoveService(Type serviceType, bool promote) { _services.RemoveService(serviceType, promote); }

        /// <summary>Returns the tool window of the given type, creating it and its frame when asked to.</summary>
        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            if (!_toolWindows.TryGetValue(toolWindowType, out pane) && create)
            {
                pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
                pane.Frame = new WindowFrame(pane);
                _toolWindows[toolWindowType] = pane;
            }
            return pane;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>A tool window: its content is the Windows Forms control that Window returns.</summary>
    public abstract class ToolWindowPane
    {
        public string Caption { get; set; }
        public abstract object Window { get; }
        public object Frame { get; set; }
    }

    /// <summary>The frame that shows a tool window: a form holding the pane's control.</summary>
    internal sealed class WindowFrame : IVsWindowFrame
    {
        private const int NotImplemented = unchecked((int)0x80004001);
        private readonly ToolWindowPane _pane;
        private Form _form;

        public WindowFrame(ToolWindowPane pane) { _pane = pane; }

        public int Show()
        {
            if (_form == null || _form.IsDisposed)
            {
                _form = new Form { Text = _pane.Caption };
                Control content = (Control)_pane.Window;
                content.Dock = DockStyle.Fill;
                _form.Controls.Add(content);
            }
            _form.Show();
            return VSConstants.S_OK;
        }

        public int ShowNoActivate() { return Show(); }
        public int Hide() { _form?.Hide(); return VSConstants.S_OK; }
        public int IsVisible() { return _form != null && _form.Visible ? VSConstants.S_OK : VSConstants.S_FALSE; }
        public int IsOnScreen(out int pfOnScreen) { pfOnScreen = IsVisible() == VSConstants.S_OK ? 1 : 0; return VSConstants.S_OK; }
        public int CloseFrame(uint grfSaveOptions) { _form?.Close(); return VSConstants.S_OK; }
        public int GetFramePos(VSSETFRAMEPOS[] pdwSFP, out Guid pguidRelativeTo, out int px, out int py, out int pcx, out int pcy) { pguidRelativeTo = Guid.Empty; px = py = pcx = pcy = 0; return NotImplemented; }
        public int SetFramePos(VSSETFRAMEPOS dwSFP, ref Guid rguidRelativeTo, int x, int y, int cx, int cy) { return NotImplemented; }
        public int GetGuidProperty(int propid, out Guid pguid) { pguid = Guid.Empty; return NotImplemented; }
        public int SetGuidProperty(int propid, ref Guid rguid) { return NotImplemented; }
        public int GetProperty(int propid, out object pvar) { pvar = null; return NotImplemented; }
        public int SetProperty(int propid, object var) { return NotImplemented; }
        public int QueryViewInterface(ref Guid riid, out IntPtr ppv) { ppv = IntPtr.Zero; return NotImplemented; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
        public RegistrationMethod RegisterUsing { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultRegistryRootAttribute : Attribute
    {
        public DefaultRegistryRootAttribute(string root) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(bool useInterface, string name, string details, string productId) { }
    }

    /// <summary>The UI context (such as "a solution exists") upon which the host loads the package.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid) { LoadGuid = new Guid(cmdUiContextGuid); }
        public Guid LoadGuid { get; }
    }

    /// <summary>The package load key, held in the package's resources under ResourceId.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideLoadKeyAttribute : Attribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId)
        {
            ResourceId = resourceId;
        }

        public short ResourceId { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        public ProvideToolWindowAttribute(Type toolType) { }
        public ToolWindowOrientation Orientation { get; set; }
        public VsDockStyle Style { get; set; }
    }
}
