/*
 * Exercises the service's element operations against a Loaded fixture, which gives a scratch
 * folder, new files, cache elements by path, the shell's messages and a trace of requests. Most
 * tests start from WithElements, run operations in a set order, then check cache flags, files on
 * disk, messages or trace lines. Every test disposes its fixture through using.
 */
using System;
using System.IO;
using CcVsiInterfaces.Interop;
using CcVsiSearchDefs.Interop;
using Xunit;

namespace Tests
{
    public class ElementTests
    {
        /// <summary>
        /// Every service call here passes the snapshot view type.
        /// </summary>
        const VSI_VIEW_TYPE Snapshot = VSI_VIEW_TYPE.VSI_VIEW_TYPE_SNAPSHOT;

        /// <summary>Loaded with two files, a.txt and b.txt, added to source control.</summary>
        static Loaded WithElements(out string a, out string b)
        {
            Loaded loaded = new Loaded();
            a = loaded.NewFile("a.txt");
            b = loaded.NewFile("b.txt");
            // Both files are made elements in one call, so each test starts with a and b under
            // source control and neither checked out.
            loaded.Service.Mkelem(Snapshot, loaded.Elements(a, b), false);
            return loaded;
        }

        /// <summary>
        /// Parent 100 equals VsShell.DialogOwner's default, so only the window whose parent is 200
        /// is expected to come back enabled.
        /// </summary>
        [Theory]
        [InlineData(200, true)]
        [InlineData(100, false)]
        public void CheckoutReenablesTheForegroundWindowWhenItsParentIsNotTheDialogOwner(int parent, bool reenabled)
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                // Window 300 is made the foreground window, given the case's parent and disabled
                // before the checkout runs.
                User32.SetForegroundWindow((IntPtr)300);
                User32.SetParent((IntPtr)300, (IntPtr)parent);
                User32.EnableWindow(300, false);

                loaded.Service.Checkout(Snapshot, loaded.Elements(a), false);

