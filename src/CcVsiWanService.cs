namespace Vsip.CcVsiWanService
{
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;
    using System.ComponentModel.Design;
    using System.ComponentModel.Design.Serialization;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Drawing.Design;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Design;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio;
    using CcVsiInterfaces.Interop;

  using CcVsiSearchDefs.Interop;
    using CcWanPipesClientLib;

    /// <summary>
    /// This is the class that implements the VSIP interface for the ClearCase/Visual Studio Integration. 
    /// The commands supported by this code are documented in "Visual Studio Integration Programmer's Guide" 
    /// ClearCase document. Please refer to this document for details on the COM functions that are supported. 
    /// This guide can be installed from the ClearCase Documentation Library.
    /// </summary>
    [Guid(GuidList.guidCcVsiWanServiceString)]
    public class CcVsiWanService : ICcElementOps, ICcUcmOps, ICcBaseOps, ICcSearch, ICcWanUtilsOps, ICcDynamicViews
    {
        /// <summary>
        /// May be null if the constructor's listener startup failed. Every operation below
        /// dereferences it without a check.
        /// </summary>
        protected CcWanPipesClient m_WanPipesClient;
        protected CcVsiWanServices m_WanServicesObj;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="wanServicesObj">Wan services</param>
        public CcVsiWanService(CcVsiWanServices wanServicesObj)
        {
            // Reads HKCU-relative ClearCase settings to decide whether the listener client should
            // start with task association.
            m_WanServicesObj = wanServicesObj;
            Microsoft.Win32.RegistryKey currentUserKey = m_WanServicesObj.UserRegistryRoot;
            Microsoft.Win32.RegistryKey subkey = currentUserKey.OpenSubKey(@"ClearCase", true);
            uint useTaskAssociationValue = 0;
            bool useTaskAssociation = false;
            string taskLocation = "";
            bool taskLocation64 = false;
            if (subkey != null)
            {
                // The value is stored as a DWORD and read back as int; a missing value counts as 0
                // (off). Only exactly 1 turns the feature on.
                useTaskAssociationValue = (uint)(int)subkey.GetValue("UseTaskAssociation", 0);
                if (useTaskAssociationValue == 1)
                {
                    taskLocation = (string)subkey.GetValue("TaskProviderLocation", "");
                    // Task association is requested only when a provider location is also
                    // configured. An empty location leaves it off even if the flag is 1.
                    if (taskLocation.Length != 0)
                    {
                        useTaskAssociation = true;
                        // The location may carry a "|bitness" suffix after the last '|'. For
                        // example, "C:\t\p.dll|64" gives the location "C:\t\p.dll" with 64-bit on,
                        // and "C:\t\p.dll|32" gives the same location with 64-bit off.
                        int delimeterIndex = taskLocation.LastIndexOf('|');
                        if (delimeterIndex > -1)
                        {
                            string location = taskLocation.Substring(0, delimeterIndex);
                            string bitness = taskLocation.Substring(delimeterIndex + 1);
                            if (bitness.Contains("64"))
                            {
                                taskLocation64 = true;
                            }
                            taskLocation = location;
                        }
                    }
                }
            }

            try
            {
                DateTime saveTime = DateTime.Now; // for debugging
                // useTaskAssociation is passed by ref, so the client can turn it off if the
                // provider cannot be used.
                m_WanPipesClient = new CcWanPipesClient(m_WanServicesObj, ref useTaskAssociation, taskLocation, taskLocation64);
                // taskLocation is non-empty only when the registry subkey was opened, so subkey is
                // non-null here. This persists the client's refusal by resetting the registry flag
                // to 0 so the next startup does not retry.
                if (!useTaskAssociation && (taskLocation.Length != 0))
                {
                    subkey.SetValue("UseTaskAssociation", 0);
                }
                // These handlers drive the wait cursor and progress UI for every request and
                // response that goes through the client.
                m_WanPipesClient.RequestEvent += new PipesRequestEventHandler(m_WanPipesClient_RequestEvent);
                m_WanPipesClient.ResponseEvent += new PipesResponseEventHandler(m_WanPipesClient_ResponseEvent);
                TimeSpan diffTime = DateTime.Now - saveTime; // for debugging
                Trace.WriteLine("Listener Startup Time (in seconds): " + diffTime.TotalSeconds.ToString());

            }
            catch (SystemException exception)
            {
                m_WanServicesObj.HandleError(exception.Message);
                m_WanPipesClient = null;
            }
            if (subkey != null)
                subkey.Close();
            currentUserKey.Close();
        }

        /// <summary>
        /// Runs before each listener request. Progress UI is shown only when the request asks for
        /// it.
        /// </summary>
        private void m_WanPipesClient_RequestEvent(object sender, PipesRequestEventArgs args)
        {
            System.Diagnostics.Trace.WriteLine(args.RequestString);

            if (args.ShowProgress)
            {
                m_WanServicesObj.SetWaitCursor();
            }

            if (args.ShowProgress)
            {
                m_WanServicesObj.ShowProgress(true, args.ProgressMessage);
            }
        }

        /// <summary>
        /// Runs after each listener response. It always hides progress and re-enables the window,
        /// whether or not the request showed progress.
        /// </summary>
        private void m_WanPipesClient_ResponseEvent(object sender, PipesResponseEventArgs args)
        {
            System.Diagnostics.Trace.WriteLine(args.ResponseString);

            m_WanServicesObj.ShowProgress(false, string.Empty);
            m_WanServicesObj.EnableWindow(true);
        }
        private void DisplayException(SystemException ex, string funcName)
        {
            string msg = "Exception caught in " + funcName + "\n" + ex.Message + "\n" + ex.StackTrace;
            System.Windows.Forms.MessageBox.Show(msg, "ClearCase WAN Service");
        }

        /// <summary>
        /// Asks the ClearCase WAN Listener process to shut down.
        /// </summary>
        /// <returns>The result reported by the listener client.</returns>
        public bool ShutDownServer()
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();

            return m_WanPipesClient.ShutDownServer(dialogOwnerHwnd);
        }

#region Helper Methods
        /// <summary>
        /// Refreshes one cached element after a single-path operation. Nothing happens when the
        /// operation failed or the path has no cache element.
        /// </summary>
        private void RefreshCache(string pathName, bool result)
        {
            // The listener instructs the DLL to perform an operation, if successful, 
            // we then try to get the cache element associated with that path and 
            // call refresh on it.
            ICcCache pCache;
            CcCacheElem pElem = null;
            pCache = m_WanServicesObj.GetICcCache();
            pCache.GetCacheElem(pathName, ref pElem);
            if (pElem != null)
            {
                if (result == true) // result is true can the element is refreshed 
                {
                    pElem.Refresh(false, false);
                }
            }
        }

        /// <summary>
        /// results[i] must correspond to the i-th element in list order, as returned by the client
        /// for the same path array. If results is shorter than the list, indexing throws. A null
        /// results array means nothing is refreshed.
        /// </summary>
        private void RefreshCache(CcCacheElemList elements, bool[] results)
        {
            // The listener instructs the DLL to perform an operation, if successful, 
            // we then try to get the cache element associated with that path and 
            // call refresh on it.
            if (results != null)
            {
                uint pos;
                elements.GetHeadPosition(out pos);
                CcCacheElem pElem;
                int iCount = 0;
                // A position of 0 marks the end of the list. iCount advances even for null
                // elements so it stays aligned with results.
                while (pos > 0)
                {
                    elements.GetNext(ref pos, out pElem);
                    if (pElem != null)
                    {
                        if (results[iCount] == true)
                        {
                            pElem.Refresh(false, false);
                        }
                    }
                    iCount++;
                }
            }
        }

        /// <summary>
        /// True only when every bit of flag is set in variable. For example, variable 0b0110 with
        /// flag 0b0010 gives true, and with flag 0b1010 gives false.
        /// </summary>
        private bool BitwiseCompare(int variable, int flag)
        {
            return ((variable & flag) == flag) ? true : false;
        }

        /// <summary>
        /// Reads the IDE-side preference that is passed to the listener as its "show local views"
        /// argument.
        /// </summary>
        private bool ShowLocalViews()
        {
            IClearCase cce = m_WanServicesObj.GetIClearCase();
            bool useCTEPref = false;
            cce.GetUseCTEPreference(out useCTEPref);
            return useCTEPref;
        }

#endregion

#region ICcElementOps Members

        /// <summary>
        /// This method performs ClearCase check out operation on a file(s)
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the checkout operation is applicable</param>
        /// <param name="bSilent">True, to show only error messages. False, to show all the messages.</param>
        public void Checkout(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Array paths = null;
            elements.GetPathnames(ref paths);
            IntPtr origForegrndWindow, parentWindow;
            string dOwner, parent;

            // The foreground window is captured before the checkout dialog runs so it can be
            // compared with its parent afterwards.
            origForegrndWindow = m_WanServicesObj.GetForegrndWindow();
            RefreshCache(elements, m_WanPipesClient.Checkout(dialogOwnerHwnd, paths, bSilent));
            parentWindow = m_WanServicesObj.GetParentWindow(origForegrndWindow);

            parent = parentWindow.ToString();
            dOwner= dialogOwnerHwnd.ToString();

            // This compares the handles as decimal strings. The original foreground window is
            // re-enabled only when it has a non-zero parent that is neither itself nor the dialog
            // owner.
            if (parentWindow != IntPtr.Zero && parentWindow != origForegrndWindow && string.Compare(parent,dOwner) != 0) {
                m_WanServicesObj.EnableWindow((int)origForegrndWindow);
            }

        }

        /// <summary>
        /// This method performs ClearCase check in operation on a file(s)
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the check in operation is applicable</param>
        /// <param name="bSilent">True, to show only error messages. False, to show all the messages.</param>
        public void Checkin(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Array paths = null;
            elements.GetPathnames(ref paths);
            RefreshCache(elements, m_WanPipesClient.Checkin(dialogOwnerHwnd, paths, bSilent));

        }

        /// <summary>
        /// This method performs ClearCase undo checkout operation on a file(s)
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the undo check out operation is applicable</param>
        /// <param name="bSilent">True, to show only error messages. False, to show all the messages.</param>
        public void UndoCheckout(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Array paths = null;
            elements.GetPathnames(ref paths);
            RefreshCache(elements, m_WanPipesClient.UndoCheckOut(dialogOwnerHwnd, paths, bSilent));
        }

        /// <summary>
        /// This method performs ClearCase hijack operation on a file
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the hijack operation is applicable</param>
        public void Hijack(VSI_VIEW_TYPE eViewType, CcCacheElemList elements)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Array paths = null;
            elements.GetPathnames(ref paths);
            RefreshCache(elements, m_WanPipesClient.Hijack(dialogOwnerHwnd, paths));
        }

        /// <summary>
        /// This method performs ClearCase undo hijack operation on a file
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the undo hijack operation is applicable</param>
        public void UndoHijack(VSI_VIEW_TYPE eViewType, CcCacheElemList elements)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Array paths = null;
            elements.GetPathnames(ref paths);
            RefreshCache(elements, m_WanPipesClient.UndoHijack(dialogOwnerHwnd, paths));
        }

        /// <summary>
        /// This method does ClearCase reserve operation on a file
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the reserve operation is applicable</param>
        public void Reserve(VSI_VIEW_TYPE eViewType, CcCacheElemList elements)
        {

        }

        /// <summary>
        /// This method does ClearCase unreserve on a file
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the unreserve operation is applicable</param>
        public void Unreserve(VSI_VIEW_TYPE eViewType, CcCacheElemList elements)
        {

        }

        /// <summary>
        /// This method does ClearCase update operation on a file
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which the update operation is applicable</param>
        public void Update(VSI_VIEW_TYPE eViewType, CcCacheElemList elements)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Array paths = null;
            elements.GetPathnames(ref paths);
            RefreshCache(elements, m_WanPipesClient.Update(dialogOwnerHwnd, paths, false /* quiet */, ShowLocalViews()));
        }

        /// <summary>
        /// This method performs ClearCase mkelem on a file
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="elements">List containing files for which mkelem command is applicable</param>
        public void Mkelem(VSI_VIEW_TYPE eViewType, CcCacheElemList elements, bool bSilent)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Array paths = null;
            elements.GetPathnames(ref paths);
            RefreshCache(elements, m_WanPipesClient.AddToSource(dialogOwnerHwnd, paths, bSilent));
        }

        /// <summary>
        /// This method does ClearCase rename operation on a file
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="newPathname">New name of the file</param>
        /// <param name="pathname">File path</param>
        /// <param name="status">True, on success. False otherwise.</param>
        public void Rename(VSI_VIEW_TYPE eViewType, string pathname, string newPathname, out int status)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            string destinationPath, destinationLeaf;
            // newPathname must contain a directory separator, or SplitPath throws.
            Utils.SplitPath(newPathname, out destinationLeaf, out destinationPath);
            bool[] results;
            // Determine if this is a move command or a rename command
            if (Utils.IsRename(pathname, newPathname))
            {
                results = new bool[1] { m_WanPipesClient.Rename(dialogOwnerHwnd, pathname, destinationLeaf) };
            }
            else
            {
                results = m_WanPipesClient.Move(dialogOwnerHwnd, new string[1] { pathname }, destinationPath);
            }
            // A null result array from the client is treated as failure, so status is 0.
            bool result = false;
            if (results != null)
                result = results[0];
            status = Convert.ToInt32(result);

            // The refresh uses the new path, because the element now lives there.
            RefreshCache(newPathname, result);
        }

        /// <summary>
        /// This method removes a file from source control as well as deletes the file from the file system
        /// </summary>
        /// <param name="eViewType">ClearCase view type</param>
        /// <param name="pathname">File path</param>
        /// <param name="status">True, on success. False otherwise.</param>
        public void RemoveName(VSI_VIEW_TYPE eViewType, string pathname, out int status)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();

            bool[] results = m_WanPipesClient.Remove(dialogOwnerHwnd, new string[1] { pathname });
            // status is 1 or 0 from the first result. No cache refresh is done here.
            status = Convert.ToInt32(results[0]);
        }


        /// <summary>
        /// This method is used to update any file's interface info such as is CheckedOut, isReserved, isFile, isElement, 
        /// isHijacked properties
        /// </summary>
        /// <param name="element">CC cache element</param>
        /// <param name="LCookie">Leaf cookie</param>
        /// <param name="status">True, on success. False otherwise.</param>
        /// <param name="forceServerCall">True if server should be explicitly queried for file status. False otherwise.</param>
        public void UpdateCacheElem(CcCacheElem element, uint LCookie, out int status, bool forceServerCall)
        {
            // status is always 1, even when the listener returns invalid info. In that case the
            // element is simply left unchanged.
            status = 1;

            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();

            string itemName;
            element.GetPathname(out itemName);

            CopyAreaItemInfo itemInfo = m_WanPipesClient.GetItemInfo(dialogOwnerHwnd, itemName, forceServerCall);
               if(!itemInfo.isValid)
            {
                return;
            }
            ICcCacheElemUpdate copyElement = (ICcCacheElemUpdate)element;

            // The file flag is first set from the local file system. It is overwritten below with
            // the listener's value only when the item is an element.
            bool isFile = new FileInfo(itemName).Exists;
            copyElement.SetFile(isFile);

            bool isElement = itemInfo.isElement;
            // An item that exists neither as a directory nor as a file is forced to non-element,
            // whatever the listener reports.
            if(new DirectoryInfo(itemName).Exists || new FileInfo(itemName).Exists)
            {
                copyElement.SetElement(isElement);
            }
            else
            {
                copyElement.SetElement(false);
                return;
            }

            // Each early return below leaves the later flags as they were. Hijacked items skip
            // checked-out and reserved, and items that are not checked out skip reserved.
            if (!isElement)
            {
                return;
            }

            isFile = itemInfo.isFile;
            copyElement.SetFile(isFile);

            bool isHijacked = itemInfo.isHijacked;
            copyElement.SetHijacked(isHijacked);

            if(isHijacked)
            {
                return;
            }

            bool isCheckedOut = itemInfo.isCheckedOut;
            copyElement.SetCheckedOut(isCheckedOut);
            if(!isCheckedOut)
            {
                return;
            }

            bool isReserved = itemInfo.isReserved;
            copyElement.SetReserved(isReserved);
        }

