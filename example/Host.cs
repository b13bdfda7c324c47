// The host's part: the Visual Studio shell and the core ClearCase VSI package, both stand-ins from stubs/, with
// CcVsiWanServices loaded into that shell the way Visual Studio loads a package.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using CcVsiInterfaces.Interop;
using Vsip.CcVsiWanService;

namespace Example
{
    public class Host
    {
        public readonly VsShell Shell = new VsShell();
        public readonly ClearCaseClass Core = new ClearCaseClass();
        public IVsPackage Package;
        public CcVsiWanService Service;

        public Host()
        {
            Shell.Services[typeof(IClearCase).GUID] = Core;
        }

        /// <summary>
        /// Loads the package, then queries the WAN service from the shell by its GUID, as the core package does.
        /// </summary>
        public void Load()
        {
            Package = new CcVsiWanServices();
            Package.SetSite(Shell);
            Service = (CcVsiWanService)QueryService(typeof(CcVsiWanService).GUID);
            Core.ElementOps = Service;
        }

        public object QueryService(Guid guidService)
        {
            Guid riid = new Guid("00000000-0000-0000-C000-000000000046");
            IntPtr punk;
            if (Shell.QueryService(ref guidService, ref riid, out punk) != 0)
                return null;
            return Marshal.GetObjectForIUnknown(punk);
        }

        /// <summary>
        /// The last development or integration view that CreateView or JoinProject recorded in the registry.
        /// </summary>
        public static string LastView(string kind)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Ralvotia\ClearCase\CurrentVersion\clearviewtool"))
                return (string)key.GetValue("Last " + kind + " View");
        }

        public void Unload()
        {
            Package.Close();
        }
    }
}
