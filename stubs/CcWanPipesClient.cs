// Stand-in for CcWanPipesClientLib, the client of the ClearCase WAN listener, together with the listener itself:
// the copy-area state (elements, views, activities, web-view connections) is kept in memory, per client, and every
// answer is computed from the requests so far and the disk. Requests that would open a listener dialog are traced
// with their arguments and answered done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CcWanPipesClientLib
{
    public interface IPipesErrorHandler
    {
        int GetDialogOwnerHwnd();
        IntPtr GetForegrndWindow();
        IntPtr GetParentWindow(IntPtr hWnd);
        int SetWaitCursor();
        void HandleError(string errorMsg);
    }

    public class PipesRequestEventArgs : EventArgs
    {
        public PipesRequestEventArgs(string requestString, bool showProgress, string progressMessage)
        {
            RequestString = requestString;
            ShowProgress = showProgress;
            ProgressMessage = progressMessage;
        }

        public string RequestString { get; private set; }
        public bool ShowProgress { get; private set; }
        public string ProgressMessage { get; private set; }
    }

    public class PipesResponseEventArgs : EventArgs
    {
        public PipesResponseEventArgs(string responseString)
        {
            ResponseString = responseString;
        }

        public string ResponseString { get; private set; }
    }

    public delegate void PipesRequestEventHandler(object sender, PipesRequestEventArgs args);
    public delegate void PipesResponseEventHandler(object sender, PipesResponseEventArgs args);

    public class CopyAreaItemInfo
    {
        public bool isValid;
        public bool isElement;
        public bool isFile;
        public bool isHijacked;
        public bool isCheckedOut;
        public bool isReserved;
    }

    public class WanViewInfo
    {
        public bool bInView;
        public bool bIsAutomaticView;
        public string viewTag;
        public string viewRoot;
        public bool bUcmView;
        public string activitySelector;
        public string activityHeadline;
    }

    public class CcWanPipesClient
    {
        private class Element
        {
            public bool CheckedOut, Reserved, Hijacked;
        }

        private class View
        {
            public string Tag, Root, Stream, Activity;
            public bool Connected = true;
        }

        private readonly IPipesErrorHandler m_errorHandler;
        private readonly Dictionary<string, Element> m_elements = new Dictionary<string, Element>();
        private readonly List<View> m_views = new List<View>();
        private readonly Dictionary<string, List<string>> m_streamActivities = new Dictionary<string, List<string>>();
        private string m_viewsFolder;
        private int m_lastViewNumber;
        private bool m_running = true;

        public event PipesRequestEventHandler RequestEvent;
        public event PipesResponseEventHandler ResponseEvent;

        /// <summary>
        /// A task provider whose file does not exist is refused: useTaskAssociation comes back false.
        /// </summary>
        public CcWanPipesClient(IPipesErrorHandler errorHandler, ref bool useTaskAssociation, string taskLocation, bool taskLocation64)
        {
            m_errorHandler = errorHandler;
            if (useTaskAssociation && !File.Exists(taskLocation))
                useTaskAssociation = false;
        }

        public bool ShutDownServer(int dialogOwnerHwnd)
        {
            return Request(null, () => { m_running = false; return true; }, "ShutDownServer");
        }

        #region Requests

        /// <summary>
        /// Raises RequestEvent, computes the answer, then raises ResponseEvent. A progress message makes the request
        /// one that shows progress. Once the listener is shut down, every request fails.
        /// </summary>
        private T Request<T>(string progressMessage, Func<T> answer, string command, params object[] args)
        {
            if (!m_running)
                throw new InvalidOperationException("The ClearCase WAN listener has shut down: " + command + " failed");
            if (RequestEvent != null)
                RequestEvent(this, new PipesRequestEventArgs(command + Describe(args), progressMessage != null, progressMessage));
            T result = default(T);
            try
            {
                result = answer();
            }
            finally
            {
                if (ResponseEvent != null)
                    ResponseEvent(this, new PipesResponseEventArgs(command + " -> " + Describe(result)));
            }
            return result;
        }

        private static string Describe(object value)
        {
            if (value == null || value is string || value.GetType().IsPrimitive)
                return value == null ? "null" : value.ToString();
            if (value is DictionaryEntry)
                return ((DictionaryEntry)value).Key + "=" + Describe(((DictionaryEntry)value).Value);
            if (value is IEnumerable)
                return "(" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Describe)) + ")";
            return "(" + string.Join(", ", value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(field => field.Name + "=" + Describe(field.GetValue(value)))) + ")";
        }

        /// <summary>
        /// A listener dialog: traced with its arguments and answered done.
        /// </summary>
        private bool Dialog(string command, params object[] args)
        {
            return Request(null, () => true, command, args);
        }

        /// <summary>
        /// Applies an operation to each path in turn; it returns null on success or the reason it refused the path.
        /// A refused path answers false and is reported to the error handler.
        /// </summary>
        private bool[] ForEachPath(string command, IEnumerable paths, Func<string, string> operation, params object[] args)
        {
            string[] pathnames = paths.Cast<string>().ToArray();
            return Request(command + "...", () => pathnames.Select(path =>
            {
                string refusal = operation(path);
                if (refusal != null)
                    m_errorHandler.HandleError(command + ": " + path + " " + refusal);
                return refusal == null;
            }).ToArray(), command, new object[] { pathnames }.Concat(args).ToArray());
        }

        private Element Find(string path)
        {
            Element element;
            m_elements.TryGetValue(path, out element);
            return element;
        }

        private static bool IsUnder(string path, string folder)
        {
            return path == folder || path.StartsWith(folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar);
        }

        #endregion

        #region Elements

        public bool[] AddToSource(int dialogOwnerHwnd, Array paths, bool silent)
        {
            return ForEachPath("AddToSource", paths, path =>
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                    return "does not exist";
                if (Find(path) != null)
                    return "is already an element";
                m_elements[path] = new Element();
                return null;
            }, silent);
        }

        public bool[] Checkout(int dialogOwnerHwnd, Array paths, bool silent)
        {
            return ForEachPath("Checkout", paths, path =>
            {
                Element element = Find(path);
                if (element == null)
                    return "is not an element";
                if (element.CheckedOut)
                    return "is already checked out";
                element.CheckedOut = element.Reserved = true;
                return null;
            }, silent);
        }

        public bool[] Checkin(int dialogOwnerHwnd, Array paths, bool silent)
        {
            return EndCheckout("Checkin", paths, silent);
        }

        public bool[] UndoCheckOut(int dialogOwnerHwnd, Array paths, bool silent)
        {
            return EndCheckout("UndoCheckOut", paths, silent);
        }

        private bool[] EndCheckout(string command, Array paths, bool silent)
        {
            return ForEachPath(command, paths, path =>
            {
                Element element = Find(path);
                if (element == null || !element.CheckedOut)
                    return "is not checked out";
                element.CheckedOut = element.Reserved = false;
                return null;
            }, silent);
        }

        public bool[] Hijack(int dialogOwnerHwnd, Array paths)
        {
            return ForEachPath("Hijack", paths, path =>
            {
                Element element = Find(path);
                if (element == null || element.CheckedOut)
                    return element == null ? "is not an element" : "is checked out";
                element.Hijacked = true;
                return null;
            });
        }

        public bool[] UndoHijack(int dialogOwnerHwnd, Array paths)
        {
            return ForEachPath("UndoHijack", paths, path =>
            {
                Element element = Find(path);
                if (element == null || !element.Hijacked)
                    return "is not hijacked";
                element.Hijacked = false;
                return null;
            });
        }

        public bool[] Update(int dialogOwnerHwnd, Array paths, bool quiet, bool showLocalViews)
        {
            return ForEachPath("Update", paths, path => Find(path) == null ? "is not an element" : null, quiet, showLocalViews);
        }

        public bool Rename(int dialogOwnerHwnd, string path, string newLeaf)
        {
            return ForEachPath("Rename", new string[] { path },
                source => MoveElement(source, Path.Combine(Path.GetDirectoryName(source), newLeaf)), newLeaf)[0];
        }

        public bool[] Move(int dialogOwnerHwnd, string[] paths, string destinationFolder)
        {
            return ForEachPath("Move", paths,
                source => MoveElement(source, Path.Combine(destinationFolder, Path.GetFileName(source))), destinationFolder);
        }

        private string MoveElement(string source, string destination)
        {
            Element element = Find(source);
            if (element == null)
                return "is not an element";
            try
            {
                if (Directory.Exists(source))
                    Directory.Move(source, destination);
                else
                    File.Move(source, destination);
            }
            catch (SystemException e)
            {
                return "cannot be moved: " + e.Message;
            }
            m_elements.Remove(source);
            m_elements[destination] = element;
            return null;
        }

        public bool[] Remove(int dialogOwnerHwnd, string[] paths)
        {
            return ForEachPath("Remove", paths, path =>
            {
                if (!m_elements.Remove(path))
                    return "is not an element";
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else
                    File.Delete(path);
                return null;
            });
        }

        /// <summary>
        /// Only a full path can be looked up.
        /// </summary>
        public CopyAreaItemInfo GetItemInfo(int dialogOwnerHwnd, string path, bool forceServerCall)
        {
            return Request(null, () =>
            {
                Element element = Find(path);
                return new CopyAreaItemInfo
                {
                    isValid = Path.IsPathRooted(path),
                    isElement = element != null,
                    isFile = File.Exists(path),
                    isHijacked = element != null && element.Hijacked,
                    isCheckedOut = element != null && element.CheckedOut,
                    isReserved = element != null && element.Reserved
                };
            }, "GetItemInfo", path, forceServerCall);
        }

        /// <summary>
        /// The checked-out elements under searchPath, reserved ones only when asked, and the hijacked ones when asked.
        /// </summary>
        public Array Search(int dialogOwnerHwnd, string searchPath, bool lineage, bool reserved, bool hijacked, bool noUpdate, bool showDialog)
        {
            return Request("Searching...", () => m_elements
                .Where(pair => IsUnder(pair.Key, searchPath)
                    && ((pair.Value.CheckedOut && (reserved || !pair.Value.Reserved)) || (hijacked && pair.Value.Hijacked)))
                .Select(pair => pair.Key).OrderBy(path => path, StringComparer.Ordinal).ToArray(),
                "Search", searchPath, lineage, reserved, hijacked, noUpdate, showDialog);
        }

        #endregion

        #region Views

        private View ViewOf(string path)
        {
            return m_views.FirstOrDefault(view => path != null && IsUnder(path, view.Root));
        }

        /// <summary>
        /// A view folder under this client's views folder, a new temporary folder.
        /// </summary>
        private string NewView(string tag, string stream)
        {
            if (m_viewsFolder == null)
                m_viewsFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            View view = new View { Tag = tag, Root = Path.Combine(m_viewsFolder, tag), Stream = stream };
            Directory.CreateDirectory(view.Root);
            m_views.Add(view);
            return view.Root;
        }

        public string[] CreateView(int dialogOwnerHwnd)
        {
            return Request("Creating view...", () => new string[] { NewView(Environment.UserName + "_view" + ++m_lastViewNumber, null) }, "CreateView");
        }

        /// <summary>
        /// A development view and an integration view on one new stream.
        /// </summary>
        public string[] JoinProject(int dialogOwnerHwnd)
        {
            return Request("Joining project...", () =>
            {
                string stream = Environment.UserName + "_stream" + ++m_lastViewNumber;
                m_streamActivities[stream] = new List<string>();
                return new string[] { NewView(stream + "_dev", stream), NewView(stream + "_int", stream) };
            }, "JoinProject");
        }

        public string[] GetLocalViews(int dialogOwnerHwnd)
        {
            return Request(null, () => m_views.Select(view => view.Root).ToArray(), "GetLocalViews");
        }

        public WanViewInfo GetViewInfo(int dialogOwnerHwnd, string path)
        {
            return Request(null, () =>
            {
                View view = ViewOf(path);
                if (view == null)
                    return new WanViewInfo();
                return new WanViewInfo
                {
                    bInView = true,
                    viewTag = view.Tag,
                    viewRoot = view.Root,
                    bUcmView = view.Stream != null,
                    activitySelector = view.Activity,
                    activityHeadline = Headline(view.Activity)
                };
            }, "GetViewInfo", path);
        }

        public bool RemoveView(int dialogOwnerHwnd, string path, bool showLocalViews)
        {
            return InView("RemoveView", path, false, view =>
            {
                Directory.Delete(view.Root, true);
                m_views.Remove(view);
                return true;
            }, showLocalViews);
        }

        /// <summary>
        /// Runs an operation on the view that holds the path; a path in no view, or in a view that is not a UCM view
        /// where one is needed, is reported to the error handler and answers false.
        /// </summary>
        private bool InView(string command, string path, bool needsUcm, Func<View, bool> operation, params object[] args)
        {
            return Request(null, () =>
            {
                View view = ViewOf(path);
                if (view != null && (view.Stream != null || !needsUcm))
                    return operation(view);
                m_errorHandler.HandleError(command + ": " + path + (view == null ? " is in no view" : " is not in a UCM view"));
                return false;
            }, command, new object[] { path }.Concat(args).ToArray());
        }

        public bool IsAutomaticViewSupported(int dialogOwnerHwnd)
        {
            return Request(null, () => false, "IsAutomaticViewSupported");
        }

        #endregion

        #region Activities

        /// <summary>
        /// An activity's headline is the name in its selector, as in "activity:name@vob".
        /// </summary>
        private static string Headline(string selector)
        {
            return selector == null ? null : selector.Substring(selector.IndexOf(':') + 1).Split('@')[0];
        }

        /// <summary>
        /// Sets the view's current activity, adding it to the view's stream when it is new there.
        /// </summary>
        public bool SetCurrentActivity(int dialogOwnerHwnd, string path, string selector, bool showDialog)
        {
            return InView("SetCurrentActivity", path, true, view =>
            {
                if (!m_streamActivities[view.Stream].Contains(selector))
                    m_streamActivities[view.Stream].Add(selector);
                view.Activity = selector;
                return true;
            }, selector, showDialog);
        }

        public bool GetCurrentActivity(int dialogOwnerHwnd, string path, ref string selector, ref string headline)
        {
            string activity = null;
            bool found = InView("GetCurrentActivity", path, true, view => (activity = view.Activity) != null);
            selector = activity;
            headline = Headline(activity);
            return found;
        }

        public bool GetStreamActivities(int dialogOwnerHwnd, string path, ref Array selectors, ref Array headlines)
        {
            List<string> activities = null;
            bool found = InView("GetStreamActivities", path, true, view => (activities = m_streamActivities[view.Stream]) != null);
            if (found)
            {
                selectors = activities.ToArray();
                headlines = activities.Select(Headline).ToArray();
            }
            return found;
        }

        /// <summary>
        /// The browse dialog chooses the view's current activity, else the first of its stream's.
        /// </summary>
        public bool BrowseStreamActivities(int dialogOwnerHwnd, string path, ref string descriptor, ref string headline)
        {
            string activity = null;
            bool found = InView("BrowseStreamActivities", path, true,
                view => (activity = view.Activity ?? m_streamActivities[view.Stream].FirstOrDefault()) != null);
            descriptor = activity;
            headline = Headline(activity);
            return found;
        }

        #endregion

        #region Web views

        public bool Connect(int dialogOwnerHwnd, string path)
        {
            return InView("Connect", path, false, view => view.Connected = true);
        }

        public bool Disconnect(int dialogOwnerHwnd, string path)
        {
            return InView("Disconnect", path, false, view => { view.Connected = false; return true; });
        }

        /// <summary>
        /// A view that is not connected works disconnected; its server is the listener's machine.
        /// </summary>
        public Hashtable GetWebViewInfo(int dialogOwnerHwnd, string path)
        {
            return Request(null, () =>
            {
                View view = ViewOf(path);
                Hashtable info = new Hashtable();
                info["bIsViewConnected"] = view != null && view.Connected;
                info["bIsViewWorkingDisconnected"] = view != null && !view.Connected;
                info["serverUrl"] = view == null ? string.Empty : "http://" + Environment.MachineName + "/";
                return info;
            }, "GetWebViewInfo", path);
        }

        #endregion

        #region Listener dialogs

        public bool DeliverDefault(int dialogOwnerHwnd, string path, bool showLocalViews) { return Dialog("DeliverDefault", path, showLocalViews); }
        public bool DeliverAdvanced(int dialogOwnerHwnd, string path, bool showLocalViews) { return Dialog("DeliverAdvanced", path, showLocalViews); }
        public bool RebaseDefault(int dialogOwnerHwnd, string path, bool showLocalViews) { return Dialog("RebaseDefault", path, showLocalViews); }
        public bool RebaseAdvanced(int dialogOwnerHwnd, string path, bool showLocalViews) { return Dialog("RebaseAdvanced", path, showLocalViews); }
        public bool MakeBaseline(int dialogOwnerHwnd, string path) { return Dialog("MakeBaseline", path); }
        public bool RecommendBaseline(int dialogOwnerHwnd, string path) { return Dialog("RecommendBaseline", path); }
        public bool ShowActivities(int dialogOwnerHwnd, string path) { return Dialog("ShowActivities", path); }
        public bool ComparePredecessor(int dialogOwnerHwnd, string path) { return Dialog("ComparePredecessor", path); }
        public bool GetProperties(int dialogOwnerHwnd, string pathOrSelector, int objectType) { return Dialog("GetProperties", pathOrSelector, objectType); }
        public bool SetConfigSpec(int dialogOwnerHwnd, string path, bool showLocalViews) { return Dialog("SetConfigSpec", path, showLocalViews); }
        public bool History(int dialogOwnerHwnd, string path) { return Dialog("History", path); }
        public bool FindMerge(int dialogOwnerHwnd, string path, bool showLocalViews) { return Dialog("FindMerge", path, showLocalViews); }
        public bool ShowUserPreferences(int dialogOwnerHwnd) { return Dialog("ShowUserPreferences"); }
        public bool VTree(int dialogOwnerHwnd, string path) { return Dialog("VTree", path); }
        public bool ViewExplorer() { return Dialog("ViewExplorer"); }
        public bool StartDynamicView(int dialogOwnerHwnd) { return Dialog("StartDynamicView"); }

        #endregion
    }
}