#endregion

#region ICcUcmOps Members

        /// <summary>
        /// This method brings up a dialog to choose the stream to deliver or rebase to
        /// </summary>
        /// <param name="bstrView">The path of the view to deliver or rebase</param>
        /// <param name="pHeadline">An OUT param to contain the stream description</param>
        /// <param name="pDescriptor">An OUT param to contain the stream name</param>
        /// <param name="status">1 on success, 0 on failure</param>
        public void BrowseStreamActivities(string bstrView, out string pHeadline, out string pDescriptor, out int status)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            pHeadline = null;
            pDescriptor = null;
            // The client fills the descriptor (the stream name) first and the headline second,
            // which is the reverse of this method's parameter order.
            status = Convert.ToInt32(m_WanPipesClient.BrowseStreamActivities(dialogOwnerHwnd, bstrView, ref pDescriptor, ref pHeadline));
        }

        /// <summary>
        /// This method brings up the dialog for doing simple Deliver
        /// </summary>
        /// <param name="pathname">The path of the view to deliver or rebase</param>
        /// <param name="bQueryTarget">VARIANT_TRUE to provide the ability to change the activity to deliver to</param>
        public void Deliver(string pathname, bool bQueryTarget)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.DeliverDefault(dialogOwnerHwnd, pathname, ShowLocalViews());
        }

        /// <summary>
        /// Start the advanced delivery dialog
        /// </summary>
        /// <param name="pathname">The path of the view to deliver or rebase</param>
        public void DeliverAdv(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.DeliverAdvanced(dialogOwnerHwnd, pathname, ShowLocalViews());
        }

        /// <summary>
        /// This method brings up the dialog for doing simple Rebase
        /// </summary>
        /// <param name="pathname">The path of the view to deliver/rebase to</param>
        public void Rebase(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.RebaseDefault(dialogOwnerHwnd, pathname, ShowLocalViews());
        }

        /// <summary>
        /// This method brings up the dialog for doing advanced Rebase
        /// </summary>
        /// <param name="pathname">The path of the view to deliver/rebase to</param>
        public void RebaseAdv(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.RebaseAdvanced(dialogOwnerHwnd, pathname, ShowLocalViews());
        }

        /// <summary>
        /// This method brings up the dialog for choosing the current activity
        /// </summary>
        /// <param name="pathname">The path of a view for which a current activity may be obtained. May be NULL if
        /// a stream context is given</param>
        /// <param name="headline">An OUT param to contain the activity description</param>
        /// <param name="selector">An OUT param to contain the activity name</param>
        /// <param name="status">1 on success, 0 on failure</param>
        public void GetCurrentActivity(string pathname, out string headline, out string selector, out int status)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            headline = null;
            selector = null;

            // The selector and headline are swapped relative to the parameter order, in the same
            // way as in BrowseStreamActivities.
            status = Convert.ToInt32(m_WanPipesClient.GetCurrentActivity(dialogOwnerHwnd, pathname, ref selector, ref headline));
        }

        /// <summary>
        /// This method changes the current activity of the specified view
        /// </summary>
        /// <param name="pathname">The path of a view for which a current activity may be obtained or set.</param>
        /// <param name="selector">An OUT param to contain the activity selector. The UI will show this value by default.</param>
        /// <param name="status">1 on success, 0 on failure</param>
        public void SetCurrentActivity(string pathname, string selector, out int status)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            // status is reported as 1 regardless of the client's outcome.
            status = 1;
            m_WanPipesClient.SetCurrentActivity(dialogOwnerHwnd, pathname, selector, false);
        }

        /// <summary>
        /// Gets the activity headlines and selectors for the specified activity
        /// </summary>
        /// <param name="pathname">The path of the view we are doing the browse-stream on</param>
        /// <param name="headlines">Array of headlines read from activities list</param>
        /// <param name="selectors">Array of selectors read from activities list</param>
        /// <param name="status">1 on success, 0 on failure</param>
        public void GetStreamActivities(string pathname, out Array headlines, out Array selectors, out int status)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            headlines = null;
            selectors = null;
            status = Convert.ToInt32(m_WanPipesClient.GetStreamActivities(dialogOwnerHwnd, pathname, ref selectors, ref headlines));
        }

        /// <summary>
        /// Join a ClearCase Project
        /// </summary>
        public void JoinProject()
        {
            Microsoft.Win32.RegistryKey regKey = null;
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            // do it here so we don't worry about potential access errors in the listener
            try
            {
                // clear last associated development/integration view for this client before join project dialog
                regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Ralvotia\\ClearCase\\CurrentVersion\\clearviewtool");
                if (regKey != null)
                {
                    regKey.SetValue("Last Development View", string.Empty);
                    regKey.SetValue("Last Integration View", string.Empty);
                }
            }
            catch (System.SystemException e)
            {
                DisplayException(e, ("ICcUcmOps.JoinProject"));
            }

            string[] result = m_WanPipesClient.JoinProject(dialogOwnerHwnd);
            // regKey is null if the clear step threw, and in that case the dialog's result is not
            // recorded. The first result entry is the development view and the second is the
            // integration view.
            if (result != null && regKey != null)
            {
                // update last registered view after join project to avoid predicting result of join project
                try
                {
                    if (result.Length > 0)
                        regKey.SetValue("Last Development View", result[0]);
                    if (result.Length > 1)
                        regKey.SetValue("Last Integration View", result[1]);
                }
                catch (SystemException e)
                {
                    DisplayException(e, "ICcUcmOps.JoinProject");
                }
            }
            if (regKey != null)
                regKey.Close();
        }

        /// <summary>
        /// This method allows one to create and show baseline using dialog
        /// </summary>
        /// <param name="pathname">The path of the file of interest</param>
        public void MakeBaseline(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.MakeBaseline(dialogOwnerHwnd, pathname);
        }

        /// <summary>
        /// This method allows one to create and show recommended baselines using a dialog
        /// </summary>
        /// <param name="pathname">The path of the file of interest</param>
        public void RecommendBaseline(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.RecommendBaseline(dialogOwnerHwnd, pathname);
        }

        /// <summary>
        /// Shows the activity log for the selected file
        /// </summary>
        /// <param name="pathname">path of the file to lookup</param>
        public void ShowActivities(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.ShowActivities(dialogOwnerHwnd, pathname);
        }

        /// <summary>
        /// Compares the selected file with its predecessor version
        /// </summary>
        /// <param name="pathname">path of the file to compare</param>
        public void ComparePrevious(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.ComparePredecessor(dialogOwnerHwnd, pathname);
        }

        #endregion

