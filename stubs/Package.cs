// Stand-in for Visual Studio's managed package framework (Microsoft.VisualStudio.Shell): the served package
// loads WPF as soon as IVsPackage.SetSite runs, which Mono lacks. It holds only what CcVsiWanServices uses and
// what the host calls.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IVsPackage, IServiceContainer, IOleServiceProvider, IDisposable
    {
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        private static readonly object s_wrapperLock = new object();

        private IOleServiceProvider m_site;
        private readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        /// <summary>
        /// HKCU under the DefaultRegistryRoot of the package's type.
        /// </summary>
        public RegistryKey UserRegistryRoot
        {
            get
            {
                DefaultRegistryRootAttribute root = (DefaultRegistryRootAttribute)Attribute.GetCustomAttribute(
                    GetType(), typeof(DefaultRegistryRootAttribute));
                return Registry.CurrentUser.CreateSubKey(root.Root);
            }
        }

        protected virtual void Initialize()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The package's own services first, then the site itself for the OLE service provider, else the site
        /// asked by the GUID of the service's type.
        /// </summary>
        public object GetService(Type serviceType)
        {
            object service;
            if (m_services.TryGetValue(serviceType, out service))
                return service;
            if (serviceType == typeof(IOleServiceProvider))
                return m_site;
            if (m_site == null)
                return null;
            Guid guidService = serviceType.GUID;
            Guid riid = IID_IUnknown;
            IntPtr punk;
            // Mono swaps a wrapper's handle unguarded when its count passes zero, so the progress
            // thread and the caller's thread take turns here.
            lock (s_wrapperLock)
            {
                if (m_site.QueryService(ref guidService, ref riid, out punk) != 0 || punk == IntPtr.Zero)
                    return null;
                try
                {
                    return Marshal.GetObjectForIUnknown(punk);
                }
                finally
                {
                    Marshal.Release(punk);
                }
            }
        }

        #region IVsPackage Members

        public int SetSite(IOleServiceProvider psp)
        {
            m_site = psp;
            Initialize();
            return 0;
        }

        public int Close()
        {
            Dispose();
            return 0;
        }

        public int QueryClose(out int pfCanClose) { throw new NotImplementedException(); }
        public int GetAutomationObject(string pszPropName, out object ppDisp) { throw new NotImplementedException(); }
        public int CreateTool(ref Guid rguidPersistenceSlot) { throw new NotImplementedException(); }
        public int ResetDefaults(uint grfFlags) { throw new NotImplementedException(); }
        public int GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage) { throw new NotImplementedException(); }

        #endregion

        #region IServiceContainer Members

        /// <summary>
        /// With promote, the service is also offered to the site, so that other packages can query it.
        /// </summary>
        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            m_services[serviceType] = serviceInstance;
            if (promote)
            {
                IProfferService proffer = (IProfferService)GetService(typeof(SProfferService));
                Guid guidService = serviceType.GUID;
                uint cookie;
                proffer.ProfferService(ref guidService, this, out cookie);
            }
        }

        public void AddService(Type serviceType, object serviceInstance) { throw new NotImplementedException(); }
        public void AddService(Type serviceType, ServiceCreatorCallback callback) { throw new NotImplementedException(); }
        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote) { throw new NotImplementedException(); }
        public void RemoveService(Type serviceType) { throw new NotImplementedException(); }
        public void RemoveService(Type serviceType, bool promote) { throw new NotImplementedException(); }

        #endregion

        /// <summary>
        /// Answers the site for the services this package promoted.
        /// </summary>
        int IOleServiceProvider.QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            foreach (KeyValuePair<Type, object> service in m_services)
            {
                if (service.Key.GUID == guidService)
                {
                    ppvObject = Marshal.GetIUnknownForObject(service.Value);
                    return 0;
                }
            }
            ppvObject = IntPtr.Zero;
            return E_NOINTERFACE;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class DefaultRegistryRootAttribute : Attribute
    {
        public DefaultRegistryRootAttribute(string root)
        {
            Root = root;
        }

        public string Root { get; private set; }
    }

    // Registration attributes: Visual Studio's setup reads them; nothing here does.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideLoadKeyAttribute : Attribute
    {
        public ProvideLoadKeyAttribute(string minimumEdition, string productVersion, string productName, string companyName, short resourceId)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideServiceAttribute : Attribute
    {
        public ProvideServiceAttribute(Type serviceType)
        {
        }

        public string ServiceName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(bool useInterface, string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }
}

// CcVsiWanService.cs names this namespace in a using and takes nothing from it; a namespace exists in an assembly
// only through a type.
namespace Microsoft.VisualStudio.Shell.Design
{
    internal static class NamespaceHolder
    {
    }
}
