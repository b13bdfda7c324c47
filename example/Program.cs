// Loads the package into the shell stand-in and runs its jobs the way the core ClearCase VSI package calls them:
// with files on the command line, adds them to source control, checks them out, searches their folder and checks
// them in; then creates views, reads their info, sets an activity and changes a view's connection; opens the Undo
// Checkout dialog over the files; and unloads the package.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CcVsiInterfaces.Interop;
using CcVsiSearchDefs.Interop;
using CcVsiWanServer.Interop;
using Vsip.CcVsiWanService;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// Every element operation below is run as if on a snapshot view.
        /// </summary>
        const VSI_VIEW_TYPE Snapshot = VSI_VIEW_TYPE.VSI_VIEW_TYPE_SNAPSHOT;

        /// <summary>
        /// The main thread runs in a single-threaded apartment, which the modal Undo Checkout
        /// dialog shown at the end expects.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Routes Trace output, including any the package writes, to the console next to this
            // program's own lines.
            Trace.Listeners.Add(new ConsoleTraceListener());
            Host host = new Host();
            // Load has to come first: it sets host.Service, which every later step uses, and
            // Core.ElementOps, which CcCacheElem.Refresh calls.
            host.Load();
            Console.WriteLine("Loaded CcVsiWanServices; WAN service: " + host.Service);

            // Relative arguments are made absolute because the core cache is keyed by the exact
            // path string, so PrintStatus finds an element only under the same full path that
            // AddCacheElem was given.
            string[] paths = args.Select(Path.GetFullPath).ToArray();
            // The element steps and the Undo Checkout dialog need at least one file, and Elements
            // reads paths[0]; the view steps run with or without files.
            if (paths.Length > 0)
                Elements(host, paths);
            Views(host);
            if (paths.Length > 0)
                UndoCheckout(paths);

            host.Unload();
            Console.WriteLine("Unloaded CcVsiWanServices");
        }

        static void Elements(Host host, string[] paths)
        {
            // AddCacheElem replaces any earlier entry for the same path, so a path given twice
            // puts two elements in this list while the cache keeps only the second.
            CcCacheElemList elements = new CcCacheElemList();
            foreach (string path in paths)
                elements.AddTail(host.Core.AddCacheElem(path));

            // The steps follow an element's life: it is made an element, checked out, found by the
            // search while checked out, and then checked in.
            host.Service.Mkelem(Snapshot, elements, false);
            host.Service.Checkout(Snapshot, elements, false);
            PrintStatus(host, paths);

            // Only the first file's folder is searched, so checked-out files from other folders
            // may not be listed.
            string folder = Path.GetDirectoryName(paths[0]);
            ICcCacheElemList found;
            // CC_RESERVED asks for reserved checkouts, and 0 sets no CCSEARCHFOLDER flag.
            host.Service.Search(new CcSearchCriteria(folder, CCSEARCHTYPE.CC_RESERVED, 0), out found);
            Array foundPaths = null;
            // ICcCacheElemList has no way to read paths, so a non-null result is cast to
            // CcCacheElemList to call GetPathnames.
            if (found != null)
                ((CcCacheElemList)found).GetPathnames(ref foundPaths);
            Console.WriteLine("Checkouts found in " + folder + ": " + (found == null ? "none" : string.Join(", ", (string[])foundPaths)));

            host.Service.Checkin(Snapshot, elements, false);
            PrintStatus(host, paths);
        }

        static void PrintStatus(Host host, string[] paths)
        {
            foreach (string path in paths)
            {
                CcCacheElem elem = null;
                // GetCacheElem leaves elem null for a path that was never added; every path here
                // was added in Elements.
                host.Core.GetCacheElem(path, ref elem);
                Console.WriteLine($"{path}: element {elem.IsElement}, checked out {elem.IsCheckedOut}, reserved {elem.IsReserved}, hijacked {elem.IsHijacked}");
            }
        }

        static void Views(Host host)
        {
            host.Service.CreateView();
            Console.WriteLine("Created view " + Host.LastView("Development"));
            host.Service.JoinProject();
            string view = Host.LastView("Development");
            Console.WriteLine("Joined project: development view " + view + ", integration view " + Host.LastView("Integration"));

            CcList localViews;
            host.Service.GetLocalViews(out localViews);
            foreach (ICcViewInfo localView in localViews)
            {
                VSI_VIEW_INFO info;
                localView.CopyTo(out info);
                Console.WriteLine($"Local view {info.bstrViewTag} at {info.bstrViewRoot}, UCM {info.bIsUCMView}");
            }

            int status;
            host.Service.SetCurrentActivity(view, "activity:fix_the_build@/vobs/projects", out status);
            string headline, selector;
            host.Service.GetCurrentActivity(view, out headline, out selector, out status);
            Console.WriteLine($"Current activity: {selector} ({headline})");

            // Because viewInfo is passed by ref, it starts from default values, and any field the
            // call leaves unset prints as its default.
            VSI_VIEW_INFO viewInfo = new VSI_VIEW_INFO();
            string inside = Path.Combine(view, "src", "main.c");
            host.Service.GetViewInfo(inside, ref viewInfo, out status);
            Console.WriteLine($"{inside}: in view {viewInfo.bInView}, tag {viewInfo.bstrViewTag}, root {viewInfo.bstrViewRoot}, UCM {viewInfo.bIsUCMView}, activity {viewInfo.bstrActivityDesc} ({viewInfo.bstrActivityName})");

            // Disconnect and then Connect, each followed by a print, so both connection states are
            // shown.
            host.Service.Disconnect(view);
            PrintConnection(host, view);
            host.Service.Connect(view);
            PrintConnection(host, view);
        }

        static void PrintConnection(Host host, string view)
        {
            bool connected, workingDisconnected;
            string serverUrl;
            host.Service.IsConnected(view, out connected);
            host.Service.IsWorkingDisconnected(view, out workingDisconnected);
            host.Service.GetServerUrl(view, out serverUrl);
            Console.WriteLine($"View connected {connected}, working disconnected {workingDisconnected}, server {serverUrl}");
        }

        static void UndoCheckout(string[] paths)
        {
            CcElemInfoArray elements = new CcElemInfoArray();
            foreach (string path in paths)
                elements.Add(new CcElemInfo(path));
            // ShowDialog blocks until the dialog closes. The dialog gets its own CcWanServerClass
            // and path list, separate from host.Service and the core cache.
            new UndoCheckoutDlg(new CcWanServerClass(), elements).ShowDialog();
            Console.WriteLine("Undo Checkout dialog closed");
        }
    }
}
