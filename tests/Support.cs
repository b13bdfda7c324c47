// What the tests share: the package loaded by the example's host over a folder of their own, the requests the
// service traces, and the window table of the user32 stand-in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using CcVsiInterfaces.Interop;
using Example;
using Vsip.CcVsiWanService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each instance owns a new Host, a random temp folder and a trace listener. Dispose undoes
    /// them in order: remove the listener, unload unless already unloaded, then delete the folder
    /// with its contents.
    /// </summary>
    public class Loaded : IDisposable
    {
        public readonly Host Host = new Host();
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        public readonly List<string> Trace = new List<string>();
        private readonly TraceListener m_listener;
        /// <summary>
        /// Set by Unload so that Dispose does not unload a second time after a test unloaded on its
        /// own.
        /// </summary>
        private bool m_unloaded;

        public Loaded(bool commandLineMode = false)
        {
            m_listener = new Listener(Trace);
            // The listener collection is process-wide, and test parallelization is disabled for
            // the assembly, so Trace collects only the running test's lines.
            System.Diagnostics.Trace.Listeners.Add(m_listener);
            // Set before Load, so the package sees the mode while it loads.
            Host.Shell.CommandLineMode = commandLineMode;
            Host.Load();
        }

        public CcVsiWanService Service { get { return Host.Service; } }

        public string NewFile(string name)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>A list of the paths' cache elements, each added to the core package's cache.</summary>
        public CcCacheElemList Elements(params string[] paths)
        {
            CcCacheElemList list = new CcCacheElemList();
            foreach (string path in paths)
                list.AddTail(Elem(path) ?? Host.Core.AddCacheElem(path));
            return list;
        }

        public CcCacheElem Elem(string path)
        {
            CcCacheElem elem = null;
            // elem stays null when the core has no element for the path, which Elements relies on
            // for its fallback.
            Host.Core.GetCacheElem(path, ref elem);
            return elem;
        }

        public void Unload()
        {
            m_unloaded = true;
            Host.Unload();
        }

        public void Dispose()
        {
            System.Diagnostics.Trace.Listeners.Remove(m_listener);
            if (!m_unloaded)
                Unload();
            Directory.Delete(Folder, true);
        }

        private class Listener : TraceListener
        {
            private readonly List<string> m_lines;

            public Listener(List<string> lines) { m_lines = lines; }
            /// <summary>
            /// The lock guards the shared list in case trace writes arrive from more than one
            /// thread.
            /// </summary>
            public override void Write(string message) { lock (m_lines) m_lines.Add(message); }
            /// <summary>
            /// No newline is added, so each entry equals the traced message and tests can compare
            /// lines exactly.
            /// </summary>
            public override void WriteLine(string message) { Write(message); }
        }
    }

    static class User32
    {
        [DllImport("user32.dll")] public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        /// <summary>
        /// The handle is taken as an int here to match the shell's DialogOwner cast in the tests.
        /// </summary>
        [DllImport("user32.dll")] public static extern bool EnableWindow(int hWnd, bool bEnable);
        [DllImport("user32.dll")] public static extern bool IsWindowEnabled(int hWnd);
    }
}