#region ICcBaseOps Members

        /// <summary>
        /// This function creates a view using the Create View UCM dialog
        /// </summary>
        public void CreateView()
        {
            Microsoft.Win32.RegistryKey regKey = null;
            // do it here so we don't worry about potential access errors in the listener
            try
            {
                // clear last associated development/integration view for this client before join project dialog
                regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Ralvotia\\ClearCase\\CurrentVersion\\clearviewtool");
                if (regKey != null)
                {
                    regKey.SetValue("Last Development View", string.Empty);
                    regKey.SetValue("Last Integration View", string.Empty);
                }
            }
            catch (System.SystemException e)
            {
                DisplayException(e, ("ICcBaseOps.CreateView"));
            }

            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            string[] result = m_WanPipesClient.CreateView(dialogOwnerHwnd);
            if (result != null && regKey != null)
            {
                // update last registered view after join project to avoid predicting result of join project
                try
                {
                    if (result.Length > 0)
                        regKey.SetValue("Last Development View", result[0]);
                }
                catch (SystemException e)
                {
                    DisplayException(e, "ICcBaseOps.CreateView");
                }
            }
            if (regKey != null)
                regKey.Close();
        }

        /// <summary>
        /// Invokes a property dlg box for the selected file with its title set to the selector. (eg. "Properties of foo@@\main\bar\2456")
        /// </summary>
        /// <param name="pathname">The path of the element for which properties are requested</param>
        /// <param name="eObjType">Object Type - Version or Layer</param>
        /// <param name="selector">The selector to use for a GetVersionProperties operation</param>
        public void DescribeObject(string pathname, VSI_PROPOBJ_TYPE eObjType, string selector)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();

            // Element, branch and version properties are looked up by path. Every other object
            // type is looked up by its selector.
            switch (eObjType)
            {
                case VSI_PROPOBJ_TYPE.VSI_PROPOBJ_ELEMENT:
                case VSI_PROPOBJ_TYPE.VSI_PROPOBJ_BRANCH:
                case VSI_PROPOBJ_TYPE.VSI_PROPOBJ_VERSION:
                    m_WanPipesClient.GetProperties(dialogOwnerHwnd, pathname, (int)eObjType);
                    break;
                default:
                    m_WanPipesClient.GetProperties(dialogOwnerHwnd, selector, (int)eObjType);
                    break;
            }
        }

        /// <summary>
        /// Launche the edit view configuration dialog
        /// </summary>
        /// <param name="pathname">path of the file</param>
        public void EditViewConfiguration(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.SetConfigSpec(dialogOwnerHwnd, pathname, ShowLocalViews());
        }

        /// <summary>
        /// Gets the list of local views from the system
        /// </summary>
        /// <param name="pList">the list of views</param>
        public void GetLocalViews(out CcList pList)
        {
            pList = new CcListClass();
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            string[] localViews = m_WanPipesClient.GetLocalViews(dialogOwnerHwnd);
            // Each view is described through GetViewInfo. If that lookup fails, the
            // default-initialised info is still added to the list.
            for (int i = 0; i < localViews.Length; i++)
            {
                VSI_VIEW_INFO viewInfo = new VSI_VIEW_INFO();
                int status;
                GetViewInfo(localViews[i], ref viewInfo, out status);
                ICcViewInfo info = new CcViewInfoClass();
                info.CopyFrom(ref viewInfo);
                pList.AddTail(info);
            }
        }

        /// <summary>
        /// Gets information about the view of a specified path
        /// </summary>
        /// <param name="pathname">the path of the file of interest</param>
        /// <param name="pViewInfo">IN/OUT param with the view information</param>
        /// <param name="status">1 on success, 0 on failure</param>
        public void GetViewInfo(string pathname, ref VSI_VIEW_INFO pViewInfo, out int status)
        {
            try
            {
                int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
                status = 1;
                WanViewInfo wvi = m_WanPipesClient.GetViewInfo(dialogOwnerHwnd, pathname);

                pViewInfo.bInView = Convert.ToInt16(wvi.bInView);
                if (!wvi.bInView)
                {
                    return;
                }

                // The type defaults to snapshot and is changed only when the listener reports an
                // automatic view.
                pViewInfo.eViewType = VSI_VIEW_TYPE.VSI_VIEW_TYPE_SNAPSHOT;
                if (wvi.bIsAutomaticView)
                {
                    pViewInfo.eViewType = VSI_VIEW_TYPE.VSI_VIEW_TYPE_AUTOMATIC;
                }
                // nRequestKind limits the work done. A value of 1 stops after the view type, and 2
                // stops after the tag, root and UCM flag. Any other value fills in the activity
                // fields as well.
                if (pViewInfo.nRequestKind == 1)
                {
                    return;
                }
                pViewInfo.bstrViewTag = wvi.viewTag;
                pViewInfo.bstrViewRoot = wvi.viewRoot;
                pViewInfo.bIsUCMView = Convert.ToInt16(wvi.bUcmView);
                if (!wvi.bUcmView)
                {
                    return;
                }
                if (pViewInfo.nRequestKind == 2)
                {
                    return;
                }
                // The activity selector goes into the description field and the headline goes into
                // the name field.
                pViewInfo.bstrActivityDesc = wvi.activitySelector;
                pViewInfo.bstrActivityName = wvi.activityHeadline;
                // the code for the below would be obtained with some overhead and is not quyite relevant
                pViewInfo.bstrStreamName = string.Empty;
                pViewInfo.bstrParentName = string.Empty;
                pViewInfo.bstrProjectName = string.Empty;
            }
            catch (SystemException e)
            {
                DisplayException(e, "ICcBaseOps.GetViewInfo");
                status = 0;
            }
        }

        /// <summary>
        /// Bring up the history log for a specified file
        /// </summary>
        /// <param name="pathname">path of the file</param>
        public void History(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.History(dialogOwnerHwnd, pathname);
        }

        /// <summary>
        /// Brings up a merge manager for the specified file.
        /// </summary>
        /// <param name="pathname">path of the file to perofrm the merge</param>
        public void MergeManager(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            // Only characters at the ends of the path are trimmed. Invalid characters inside the
            // path are kept.
            pathname = pathname.Trim(Path.GetInvalidPathChars());
            m_WanPipesClient.FindMerge(dialogOwnerHwnd, pathname, ShowLocalViews());
        }

        /// <summary>
        /// Removes a view.
        /// </summary>
        /// <param name="pathname">path of the view to remove</param>
        /// <param name="status">True, on success. False otherwise.</param>
        public void RemoveView(string pathname, out int status)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            status = Convert.ToInt32(m_WanPipesClient.RemoveView(dialogOwnerHwnd, pathname, ShowLocalViews()));
        }

        /// <summary>
        /// Show the user preferences UI
        /// </summary>
        /// <param name="ViewType">The view type snapshot/dynamic</param>
        public void ShowUserPreferences(VSI_VIEW_TYPE ViewType)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.ShowUserPreferences(dialogOwnerHwnd);
        }

        /// <summary>
        /// Update the view at the specified pathname
        /// </summary>
        /// <param name="pathname">path of the element</param>
        public void UpdateView(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            // The update runs quietly. The single result drives the cache refresh, and a null
            // array means no refresh.
            bool[] results = m_WanPipesClient.Update(dialogOwnerHwnd, new string[1] { pathname }, true /* quiet */, ShowLocalViews());
            if (results != null)
                RefreshCache(pathname, results[0]);
        }

        /// <summary>
        /// Launch the version tree UI.
        /// </summary>
        /// <param name="pathname">path of the file</param>
        public void VersionTree(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.VTree(dialogOwnerHwnd, pathname);
        }

        /// <summary>
        /// Open a view explorer dialog box
        /// </summary>
        /// <param name="pathname"></param>
        public void ViewExplorer(string pathname)
        {
            m_WanPipesClient.ViewExplorer();
        }
        /// <summary>
        /// Connect to the server.
        /// </summary>
        /// <param name="pathname">path of the view whose connect state is to be changed</param>
        public void Connect(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.Connect(dialogOwnerHwnd, pathname);
        }

        /// <summary>
        /// Disconnect from the server.
        /// </summary>
        /// <param name="pathname">path of the view whose connect state is to be changed</param>
        public void Disconnect(string pathname)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.Disconnect(dialogOwnerHwnd, pathname);
        }

        public void IsConnected(string pathname, out bool isConnected)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Hashtable viewInfo = m_WanPipesClient.GetWebViewInfo(dialogOwnerHwnd, pathname);
            // The casts assume the hashtable contains these keys. A missing key yields null, and
            // unboxing it to bool throws.
            isConnected = (bool)viewInfo["bIsViewConnected"];
        }

        public void GetServerUrl(string pathname, out string serverUrl)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Hashtable viewInfo = m_WanPipesClient.GetWebViewInfo(dialogOwnerHwnd, pathname);
            serverUrl = (string)viewInfo["serverUrl"];
        }
        public void IsWorkingDisconnected(string pathname, out bool isWorkingDisconnected)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            Hashtable viewInfo = m_WanPipesClient.GetWebViewInfo(dialogOwnerHwnd, pathname);
            isWorkingDisconnected = (bool)viewInfo["bIsViewWorkingDisconnected"];
        }

        public void IsAutomaticViewSupported(out bool isAutomaticViewSupported)
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            isAutomaticViewSupported = m_WanPipesClient.IsAutomaticViewSupported(dialogOwnerHwnd);
        }

        #endregion

        #region ICcSearch Members

        /// <summary>
        /// Launch the search view elements UI.
        /// </summary>
        /// <param name="pSearchCriteria">The search criteria of the files to find</param>
        /// <param name="results">results of the search</param>
        public void Search(CcSearchCriteria pSearchCriteria, out CcVsiSearchDefs.Interop.ICcCacheElemList results)
        {
            ICcCache pCache;

            try
            {
                int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();

                pCache = m_WanServicesObj.GetICcCache();
                // Without a cache, no path can be mapped to an element, so the search returns null
                // before contacting the listener.
                if (null == pCache)
                {
                    results = null;
                    return;
                }

                Array slist = null;

                string searchPath = null;
                pSearchCriteria.GetSearchPath(ref searchPath);

                // Extracting the search type from the search criteria;
                int type = 0, folder = 0;
                bool lineage = false;
                bool hijacked = false, reserved = false, pno_update = false;

                pSearchCriteria.GetSearchType(ref type);
                if (BitwiseCompare(type, (int)CCSEARCHTYPE.CC_HIJACKED))
                    hijacked = true;
                if (BitwiseCompare(type, (int)CCSEARCHTYPE.CC_RESERVED))
                    reserved = true;
                if (BitwiseCompare(type, (int)CCSEARCHTYPE.CC_ANCESTOR))
                    lineage = true;

                // Extracting the search folders type from the search criteria;
                pSearchCriteria.GetAdditionalFolders(ref folder);
                // Any one of these folder flags turns on pno_update. The else-if chain stops at
                // the first match, but every branch gives the same result.
                if (BitwiseCompare(folder, (int)CCSEARCHFOLDER.CC_CHECKED_OUT_BY_OTHER_USER))
                    pno_update = true;
                else if (BitwiseCompare(folder, (int)CCSEARCHFOLDER.CC_DERIVED_OBJECTS))
                    pno_update = true;
                else if (BitwiseCompare(folder, (int)CCSEARCHFOLDER.CC_DERIVED_SYMBOLIC_LINK))
                    pno_update = true;

                slist = m_WanPipesClient.Search(dialogOwnerHwnd, searchPath, lineage, reserved, hijacked, pno_update, false);
                // At this point we have a list of file names for the VSD infrastructure to understand

                // We need to convert these paths to cache element objects one by one:
                results = null;
                int count = slist.GetLength(0);
                // An empty search result is returned as null, not as an empty list.
                if (count <= 0)
                {
                    results = null;
                    return;
                }

                results = (CcVsiSearchDefs.Interop.ICcCacheElemList)new CcCacheElemListClass();
                for (int i = 0; i < count; i++)
                {
                    string path = (string)slist.GetValue(i);
                    CcCacheElem pElem = null;
                    pCache.GetCacheElem(path, ref pElem);
                    if (pElem != null)
                    {
                        int status = 0;
                        // Each element's state is updated without forcing a server query before it
                        // is added. Paths that have no cache element are skipped.
                        UpdateCacheElem(pElem, 0, out status, false);
                        results.AddTail((CcVsiSearchDefs.Interop.ICcCacheElem)pElem);
                    }
                }
            }
            catch (System.SystemException e)
            {
                DisplayException(e, ("ICcSearch.Search"));
                results = null;
            }
        }

        #endregion

        #region ICcDynamicViews Members
        public void StartView()
        {
            int dialogOwnerHwnd = m_WanServicesObj.GetDialogOwnerHwnd();
            m_WanPipesClient.StartDynamicView(dialogOwnerHwnd);
        }
        #endregion

    }

    static class GuidList
    {
        public const string guidCcVsiWanServicePkgString = "76725717-18e0-4301-b7cc-51ee37b975f5";
        public const string guidCcVsiWanServiceString = "75584c84-2d5f-4ecd-ab64-97106c753ecb";

        public static readonly Guid guidCcVsiWanServicePkg = new Guid(guidCcVsiWanServicePkgString);
        public static readonly Guid guidCcVsiWanService = new Guid(guidCcVsiWanServiceString);
        public static Guid guidICcElmOps = new Guid("{33C6EB3A-192E-4912-B128-039B33E330B5}");
        public static Guid guidICcBaseOps = new Guid("{A7BE6EFE-18C8-4E6E-8DC0-A2F5039BA087}");
        public static Guid guidIClearCase = new Guid("6F8B7CC4-A246-420F-B59B-903125F22930");
        public static Guid guidICcStateChg = new Guid("09B9A120-7495-496F-BB09-E6D089E0A4F4");
        public static Guid guidICcCacheElem = new Guid("5CC332E5-474A-4227-A2E0-716FE7DE9608");
        public static Guid guidICcDynamicViews = new Guid("61BAC068-3A16-48BB-A1EC-767D0B4AA97D");
        public static Guid guidICcCache = new Guid("878236DF-44E5-461e-85A2-C22A6B28B44B");
        public static Guid guidICcWebOps = new Guid("A0E378EA-2AE8-4424-9F15-5E24DA39D3A8");

    };

    class Utils
    {
        /// <summary>
        /// Determine if this is a rename
        /// </summary>
        /// <param name="pathname"></param>
        /// <param name="newPathname"></param>
        /// <returns></returns>
        public static bool IsRename(
            string pathname,
            string newPathname)
        {
            string sourcePath, destinationPath, sourceLeaf, destinationLeaf;
            SplitPath(pathname, out sourceLeaf, out sourcePath);
            SplitPath(newPathname, out destinationLeaf, out destinationPath);

            // Only the directory parts are compared, with ordinal, case-sensitive equality. Paths
            // that differ only in letter case count as a move.
            if (destinationPath == sourcePath)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This takes a pathname and splits it into leaf and directory portions.
        /// </summary>
        /// <param name="pathname">path to be split</param>
        /// <param name="leaf">folder/file name</param>
        /// <param name="directory">directory path</param>
        public static void SplitPath(string pathname, out string leaf, out string directory)
        {
            int i;
            // The path must contain a separator, because with -1 the Substring call throws. For
            // example, "C:\a\b.txt" gives the directory "C:\a" and the leaf "b.txt", and "C:\a\"
            // gives an empty leaf.
            i = pathname.LastIndexOf(Path.DirectorySeparatorChar);
            directory = pathname.Substring(0, i);
            leaf = pathname.Substring(i + 1);
        }
    }
}
