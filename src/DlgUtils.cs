/*
 * Static helpers that fill a checkbox list view with elements and keep a dialog's OK button in
 * step with the check marks. InitializeList reads each element from the interop array, and
 * AddElement turns it into a checked row whose Tag holds that element's array index, so a row can
 * later be mapped back to its element.
 */
using System.IO;
using System.Windows.Forms;

using CcVsiWanServer.Interop;
using CcVsiInterfaces.Interop;
using CcVsiSearchDefs.Interop;

namespace Vsip.CcVsiWanService 
{
	/// <summary>
	/// Summary description for DlgUtils.
	/// </summary>
	public class DlgUtils
	{
		public DlgUtils()
		{
		}

		public static void InitializeList(ListView lv, CcVsiInterfaces.Interop.CcElemInfoArray elements)
		{
			int count = 0;
			// GetCount fills count by reference; an empty array adds no rows.
			elements.GetCount(ref count);

			CcElemInfo curElem = null;
			for (int i = 0; i < count; i++)
			{
				elements.GetAt(i, ref curElem);
				AddElement(lv, curElem, i);
			}
		}

		public static void AddElement(ListView lv, CcElemInfo elem, int index)
		{
			string curPathname = null;
			elem.GetPathname(ref curPathname);

			string fileName = Path.GetFileName(curPathname);
			string folderName = Path.GetDirectoryName(curPathname);
			ListViewItem item = new ListViewItem(fileName, 0);
			item.Checked = true;
			// The index, not the element, is stored, so the caller fetches the element again with
			// GetAt.
			item.Tag = index;
			item.SubItems.Add(folderName);

			lv.Items.Add(item);
		}

		public static void CheckAll(ListView lv)
		{
			foreach (ListViewItem item in lv.Items)
			{
				item.Checked = true;
			}
		}

		public static void UncheckAll(ListView lv)
		{
			foreach (ListViewItem item in lv.Items)
			{
				item.Checked = false;
			}
		}

		public static void ListViewItemCheck(ListView lv, bool isChecked, Button Okay)
		{
			// With isChecked true, the button is enabled only when no row is unchecked; three rows
			// with one unchecked leave it disabled.
			if (isChecked)
			{
				// Enable the Okay Button if all checked
				foreach (ListViewItem item in lv.Items)
				{
					if (item.Checked == false)
					{
						Okay.Enabled = false;
						return;
					}
				}
				Okay.Enabled = true;
			}
			else
			{
				// One of the items just got unchecked so disable the button.
				Okay.Enabled = false;
			}

		}
	}
}
