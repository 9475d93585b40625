// Stand-in for the Windows directory object picker (COM class DSObjectPicker): a small dialog to
// type one account as DOMAIN\user, user@dns.domain or a bare name of the target computer. Its data
// object hands back the account as a DS_SELECTION_LIST in an HGLOBAL, as the picker does.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Wave.DsObjectPickerDialog
{
	public class DSObjectPicker : IDsObjectPicker
	{
		private string targetComputer;

		public void Initialize(ref DSOP_INIT_INFO pInitInfo)
		{
			// Only the target computer is kept. The scopes, filters and attribute requests in the
			// init info are ignored, so every call offers the same single text box.
			targetComputer = pInitInfo.pwzTargetComputer ?? Environment.MachineName;
		}

		/// <summary>
		/// Cancel leaves lpDataObject null; OK is taken only for an account in one of the forms.
		/// </summary>
		public void InvokeDialog(IntPtr HWND, out IDataObject lpDataObject)
		{
			lpDataObject = null;
			using (Form form = new Form())
			{
				Label label = new Label { Text = "Enter the account (DOMAIN\\user or user@dns.domain):", Location = new Point(12, 12), Size = new Size(360, 18) };
				TextBox account = new TextBox { Location = new Point(12, 34), Width = 360 };
				Button ok = new Button { Text = "OK", Location = new Point(216, 68), DialogResult = DialogResult.OK };
				Button cancel = new Button { Text = "Cancel", Location = new Point(297, 68), DialogResult = DialogResult.Cancel };
				form.Text = "Select User";
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.ClientSize = new Size(384, 104);
				form.Controls.AddRange(new Control[] { label, account, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				DS_SELECTION selection = new DS_SELECTION();
				form.FormClosing += delegate(object sender, FormClosingEventArgs e)
				{
					if (form.DialogResult == DialogResult.OK)
						e.Cancel = !Parse(account.Text.Trim(), ref selection);
				};
				if (form.ShowDialog(Control.FromHandle(HWND)) == DialogResult.OK)
					lpDataObject = new SelectionData(selection);
			}
		}

		/// <summary>
		/// The typed name is only split into parts and never looked up, so an account that does not
		/// exist is accepted. The Windows picker resolves names against the computer or directory.
		/// </summary>
		private bool Parse(string account, ref DS_SELECTION selection)
		{
			int slash = account.IndexOf('\\'), at = account.IndexOf('@');
			string user = slash >= 0 ? account.Substring(slash + 1) : at >= 0 ? account.Substring(0, at) : account;
			string domain = slash >= 0 ? account.Substring(0, slash) : at >= 0 ? account.Substring(at + 1).Split('.')[0].ToUpper() : targetComputer;
			if (user == "" || domain == "" || (user + domain).IndexOfAny(new char[] { '\\', '@', '/' }) >= 0)
				return false;
			selection.pwzName = user;
			selection.pwzADsPath = "WinNT://" + domain + "/" + user;
			selection.pwzClass = "user";
			selection.pwzUPN = slash < 0 && at >= 0 ? account : "";
			selection.flScopeType = slash >= 0 ? DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN : at >= 0 ? DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN : DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_TARGET_COMPUTER;
			return true;
		}

		/// <summary>
		/// Gives the selection as CFSTR_DSOP_DS_SELECTION_LIST in an HGLOBAL: the two counts, then
		/// the DS_SELECTION records, strings pointed to.
		/// </summary>
		private class SelectionData : IDataObject
		{
			private const int DV_E_FORMATETC = unchecked((int)0x80040064);
			private readonly DS_SELECTION selection;

			public SelectionData(DS_SELECTION selection)
			{
				this.selection = selection;
			}

			public int GetData(ref FORMATETC pFormatEtc, out STGMEDIUM b)
			{
				b = new STGMEDIUM();
				if (pFormatEtc.cfFormat != DataFormats.GetFormat(CLIPBOARD_FORMAT.CFSTR_DSOP_DS_SELECTION_LIST).Id || (pFormatEtc.tymed & (uint)TYMED.TYMED_HGLOBAL) == 0)
					return DV_E_FORMATETC;
				int header = Marshal.SizeOf(typeof(uint)) * 2;
				IntPtr list = Marshal.AllocHGlobal(header + Marshal.SizeOf(typeof(DS_SELECTION)));
				// A count of one and zero fetched attributes are written every time. The picker
				// itself can return several selections and the attributes asked for in Initialize.
				Marshal.WriteInt32(list, 1);
				Marshal.WriteInt32(list, 4, 0);
				Marshal.StructureToPtr(selection, list + header, false);
				b.tymed = (uint)TYMED.TYMED_HGLOBAL;
				b.hGlobal = list;
				return HRESULT.S_OK;
			}

			public void GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM b) { throw new NotImplementedException(); }
			public int QueryGetData(IntPtr a) { return HRESULT.E_NOTIMPL; }
			public int GetCanonicalFormatEtc(IntPtr a, IntPtr b) { return HRESULT.E_NOTIMPL; }
			public int SetData(IntPtr a, IntPtr b, int c) { return HRESULT.E_NOTIMPL; }
			public int EnumFormatEtc(uint a, IntPtr b) { return HRESULT.E_NOTIMPL; }
			public int DAdvise(IntPtr a, uint b, IntPtr c, out uint d) { d = 0; return HRESULT.E_NOTIMPL; }
			public int DUnadvise(uint a) { return HRESULT.E_NOTIMPL; }
			public int EnumDAdvise(IntPtr a) { return HRESULT.E_NOTIMPL; }
		}
	}
}
