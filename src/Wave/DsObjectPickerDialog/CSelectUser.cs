using System;
using System.Windows.Forms;

namespace DsObjectPicker
{
	public enum dlg_results
	{
		dlg_OK,
		dlg_Cancel
	}

	/// <summary>
	/// The user picker as the enrollment wizard sees it.
	/// </summary>
	public interface CSelectUser
	{
		dlg_results ShowDialog(bool loggedOnToDomain);
		string UserName { get; }
		string DomainName { get; }
		string DomainDns { get; }
	}

	/// <summary>
	/// The directory object picker dialog under the wizard's names. The picker offers every scope
	/// either way, so loggedOnToDomain does not change it.
	/// </summary>
	public class CSelectUserClass : Wave.DsObjectPickerDialog.DsObjectPickerDialog, CSelectUser
	{
		public dlg_results ShowDialog(bool loggedOnToDomain)
		{
			DoModal(Form.ActiveForm == null ? IntPtr.Zero : Form.ActiveForm.Handle);
			return _ADObject == null ? dlg_results.dlg_Cancel : dlg_results.dlg_OK;
		}

		public string UserName
		{
			get { return User; }
		}

		public string DomainName
		{
			get { return Domain; }
		}

		/// <summary>
		/// The part of the UPN after '@', or the short domain when the account has no UPN.
		/// </summary>
		public string DomainDns
		{
			get
			{
				string upn = _ADObject == null ? "" : _ADObject[0].pwzUPN;
				int at = upn.IndexOf('@');
				return at < 0 ? Domain : upn.Substring(at + 1);
			}
		}
	}
}