                Assert.True(loaded.Elem(a).IsCheckedOut);
                Assert.True(loaded.Elem(a).IsReserved);
                Assert.False(loaded.Elem(b).IsCheckedOut);
                Assert.Equal(reenabled, User32.IsWindowEnabled(300));
                // User32 is static, so the foreground window is cleared here to keep window 300
                // from carrying into other tests.
                User32.SetForegroundWindow(IntPtr.Zero);
            }
        }

        [Fact]
        public void ResultsRefreshTheElementsInListOrder()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                // c.txt is never made an element but is marked checked out in the cache, and it is
                // listed before a, so its failure must not stop a's refresh.
                string notAnElement = loaded.NewFile("c.txt");
                CcCacheElemList elements = loaded.Elements(notAnElement, a);
                loaded.Elem(notAnElement).SetCheckedOut(true);

                loaded.Service.Checkout(Snapshot, elements, false);

                Assert.True(loaded.Elem(notAnElement).IsCheckedOut);
                Assert.False(loaded.Elem(notAnElement).IsElement);
                Assert.True(loaded.Elem(a).IsCheckedOut);
                // Only the text is kept, as ShowMessageBox adds pszText alone, so exactly one
                // message naming c.txt means a raised none.
                Assert.Equal(new[] { "Checkout: " + notAnElement + " is not an element" }, loaded.Host.Shell.Messages.ToArray());
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CheckinAndUndoCheckoutEndTheCheckout(bool undo)
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                loaded.Service.Checkout(Snapshot, loaded.Elements(a, b), false);
                // Both a and b are checked out first; whichever call ends a's checkout, b must
                // stay checked out.
                if (undo)
                    loaded.Service.UndoCheckout(Snapshot, loaded.Elements(a), false);
                else
                    loaded.Service.Checkin(Snapshot, loaded.Elements(a), false);
                Assert.False(loaded.Elem(a).IsCheckedOut);
                Assert.True(loaded.Elem(b).IsCheckedOut);
            }
        }

        [Fact]
        public void HijackAndUndoHijack()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                // Both files are hijacked but only a is undone, so b keeps its flag.
                loaded.Service.Hijack(Snapshot, loaded.Elements(a, b));
                Assert.True(loaded.Elem(a).IsHijacked);
                loaded.Service.UndoHijack(Snapshot, loaded.Elements(a));
                Assert.False(loaded.Elem(a).IsHijacked);
                Assert.True(loaded.Elem(b).IsHijacked);
            }
        }

        [Fact]
        public void UpdateRefreshesTheElementsAndUpdateViewRunsQuietly()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                loaded.Host.Core.UseCTEPreference = true;
                // Both files are first marked as not elements, so IsElement being true afterwards
                // shows each call refreshed its element.
                loaded.Elem(a).SetElement(false);
                loaded.Elem(b).SetElement(false);

                loaded.Service.Update(Snapshot, loaded.Elements(a));
                loaded.Service.UpdateView(b);

                Assert.True(loaded.Elem(a).IsElement);
                Assert.True(loaded.Elem(b).IsElement);
                // Update is traced with False in its second place and UpdateView with True; both
                // end with True.
                Assert.Contains("Update((" + a + "), False, True)", loaded.Trace);
                Assert.Contains("Update((" + b + "), True, True)", loaded.Trace);
            }
        }

        [Fact]
        public void MkelemMakesAFileAnElement()
        {
            using (Loaded loaded = new Loaded())
            {
                string a = loaded.NewFile("a.txt");
                loaded.Service.Mkelem(Snapshot, loaded.Elements(a), false);
                Assert.True(loaded.Elem(a).IsElement);
                Assert.True(loaded.Elem(a).IsFile);
            }
        }

        /// <summary>
        /// A new name in the same folder must be sent as a Rename request, one in the sub folder as
        /// a Move.
        /// </summary>
        [Theory]
        [InlineData("renamed.txt", "Rename(")]
        [InlineData("sub/a.txt", "Move(")]
        public void RenameInTheSameFolderRenamesAndToAnotherFolderMoves(string newName, string request)
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                Directory.CreateDirectory(Path.Combine(loaded.Folder, "sub"));
                string newPath = Path.Combine(loaded.Folder, newName);
                loaded.Service.Checkout(Snapshot, loaded.Elements(a), false);
                loaded.Elements(newPath);

                int status;
                loaded.Service.Rename(Snapshot, a, newPath, out status);

                // Status 1 comes with the file moved on disk and the checkout carried over to the
                // new path.
                Assert.Equal(1, status);
                Assert.False(File.Exists(a));
                Assert.True(File.Exists(newPath));
                Assert.True(loaded.Elem(newPath).IsCheckedOut);
                Assert.Contains(loaded.Trace, line => line.StartsWith(request));
            }
        }

        [Fact]
        public void RemoveNameDeletesTheElement()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                int status;
                loaded.Service.RemoveName(Snapshot, a, out status);
                Assert.Equal(1, status);
                Assert.False(File.Exists(a));
                // Removing a path that is already gone answers status 0 instead of 1.
                loaded.Service.RemoveName(Snapshot, a, out status);
                Assert.Equal(0, status);
            }
        }

        [Fact]
        public void UpdateCacheElemReadsTheListenersStatus()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                loaded.Service.Checkout(Snapshot, loaded.Elements(a), false);
                // A fresh cache element from a new ClearCaseClass, not the one the fixture tracks,
                // so its flags can only come from UpdateCacheElem.
                CcCacheElem elem = new ClearCaseClass().AddCacheElem(a);
                int status;
                loaded.Service.UpdateCacheElem(elem, 0, out status, true);
                Assert.Equal(1, status);
                Assert.True(elem.IsElement && elem.IsFile && elem.IsCheckedOut && elem.IsReserved);
                // Checked out and reserved but not hijacked, matching the checkout made above.
                Assert.False(elem.IsHijacked);
            }
        }

        [Fact]
        public void UpdateCacheElemLeavesTheLaterFlagsAloneAfterAnEarlyReturn()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                int status;
                CcCacheElem gone = loaded.Elem(a);
                // Deleting the file first makes UpdateCacheElem clear IsElement on the fixture's
                // cache element.
                File.Delete(a);
                loaded.Service.UpdateCacheElem(gone, 0, out status, false);
                Assert.False(gone.IsElement);

                CcCacheElem hijacked = loaded.Elem(b);
                hijacked.SetCheckedOut(true);
                loaded.Service.Hijack(Snapshot, loaded.Elements(b));
                Assert.True(hijacked.IsHijacked);
                // Hijacking keeps the checked-out flag that was set by hand just before.
                Assert.True(hijacked.IsCheckedOut);

                loaded.Service.UndoHijack(Snapshot, loaded.Elements(b));
                loaded.Service.Checkout(Snapshot, loaded.Elements(b), false);
                loaded.Service.Checkin(Snapshot, loaded.Elements(b), false);
                Assert.False(hijacked.IsCheckedOut);
                // After checkin the checkout flag is gone while the reserved flag is still set.
                Assert.True(hijacked.IsReserved);
            }
        }

        /// <summary>
        /// Returns the found paths in list order, or null when the service reports no result list.
        /// </summary>
        static string[] Search(Loaded loaded, CCSEARCHTYPE type, CCSEARCHFOLDER folders)
        {
            ICcCacheElemList results;
            loaded.Service.Search(new CcSearchCriteria(loaded.Folder, type, folders), out results);
            Array paths = null;
            if (results != null)
                ((CcCacheElemList)results).GetPathnames(ref paths);
            return (string[])paths;
        }

        [Fact]
        public void SearchFindsTheCheckouts()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                loaded.Service.Checkout(Snapshot, loaded.Elements(a), false);
                Assert.Equal(new[] { a }, Search(loaded, CCSEARCHTYPE.CC_RESERVED, 0));
            }
        }

        [Fact]
        public void SearchMapsItsFlagsAndAnswersNullForNothingFound()
        {
            string a, b;
            using (Loaded loaded = WithElements(out a, out b))
            {
                loaded.Service.Checkout(Snapshot, loaded.Elements(a), false);
                loaded.Service.Hijack(Snapshot, loaded.Elements(b));

                // A search type of 0 finds nothing, so the service answers a null list and the
                // helper returns null.
                Assert.Null(Search(loaded, 0, 0));
                Assert.Equal(new[] { b }, Search(loaded, CCSEARCHTYPE.CC_HIJACKED, 0));
                // Three type flags together with a folder flag find both the checkout and the
                // hijack, in list order.
                Assert.Equal(new[] { a, b }, Search(loaded, CCSEARCHTYPE.CC_HIJACKED | CCSEARCHTYPE.CC_RESERVED | CCSEARCHTYPE.CC_ANCESTOR, CCSEARCHFOLDER.CC_DERIVED_SYMBOLIC_LINK));
                // The trace shows the folder followed by the five booleans the flags were mapped
                // to.
                Assert.Contains("Search(" + loaded.Folder + ", True, True, True, True, False)", loaded.Trace);
            }
        }
    }
}
