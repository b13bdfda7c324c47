/*
 * Tests the undo-checkout dialog and the DlgUtils list helpers it uses. The theory opens the
 * dialog modally over two temp files and plays the user with WinForms timers that tick on the
 * dialog's message loop. One timer records the rows, toggles ticks to sample OK's enabled state,
 * then clicks OK and closes the dialog. The other closes the resulting message box and keeps its
 * text. The facts tests call InitializeList and ListViewItemCheck directly on bare controls.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CcVsiInterfaces.Interop;
using CcVsiWanServer.Interop;
using Vsip.CcVsiWanService;
using Xunit;

namespace Tests
{
    public class UndoCheckoutDlgTests
    {
        /// <summary>
        /// Each CcElemInfo is built from its path alone, in argument order, which fixes the row
        /// order the tests expect.
        /// </summary>
        static CcElemInfoArray ElemInfos(params string[] paths)
        {
            CcElemInfoArray elements = new CcElemInfoArray();
            elements.AddRange(paths.Select(path => new CcElemInfo(path)));
            return elements;
        }

        [Theory]
        [InlineData(true, "Uncheckout succeeded")]
        [InlineData(false, "Uncheckout operation failed!\n{0} does not exist\n")]
        public void OkUndoesTheCheckoutOfTheTickedFilesKeepingCopies(bool firstExists, string report)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
            if (firstExists)
                File.WriteAllText(a, "a");
            File.WriteAllText(b, "b");
            string[] rows = null;
            bool[] okEnabled = null;
            string shown = null;

            using (UndoCheckoutDlg dialog = new UndoCheckoutDlg(new CcWanServerClass(), ElemInfos(a, b)))
            {
                ListView list = (ListView)dialog.Controls["m_lvElements"];
                Button ok = (Button)dialog.Controls["m_btnOkay"];
                // It is started only just before OK is clicked, because the message box blocks
                // inside PerformClick and can only be closed from a tick. It treats every open
                // form other than the dialog as the box.
                Timer messageBoxCloser = new Timer { Interval = 100 };
                messageBoxCloser.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form != dialog).ToArray())
                    {
                        // The text is read from a non-public instance field of the box's form by
                        // reflection, so the test depends on that field existing.
                        shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                        box.Close();
                        messageBoxCloser.Stop();
                    }
                };
                Timer user = new Timer { Interval = 100 };
                user.Tick += delegate
                {
                    // Stopped first so the tick does not run again while the message box's nested
                    // loop keeps timers ticking.
                    user.Stop();
                    rows = list.Items.Cast<ListViewItem>().Select(item => item.Text + (item.Checked ? " ticked" : "")).ToArray();
                    list.Items[1].Checked = false;
                    bool okWithOneUnticked = ok.Enabled;
                    list.Items[1].Checked = true;
                    bool okWithAllTicked = ok.Enabled;
                    ((Button)dialog.Controls["m_btnUncheckAll"]).PerformClick();
                    bool okAfterUncheckAll = ok.Enabled;
                    ((Button)dialog.Controls["m_btnCheckAll"]).PerformClick();
                    // The expected sequence is false, true, false, true: OK is enabled only while
                    // both rows are ticked.
                    okEnabled = new[] { okWithOneUnticked, okWithAllTicked, okAfterUncheckAll, ok.Enabled };
                    messageBoxCloser.Start();
                    ok.PerformClick();
                    dialog.Close();
                };
                user.Start();
                dialog.ShowDialog();
            }

            Assert.Equal(new[] { "a.txt ticked", "b.txt ticked" }, rows);
            Assert.Equal(new[] { false, true, false, true }, okEnabled);
            Assert.Equal(string.Format(report, a), shown);
            // A .keep copy of a is expected only when a existed.
            Assert.Equal(firstExists, File.Exists(a + ".keep"));
            Assert.True(File.Exists(b + ".keep"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void InitializeListAddsRowsInArrayOrderWithTheirIndexAndFolder()
        {
            ListView list = new ListView();
            DlgUtils.InitializeList(list, ElemInfos("/x/b.txt", "/y/a.txt"));
            // Per row: the file name as text, its index in the array as Tag, its folder as the
            // second column, and ticked.
            Assert.Equal(new object[] { "b.txt", 0, "/x", true, "a.txt", 1, "/y", true },
                list.Items.Cast<ListViewItem>().SelectMany(item => new object[] { item.Text, item.Tag, item.SubItems[1].Text, item.Checked }));
        }

        [Fact]
        public void OkStaysDisabledWhileAnyRowIsUnticked()
        {
            ListView list = new ListView { CheckBoxes = true };
            DlgUtils.InitializeList(list, ElemInfos("/x/a.txt", "/x/b.txt"));
            Button ok = new Button();
            list.Items[0].Checked = false;
            // The row is unticked, so OK is disabled.
            DlgUtils.ListViewItemCheck(list, false, ok);
            Assert.False(ok.Enabled);
            ok.Enabled = true;
            // Passing true does not enable OK while row 0 is still unticked.
            DlgUtils.ListViewItemCheck(list, true, ok);
            Assert.False(ok.Enabled);
            list.Items[0].Checked = true;
            DlgUtils.ListViewItemCheck(list, true, ok);
            Assert.True(ok.Enabled);
        }
    }
}
