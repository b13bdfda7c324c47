/*
 * Tests loading, unloading and request handling of the package. Each test builds a Loaded fixture,
 * which loads the package through the example host over a temporary folder and unloads it on
 * dispose. The tests check three things about loading: the service is handed out through
 * GetService, command-line mode leaves it absent, and a missing task provider turns task
 * association off in the registry. The last tests check the shell's wait cursor, progress and
 * dialog owner around a request, and that a listener error reaches the shell's message list.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using CcVsiInterfaces.Interop;
using Vsip.CcVsiWanService;
using Xunit;

namespace Tests
{
    public class PackageTests
    {
        const VSI_VIEW_TYPE Snapshot = VSI_VIEW_TYPE.VSI_VIEW_TYPE_SNAPSHOT;

        [Fact]
        public void LoadRegistersAndPromotesTheService()
        {
            using (Loaded loaded = new Loaded())
            {
                Assert.NotNull(loaded.Service);
                // Both sides must be one object: the service Loaded exposes and the one the
                // package returns when asked by the CcVsiWanService type.
                Assert.Same(loaded.Service, ((CcVsiWanServices)loaded.Host.Package).GetService(typeof(CcVsiWanService)));
            }
        }

        [Fact]
        public void CommandLineModeRegistersNoService()
        {
            using (Loaded loaded = new Loaded(commandLineMode: true))
            {
                Assert.Null(loaded.Service);
                Assert.Null(((CcVsiWanServices)loaded.Host.Package).GetService(typeof(CcVsiWanService)));
            }
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 1)]
        public void ATaskProviderThatDoesNotExistTurnsTaskAssociationOff(bool providerExists, int expected)
        {
            // GetTempFileName creates an empty file, so the existing case points at a real file
            // and deleting it gives a path known to be absent.
            string provider = Path.GetTempFileName();
            if (!providerExists)
                File.Delete(provider);
            // Mono's registry drops what every handle of a key sees once one of them is closed, so
            // each step opens the settings afresh.
            const string Settings = @"Software\Microsoft\VisualStudio\8.0\ClearCase";
            using (RegistryKey settings = Registry.CurrentUser.CreateSubKey(Settings))
            {
                settings.SetValue("UseTaskAssociation", 1);
                settings.SetValue("TaskProviderLocation", provider + "|64");
            }
            try
            {
                // The key is opened only after Loaded is constructed, so it reads the value as
                // left by loading.
                using (new Loaded())
                using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(Settings))
                    Assert.Equal(expected, settings.GetValue("UseTaskAssociation"));
            }
            finally
            {
                // Cleanup opens the key writable, as DeleteValue needs, and runs in finally so a
                // failed assertion does not leave the values behind for later tests.
                using (RegistryKey settings = Registry.CurrentUser.OpenSubKey(Settings, true))
                {
                    settings.DeleteValue("UseTaskAssociation");
                    settings.DeleteValue("TaskProviderLocation");
                }
                File.Delete(provider);
            }
        }

        [Fact]
        public void UnloadShutsTheListenerDown()
        {
            using (Loaded loaded = new Loaded())
            {
                loaded.Unload();
                // Dispose then skips a second unload because Unload marked the fixture unloaded.
                Assert.Throws<InvalidOperationException>(() => loaded.Service.History(loaded.Folder));
            }
        }

        [Fact]
        public void ARequestShowsProgressAndTheWaitCursorThenClearsTheStatusBarAndEnablesTheWindow()
        {
            using (Loaded loaded = new Loaded())
            {
                string file = loaded.NewFile("a.txt");
                int owner = (int)loaded.Host.Shell.DialogOwner;
                // The owner is disabled first, so the later IsWindowEnabled check shows the
                // request enabled it again.
                User32.EnableWindow(owner, false);

                loaded.Service.Mkelem(Snapshot, loaded.Elements(file), false);

                Assert.Equal(1, loaded.Host.Shell.WaitCursorCount);
                Assert.True(User32.IsWindowEnabled(owner));
                // Clearing the progress need not have happened when Mkelem returns, so this polls
                // up to 50 × 100 ms, about five seconds.
                for (int wait = 0; wait < 50 && loaded.Host.Shell.ProgressClearedCount == 0; wait++)
                    Thread.Sleep(100);
                Assert.False(loaded.Host.Shell.ProgressShown);
                Assert.Equal(1, loaded.Host.Shell.ProgressClearedCount);

                VSI_VIEW_INFO info = new VSI_VIEW_INFO();
                int status;
                loaded.Service.GetViewInfo(file, ref info, out status);
                // The count stays 1, so GetViewInfo must not show the wait cursor.
                Assert.Equal(1, loaded.Host.Shell.WaitCursorCount);
            }
        }

        [Fact]
        public void AListenerErrorReachesTheShellsMessageBox()
        {
            using (Loaded loaded = new Loaded())
            {
                string file = loaded.NewFile("a.txt");
                loaded.Service.Checkout(Snapshot, loaded.Elements(file), false);
                // The file exists but was never made an element, so exactly one message is
                // expected, prefixed with the request name.
                Assert.Equal(new[] { "Checkout: " + file + " is not an element" }, loaded.Host.Shell.Messages.ToArray());
            }
        }
    }
}
