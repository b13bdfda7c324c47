/*
 * Dialog that lists elements for undoing their checkout and sends the checked ones to the WAN
 * server. The constructor stores the server and the element array, and Load fills the list through
 * DlgUtils. Check changes drive the OK button through the DlgUtils helpers. OK maps each checked
 * row's Tag back to the array, makes one UndoCheckout call with the keep flag, and shows success
 * or the server's error text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CcVsiWanServer.Interop;
using CcVsiInterfaces.Interop;
using CcVsiSearchDefs.Interop;

namespace Vsip.CcVsiWanService
{
	/// <summary>
	/// Summary description for UndoCheckoutDlg.
	/// </summary>
	public class UndoCheckoutDlg : System.Windows.Forms.Form
	{
		private CcVsiWanServer.Interop.CcWanServerClass m_WanServer = null;
		/// <summary>
		/// The list rows index into this array through their Tag, so it must be the array the list
		/// was built from.
		/// </summary>
		private CcVsiInterfaces.Interop.CcElemInfoArray m_elements = null;  

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ListView m_lvElements;
		private System.Windows.Forms.ColumnHeader m_ColHeaderName;
		private System.Windows.Forms.ColumnHeader m_ColHeaderFolder;
		private System.Windows.Forms.Button m_btnOkay;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Button m_btnCheckAll;
		private System.Windows.Forms.Button m_btnUncheckAll;
		private System.Windows.Forms.CheckBox m_cbKeep;

		public UndoCheckoutDlg(CcWanServerClass WanServer, CcVsiInterfaces.Interop.CcElemInfoArray elements)
		{
			// Constructor
			// Arguments: WanServer object pointer
			//			  Array of elements to uncheckout
			//
			InitializeComponent();

			m_WanServer = WanServer;
			m_elements  = elements;

			// On load, the component won't be checked, but we want a default value of
			// true.
			m_cbKeep.Checked = true; 
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// OK is the AcceptButton, so Enter runs Okay_Click, and Cancel is the CancelButton.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_lvElements = new System.Windows.Forms.ListView();
			this.m_ColHeaderName = new System.Windows.Forms.ColumnHeader();
			this.m_ColHeaderFolder = new System.Windows.Forms.ColumnHeader();
			this.m_btnOkay = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_btnCheckAll = new System.Windows.Forms.Button();
			this.m_btnUncheckAll = new System.Windows.Forms.Button();
			this.m_cbKeep = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// m_lvElements
			// 
			this.m_lvElements.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.m_lvElements.CheckBoxes = true;
			this.m_lvElements.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.m_ColHeaderName,
																							this.m_ColHeaderFolder});
			this.m_lvElements.FullRowSelect = true;
			this.m_lvElements.Location = new System.Drawing.Point(10, 24);
			this.m_lvElements.Name = "m_lvElements";
			this.m_lvElements.Size = new System.Drawing.Size(338, 114);
			this.m_lvElements.TabIndex = 0;
			this.m_lvElements.View = System.Windows.Forms.View.Details;
			this.m_lvElements.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.Elements_ItemCheck);

			//
			// m_ColHeaderName
			//
			this.m_ColHeaderName.Text = "Name";
			this.m_ColHeaderName.Width = 130;
			// 
			// m_ColHeaderFolder
			// 
			this.m_ColHeaderFolder.Text = "Folder";
			this.m_ColHeaderFolder.Width = 200;
			// 
			// m_btnOkay
			// 
			this.m_btnOkay.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnOkay.Location = new System.Drawing.Point(279, 181);
			this.m_btnOkay.Name = "m_btnOkay";
			this.m_btnOkay.TabIndex = 3;
			this.m_btnOkay.Text = "&OK";
			this.m_btnOkay.Click += new System.EventHandler(this.Okay_Click);

			// 
			// m_btnCancel
			// 
			this.m_btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.Location = new System.Drawing.Point(360, 181);
			this.m_btnCancel.Name = "m_btnCancel";
			this.m_btnCancel.TabIndex = 4;
			this.m_btnCancel.Text = "Cancel";
			this.m_btnCancel.Click += new System.EventHandler(this.Cancel_Click);

			// 
			// m_btnCheckAll
			// 
			this.m_btnCheckAll.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnCheckAll.Location = new System.Drawing.Point(360, 24);
			this.m_btnCheckAll.Name = "m_btnCheckAll";
			this.m_btnCheckAll.TabIndex = 1;
			this.m_btnCheckAll.Text = "&Check All";
			this.m_btnCheckAll.Click += new System.EventHandler(this.CheckAll_Click);

			// 
			// m_btnUncheckAll
			// 
			this.m_btnUncheckAll.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.m_btnUncheckAll.Location = new System.Drawing.Point(360, 51);
			this.m_btnUncheckAll.Name = "m_btnUncheckAll";
			this.m_btnUncheckAll.TabIndex = 2;
			this.m_btnUncheckAll.Text = "&Uncheck All";
			this.m_btnUncheckAll.Click += new System.EventHandler(this.UncheckAll_Click);

			// 
			// m_cbKeep
			// 
			this.m_cbKeep.Location = new System.Drawing.Point(8, 152);
			this.m_cbKeep.Name = "m_cbKeep";
			this.m_cbKeep.Size = new System.Drawing.Size(264, 24);
			this.m_cbKeep.TabIndex = 5;
			this.m_cbKeep.Text = "Sa&ve a copy of the file with a \'.keep\' extension";

			// 
			// UndoCheckoutDlg
			// 
			this.AcceptButton = this.m_btnOkay;
			this.CancelButton = this.m_btnCancel;
			this.ClientSize = new System.Drawing.Size(444, 213);
			this.Controls.Add(this.m_cbKeep);
			this.Controls.Add(this.m_btnUncheckAll);
			this.Controls.Add(this.m_btnCheckAll);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_btnOkay);
			this.Controls.Add(this.m_lvElements);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UndoCheckoutDlg";
			this.ShowInTaskbar = false;
			this.Text = "Undo Checkout";
			this.Load += new System.EventHandler(this.UndoCheckoutDlg_Load);
			this.ResumeLayout(false);
		}
		#endregion

		private void Okay_Click(object sender, System.EventArgs e)
		{   
			// Scope variables
			bool                    success = false;
			string                  errMsg = null;

			// Get the keep value
			bool keep = m_cbKeep.Checked;

			
			// Count the selected elements
			int numChecked = 0;
			// The first pass sizes the array exactly so the second pass fills every slot; with
			// rows 0 and 2 of three checked, the length is 2 and holds elements 0 and 2.
			foreach (ListViewItem item in m_lvElements.Items)
			{
				if (item.Checked)
				{
					numChecked++;
				}
			}

			// Undo the checkout of the selected elements
			CcElemInfo[] checkedElements = new CcElemInfo[numChecked];
			int index = 0;
			foreach (ListViewItem item in m_lvElements.Items)
			{
				if (item.Checked)
				{
					// The cast relies on AddElement having stored an int index in Tag.
					m_elements.GetAt((int)item.Tag, ref checkedElements[index++]);
				}
			}
			// errMsg is filled by reference and is used only when the call fails.
			success = m_WanServer.UndoCheckout(checkedElements, keep, ref errMsg);
						
			if (!success)
			{
				// Indicate error
				string msg = "Uncheckout operation failed!";
				msg += "\n";
				msg += errMsg;

				MessageBox.Show(msg, "ClearCase WAN Service");
			}
			else
			{
				MessageBox.Show("Uncheckout succeeded", "ClearCase WAN Service");
			}
		}

		private void UndoCheckoutDlg_Load(object sender, System.EventArgs e)
		{
			// Every row starts checked, matching the default OK state.
			DlgUtils.InitializeList(m_lvElements, m_elements);
		}

		private void Cancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void CheckAll_Click(object sender, System.EventArgs e)
		{
			DlgUtils.CheckAll(m_lvElements);
			// The bulk helpers don't touch the button, so its state is set here.
			m_btnOkay.Enabled = true;
		}

		private void UncheckAll_Click(object sender, System.EventArgs e)
		{
			DlgUtils.UncheckAll(m_lvElements);
			m_btnOkay.Enabled = false;
		}

		private void Elements_ItemCheck(object sender, System.Windows.Forms.ItemCheckedEventArgs e)
		{
			// e.Item.Checked is the row's new state after the change.
			DlgUtils.ListViewItemCheck(m_lvElements, e.Item.Checked, m_btnOkay);
		}
	}
}
