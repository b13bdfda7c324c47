/*
 * Runs as a Visual Studio package. Outside command-line mode, Initialize creates a CcVsiWanService
 * and registers it as a promoted service, and Dispose later shuts that server down. The package
 * also serves as the IPipesErrorHandler callback, supplying window handles, the wait cursor and
 * error message boxes from the shell. ShowProgress(true) starts a background thread that animates
 * the status bar until the flag is cleared or a newer thread replaces it. GetICcCache and
 * GetIClearCase fetch COM interfaces from another package through the OLE service provider, and
 * both return null after showing a message box if anything fails.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel.Design;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using CcVsiInterfaces.Interop;
using CcWanPipesClientLib;

namespace Vsip.CcVsiWanService
{
    ///
	/// <summary>
	/// The ClearCase VSI WAN Service.
	/// </summary>
	///
    [ProvideLoadKey("standard", "5.1", "rational clearcase wan support", "IBM", 1)]
	[DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\8.0")]
    [ProvideService(typeof(CcVsiWanService), ServiceName = "ClearCase VSI WAN Service")]
    [Guid(GuidList.guidCcVsiWanServicePkgString)]
	[InstalledProductRegistration(false, "#100", "#102", "1.0", IconResourceID = 400)]
	public sealed class CcVsiWanServices : Package, IPipesErrorHandler
	{
		/// <summary>
		/// Stays null when the shell runs in command-line mode, which is why Dispose checks it
		/// before shutting down.
		/// </summary>
		private CcVsiWanService m_WanService = null;

		private bool m_inProgress = false;
		/// <summary>
		/// Only the thread stored here keeps animating; ProgressBar compares it with its own thread
		/// on every pass.
		/// </summary>
		private System.Threading.Thread m_progressThread = null;

		#region Task Progress Bar P/Invoke Code
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
        private static extern bool EnableWindow(int hWnd, bool bEnable);
		#endregion

		public CcVsiWanServices()
		{
            Trace.WriteLine(String.Format(
                CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
		}

        protected override void Initialize()
		{
			Trace.WriteLine(String.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));

			base.Initialize();

            IVsShell shell = GetService(typeof(IVsShell)) as IVsShell;

            object objRunningInCommandLineMode;
            shell.GetProperty((int)__VSSPROPID.VSSPROPID_IsInCommandLineMode, out objRunningInCommandLineMode);
            // In command-line mode nothing is created or registered, so requests for the service
            // find nothing and Dispose skips the shutdown.
            if ((bool)objRunningInCommandLineMode)
            {
                Trace.WriteLine("Visual Studio Development Environment executing in Command Line Mode");
                return;
            }

            
			// Passing true to AddService promotes the service to the environment, so other
			// packages can obtain it, not just this package's own container.
			m_WanService = new CcVsiWanService(this);
            ((IServiceContainer)this).AddService(m_WanService.GetType(), m_WanService, true);
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {

                Trace.WriteLine(String.Format(
                    CultureInfo.CurrentCulture, "Entering Dispose() of: {0}", this.ToString()));

                // ShutDownServer runs only if Initialize got past the command-line check.
                if (m_WanService != null)
                    m_WanService.ShutDownServer();
                m_WanService = null;
                
                GC.SuppressFinalize(this);
            }
            
            base.Dispose(disposing);
        }
        #region IPipesErrorHandler Members

        public int GetDialogOwnerHwnd()
        {
            // The owner window is the shell's parent for modal dialogs; EnableWindow(bool) enables
            // or disables this handle.
            IVsUIShell uiShell = GetService(typeof(IVsUIShell)) as IVsUIShell;
            IntPtr hwnd;
            uiShell.GetDialogOwnerHwnd(out hwnd); 
			return (int)hwnd;              
        }

        public IntPtr GetForegrndWindow()
        {
            return GetForegroundWindow();
        }

        public IntPtr GetParentWindow(IntPtr hWnd)
        {
            return GetParent(hWnd);
        }
        
        public int SetWaitCursor()
		{
            IVsUIShell uiShell = GetService(typeof(IVsUIShell)) as IVsUIShell;
			return uiShell.SetWaitCursor();
		}
        #endregion

        public void ProgressBar(object message)
        {
            IVsStatusbar statusBar = GetService(typeof(SVsStatusbar)) as IVsStatusbar;
            if (statusBar == null)
                return;

            uint step = 0;
			uint cookie = 0;
			// This loop runs on its own thread and only reads m_inProgress and m_progressThread, so
			// it stops on the first poll after the flag is cleared or a newer thread replaces it.
			while (m_inProgress && m_progressThread == System.Threading.Thread.CurrentThread)
			{
				// The value cycles through the 7 steps: step 1 gives 1 % 7 + 1 = 2, step 6 gives
				// 7, and step 7 wraps to 1. The cookie returned by the first call keeps later
				// calls on the same progress slot.
				statusBar.Progress(ref cookie, 1, (String)message, ++step % 7 + 1, 7);
				System.Threading.Thread.Sleep(500);
			}
			// An in-progress flag of 0 removes the bar once the loop exits.
			statusBar.Progress(ref cookie, 0, String.Empty, 0, 0);			
        }

		public void ShowProgress(bool set, string message)
        {
            // Clearing the flag stops a running progress thread; each call with true starts another
            // thread, which takes the place of the one before.
            m_inProgress = set;
            if (set)
            {
                // Any earlier thread sees this new value on its next poll and leaves its loop.
                m_progressThread = new System.Threading.Thread(ProgressBar);
                m_progressThread.Start(message);
            }
        }

        public bool EnableWindow(bool bEnable)
        {
            // The API's first argument is the shell's dialog owner handle, so passing false blocks
            // input to that window.
            return EnableWindow(GetDialogOwnerHwnd(), bEnable);
        }

        public bool EnableWindow(int dialogOwnerHwnd)
        {
            // This overload always enables. It takes a handle the caller supplies, such as one
            // read from GetDialogOwnerHwnd before the window was disabled.
            return EnableWindow(dialogOwnerHwnd, true);
        }

        public ICcCache GetICcCache()
        {
            try
            {
                IntPtr objPtr;
                IOleServiceProvider oleServiceProv = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
                // The first GUID names the providing service and the second names the requested
                // interface on it.
                oleServiceProv.QueryService(ref GuidList.guidIClearCase, ref GuidList.guidICcCache, out objPtr);
                ICcCache cache = Marshal.GetObjectForIUnknown(objPtr) as ICcCache;
                // The runtime wrapper holds its own reference, so this releases the extra one that
                // QueryService added to the pointer.
                Marshal.Release(objPtr);
                return cache;
            }
            catch (Exception e)
            {
                // Any failure, including a null provider cast, ends here, so callers must handle a
                // null result.
                MessageBox.Show("Unable to get Cache service from core ClearCase VSI package!\n" + e.Message + "\n" + e.StackTrace);
            }
            return null;
        }

        public IClearCase GetIClearCase()
        {
            try
            {
				IntPtr objPtr;
                IOleServiceProvider oleServiceProv = GetService(typeof(IOleServiceProvider)) as IOleServiceProvider;
                // Unlike GetICcCache, this uses the same GUID for both the service and the
                // interface.
                oleServiceProv.QueryService(ref GuidList.guidIClearCase, ref GuidList.guidIClearCase, out objPtr);           
                IClearCase clearCase = Marshal.GetObjectForIUnknown(objPtr) as IClearCase;
                Marshal.Release(objPtr);
                return clearCase;
            }
            catch (Exception e)
            {
                MessageBox.Show("Unable to get ClearCase service from core ClearCase VSI package!\n" + e.Message + "\n" + e.StackTrace);
            }
            return null;
        }

        public void HandleError(string errorMsg)
        {
            IVsUIShell uiShell = GetService(typeof(IVsUIShell)) as IVsUIShell;
            Guid clsid = Guid.Empty;
            int result;
			// The box shows a critical icon and a single OK button, with an empty title and help
			// file. The button result is ignored.
			uiShell.ShowMessageBox(0, 
                ref clsid, 
                String.Empty, 
                errorMsg, 
                String.Empty, 
                0, 
                OLEMSGBUTTON.OLEMSGBUTTON_OK, 
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST, 
                OLEMSGICON.OLEMSGICON_CRITICAL, 
                0,
                out result);
        }
    }
}
