// Stand-in for the Visual Studio shell's services, which Visual Studio hands a package through IVsPackage.SetSite:
// the command-line mode flag, the dialog owner window, the wait cursor, a message box written to the console, the
// status bar's progress recorded, and QueryService by GUID for these, for the services packages promote and for those
// its creator adds (the core ClearCase VSI package's). Members nothing calls throw NotImplementedException.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Microsoft.VisualStudio.Shell
{
    public class VsShell : IOleServiceProvider, IProfferService, IVsShell, IVsUIShell, IVsStatusbar
    {
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private const int IDOK = 1;

        /// <summary>Other services by GUID, such as the core ClearCase VSI package's.</summary>
        public readonly Dictionary<Guid, object> Services = new Dictionary<Guid, object>();
        private readonly List<KeyValuePair<Guid, IOleServiceProvider>> m_proffered = new List<KeyValuePair<Guid, IOleServiceProvider>>();

        public bool CommandLineMode;
        /// <summary>
        /// A fixed handle that stands for no window; Visual Studio's GetDialogOwnerHwnd returns its
        /// real main window.
        /// </summary>
        public IntPtr DialogOwner = new IntPtr(100);
        public int WaitCursorCount;
        public readonly List<string> Messages = new List<string>();
        public volatile bool ProgressShown;
        public volatile int ProgressClearedCount;

        /// <summary>
        /// Proffered services are asked first, then the four shell GUIDs and Services; this stub
        /// ignores riid and returns an IUnknown, where Visual Studio returns the requested
        /// interface.
        /// </summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            foreach (KeyValuePair<Guid, IOleServiceProvider> proffered in m_proffered)
            {
                if (proffered.Key == guidService)
                    return proffered.Value.QueryService(ref guidService, ref riid, out ppvObject);
            }
            object service;
            if (guidService == typeof(SVsShell).GUID || guidService == typeof(SVsUIShell).GUID
                || guidService == typeof(SVsStatusbar).GUID || guidService == typeof(SProfferService).GUID)
                service = this;
            else if (!Services.TryGetValue(guidService, out service))
            {
                ppvObject = IntPtr.Zero;
                return E_NOINTERFACE;
            }
            ppvObject = Marshal.GetIUnknownForObject(service);
            return 0;
        }

        /// <summary>
        /// The cookie is only the list's length and RevokeService throws, so a proffered service
        /// cannot be withdrawn, unlike in Visual Studio.
        /// </summary>
        public int ProfferService(ref Guid rguidService, IOleServiceProvider psp, out uint pdwCookie)
        {
            m_proffered.Add(new KeyValuePair<Guid, IOleServiceProvider>(rguidService, psp));
            pdwCookie = (uint)m_proffered.Count;
            return 0;
        }

        /// <summary>
        /// Only the command-line mode flag is answered and any other property throws; Visual Studio
        /// answers many properties.
        /// </summary>
        public int GetProperty(int propid, out object pvar)
        {
            if (propid != (int)__VSSPROPID.VSSPROPID_IsInCommandLineMode)
                throw new NotImplementedException();
            pvar = CommandLineMode;
            return 0;
        }

        public int GetDialogOwnerHwnd(out IntPtr phwnd)
        {
            phwnd = DialogOwner;
            return 0;
        }

        /// <summary>
        /// Only counts the calls; unlike Visual Studio, no cursor changes.
        /// </summary>
        public int SetWaitCursor()
        {
            WaitCursorCount++;
            return 0;
        }

        /// <summary>
        /// No box is shown: the title and text go to the console, only the text is kept, and IDOK
        /// comes back whatever buttons were asked for, where Visual Studio waits for the user's
        /// choice.
        /// </summary>
        public int ShowMessageBox(uint dwCompRole, ref Guid rclsidComp, string pszTitle, string pszText, string pszHelpFile, uint dwHelpContextID, OLEMSGBUTTON msgbtn, OLEMSGDEFBUTTON msgdefbtn, OLEMSGICON msgicon, int fSysAlert, out int pnResult)
        {
            Console.WriteLine("[message box] " + pszTitle + pszText);
            Messages.Add(pszText);
            pnResult = IDOK;
            return 0;
        }

        /// <summary>
        /// Label and counts are ignored and the cookie is always set to 1; Visual Studio draws the
        /// bar on its status bar and keeps its own cookie.
        /// </summary>
        public int Progress(ref uint pdwCookie, int fInProgress, string pwszLabel, uint nComplete, uint nTotal)
        {
            pdwCookie = 1;
            ProgressShown = fInProgress != 0;
            if (!ProgressShown)
                ProgressClearedCount++;
            return 0;
        }

        #region IProfferService, not called
        public int RevokeService(uint dwCookie) { throw new NotImplementedException(); }
        #endregion

        #region IVsShell, not called
        public int GetPackageEnum(out IEnumPackages ppenum) { throw new NotImplementedException(); }
        public int SetProperty(int propid, object var) { throw new NotImplementedException(); }
        public int AdviseBroadcastMessages(IVsBroadcastMessageEvents pSink, out uint pdwCookie) { throw new NotImplementedException(); }
        public int UnadviseBroadcastMessages(uint dwCookie) { throw new NotImplementedException(); }
        public int AdviseShellPropertyChanges(IVsShellPropertyEvents pSink, out uint pdwCookie) { throw new NotImplementedException(); }
        public int UnadviseShellPropertyChanges(uint dwCookie) { throw new NotImplementedException(); }
        public int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage) { throw new NotImplementedException(); }
        public int LoadPackageString(ref Guid guidPackage, uint resid, out string pbstrOut) { throw new NotImplementedException(); }
        public int LoadUILibrary(ref Guid guidPackage, uint dwExFlags, out IntPtr phinstOut) { throw new NotImplementedException(); }
        public int IsPackageInstalled(ref Guid guidPackage, out int pfInstalled) { throw new NotImplementedException(); }
        public int IsPackageLoaded(ref Guid guidPackage, out IVsPackage ppPackage) { throw new NotImplementedException(); }
        #endregion

        #region IVsUIShell, not called
        public int GetToolWindowEnum(out IEnumWindowFrames ppenum) { throw new NotImplementedException(); }
        public int GetDocumentWindowEnum(out IEnumWindowFrames ppenum) { throw new NotImplementedException(); }
        public int FindToolWindow(uint grfFTW, ref Guid rguidPersistenceSlot, out IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        public int CreateToolWindow(uint grfCTW, uint dwToolWindowId, object punkTool, ref Guid rclsidTool, ref Guid rguidPersistenceSlot, ref Guid rguidAutoActivate, IOleServiceProvider psp, string pszCaption, int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        public int CreateDocumentWindow(uint grfCDW, string pszMkDocument, IVsUIHierarchy pUIH, uint itemid, IntPtr punkDocView, IntPtr punkDocData, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidCmdUI, IOleServiceProvider psp, string pszOwnerCaption, string pszEditorCaption, int[] pfDefaultPosition, out IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        public int SetErrorInfo(int hr, string pszDescription, uint dwReserved, string pszHelpKeyword, string pszSource) { throw new NotImplementedException(); }
        public int ReportErrorInfo(int hr) { throw new NotImplementedException(); }
        public int EnableModeless(int fEnable) { throw new NotImplementedException(); }
        public int SaveDocDataToFile(VSSAVEFLAGS grfSave, object pPersistFile, string pszUntitledPath, out string pbstrDocumentNew, out int pfCanceled) { throw new NotImplementedException(); }
        public int SetupToolbar(IntPtr hwnd, IVsToolWindowToolbar ptwt, out IVsToolWindowToolbarHost pptwth) { throw new NotImplementedException(); }
        public int SetForegroundWindow() { throw new NotImplementedException(); }
        public int TranslateAcceleratorAsACmd(MSG[] pMsg) { throw new NotImplementedException(); }
        public int UpdateCommandUI(int fImmediateUpdate) { throw new NotImplementedException(); }
        public int UpdateDocDataIsDirtyFeedback(uint docCookie, int fDirty) { throw new NotImplementedException(); }
        public int RefreshPropertyBrowser(int dispid) { throw new NotImplementedException(); }
        public int PostExecCommand(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, ref object pvaIn) { throw new NotImplementedException(); }
        public int ShowContextMenu(uint dwCompRole, ref Guid rclsidActive, int nMenuId, POINTS[] pos, IOleCommandTarget pCmdTrgtActive) { throw new NotImplementedException(); }
        public int SetMRUComboText(ref Guid pguidCmdGroup, uint dwCmdID, string lpszText, int fAddToList) { throw new NotImplementedException(); }
        public int SetToolbarVisibleInFullScreen(Guid[] pguidCmdGroup, uint dwToolbarId, int fVisibleInFullScreen) { throw new NotImplementedException(); }
        public int FindToolWindowEx(uint grfFTW, ref Guid rguidPersistenceSlot, uint dwToolWinId, out IVsWindowFrame ppWindowFrame) { throw new NotImplementedException(); }
        public int GetAppName(out string pbstrAppName) { throw new NotImplementedException(); }
        public int GetVSSysColor(VSSYSCOLOR dwSysColIndex, out uint pdwRGBval) { throw new NotImplementedException(); }
        public int SetMRUComboTextW(Guid[] pguidCmdGroup, uint dwCmdID, string pwszText, int fAddToList) { throw new NotImplementedException(); }
        public int PostSetFocusMenuCommand(ref Guid pguidCmdGroup, uint nCmdID) { throw new NotImplementedException(); }
        public int GetCurrentBFNavigationItem(out IVsWindowFrame ppWindowFrame, out string pbstrData, out object ppunk) { throw new NotImplementedException(); }
        public int AddNewBFNavigationItem(IVsWindowFrame pWindowFrame, string bstrData, object punk, int fReplaceCurrent) { throw new NotImplementedException(); }
        public int OnModeChange(DBGMODE dbgmodeNew) { throw new NotImplementedException(); }
        public int GetErrorInfo(out string pbstrErrText) { throw new NotImplementedException(); }
        public int GetOpenFileNameViaDlg(VSOPENFILENAMEW[] pOpenFileName) { throw new NotImplementedException(); }
        public int GetSaveFileNameViaDlg(VSSAVEFILENAMEW[] pSaveFileName) { throw new NotImplementedException(); }
        public int GetDirectoryViaBrowseDlg(VSBROWSEINFOW[] pBrowse) { throw new NotImplementedException(); }
        public int CenterDialogOnWindow(IntPtr hwndDialog, IntPtr hwndParent) { throw new NotImplementedException(); }
        public int GetPreviousBFNavigationItem(out IVsWindowFrame ppWindowFrame, out string pbstrData, out object ppunk) { throw new NotImplementedException(); }
        public int GetNextBFNavigationItem(out IVsWindowFrame ppWindowFrame, out string pbstrData, out object ppunk) { throw new NotImplementedException(); }
        public int GetURLViaDlg(string pszDlgTitle, string pszStaticLabel, string pszHelpTopic, out string pbstrURL) { throw new NotImplementedException(); }
        public int RemoveAdjacentBFNavigationItem(RemoveBFDirection rdDir) { throw new NotImplementedException(); }
        public int RemoveCurrentNavigationDupes(RemoveBFDirection rdDir) { throw new NotImplementedException(); }
        #endregion

        #region IVsStatusbar, not called
        public int Clear() { throw new NotImplementedException(); }
        public int SetText(string pszText) { throw new NotImplementedException(); }
        public int Animation(int fOnOff, ref object pvIcon) { throw new NotImplementedException(); }
        public int SetSelMode(ref object pvSelMode) { throw new NotImplementedException(); }
        public int SetInsMode(ref object pvInsMode) { throw new NotImplementedException(); }
        public int SetLineChar(ref object pvLine, ref object pvChar) { throw new NotImplementedException(); }
        public int SetXYWH(ref object pvX, ref object pvY, ref object pvW, ref object pvH) { throw new NotImplementedException(); }
        public int SetLineColChar(ref object pvLine, ref object pvCol, ref object pvChar) { throw new NotImplementedException(); }
        public int IsCurrentUser(IVsStatusbarUser pUser, ref int pfCurrent) { throw new NotImplementedException(); }
        public int SetColorText(string pszText, uint crForeColor, uint crBackColor) { throw new NotImplementedException(); }
        public int GetText(out string pszText) { throw new NotImplementedException(); }
        public int FreezeOutput(int fFreeze) { throw new NotImplementedException(); }
        public int IsFrozen(out int pfFrozen) { throw new NotImplementedException(); }
        public int GetFreezeCount(out int plCount) { throw new NotImplementedException(); }
        #endregion
    }
}
