/*
 * Sets a new password or card PIN. okButton_Click checks the pair with ValidateNewPassword,
 * applies the preboot manager's complexity rules to BIOS types only, then calls SetPassword and
 * reports the result. ChangePasswordForm also uses ValidateNewPassword and IsCardPin. A
 * successfully set system password is stored on the preboot manager before QueryEnrollment is
 * called.
 */
using System;
using System.Windows.Forms;

namespace Wave.Preboot
{
	/// <summary>
	/// Asks for a new password (or card PIN) twice and sets it through the password manager.
	/// </summary>
	internal class CreatePasswordForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label newLabel;
		private System.Windows.Forms.Label confirmLabel;
		private ScanCodeTextBox newTextBox;
		private ScanCodeTextBox confirmTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private PasswordType type;
		private IPasswordManager passwordManager;
		/// <summary>
		/// Used for the complexity check and for the enrollment step after a new system password is
		/// set.
		/// </summary>
		private PrebootManager prebootManager;

		public CreatePasswordForm(PasswordType type, IPasswordManager passwordManager, PrebootManager prebootManager)
		{
			InitializeComponent();
			this.type = type;
			this.passwordManager = passwordManager;
			this.prebootManager = prebootManager;
			// Indexed by PasswordType.
			this.Text = new string[] { Resource.strTitleCreateAdminPwd, Resource.TitleCreatePassword, Resource.strTitleCreateHardDrivePwd,
				Resource.TitleCreatePassword, Resource.strSetUserPin, Resource.strSetAdminPin }[(int)type];
			this.newLabel.Text = IsCardPin(type) ? Resource.strCreatePinLabel : Resource.strPassword2;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.newLabel = new System.Windows.Forms.Label();
			this.confirmLabel = new System.Windows.Forms.Label();
			this.newTextBox = new ScanCodeTextBox();
			this.confirmTextBox = new ScanCodeTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// newLabel
			// 
			this.newLabel.Location = new System.Drawing.Point(12, 16);
			this.newLabel.Name = "newLabel";
			this.newLabel.Size = new System.Drawing.Size(144, 20);
			// 
			// newTextBox
			// 
			this.newTextBox.Location = new System.Drawing.Point(160, 13);
			this.newTextBox.Name = "newTextBox";
			this.newTextBox.PasswordChar = '*';
			this.newTextBox.Size = new System.Drawing.Size(188, 20);
			this.newTextBox.TabIndex = 0;
			// 
			// confirmLabel
			// 
			this.confirmLabel.Location = new System.Drawing.Point(12, 46);
			this.confirmLabel.Name = "confirmLabel";
			this.confirmLabel.Size = new System.Drawing.Size(144, 20);
			this.confirmLabel.Text = "Confirm";
			// 
			// confirmTextBox
			// 
			this.confirmTextBox.Location = new System.Drawing.Point(160, 43);
			this.confirmTextBox.Name = "confirmTextBox";
			this.confirmTextBox.PasswordChar = '*';
			this.confirmTextBox.Size = new System.Drawing.Size(188, 20);
			this.confirmTextBox.TabIndex = 1;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(192, 84);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(273, 84);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// CreatePasswordForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(360, 119);
			this.Controls.Add(this.newLabel);
			this.Controls.Add(this.newTextBox);
			this.Controls.Add(this.confirmLabel);
			this.Controls.Add(this.confirmTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreatePasswordForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion

		internal static bool IsCardPin(PasswordType type)
		{
			return type == PasswordType.CardUserPin || type == PasswordType.CardMaintenancePin;
		}

		/// <summary>
		/// The wizard's checks: both entries equal and at least 4 characters. Both boxes are
		/// cleared on failure.
		/// </summary>
		internal static bool ValidateNewPassword(TextBox newBox, TextBox confirmBox)
		{
			// The length message takes priority over the mismatch message, so abc and abd report
			// the length while abcd and abce report re-entry.
			if (newBox.Text == confirmBox.Text && newBox.TextLength >= 4)
				return true;
			if (newBox.TextLength < 4)
				Wave.Globalization.MessageBox.Show(Resource.strPasswordLength, Resource.strPBM);
			else
				Wave.Globalization.MessageBox.Show(Resource.strReEnterPwd, Resource.strReEnterPasswordTitle);
			newBox.Text = "";
			confirmBox.Text = "";
			newBox.Focus();
			return false;
		}

		/// <summary>
		/// BIOS passwords must also meet the complexity rules. A new system password is handed to
		/// the preboot manager, which then offers the enrollment.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			string pwd = newTextBox.Text;
			if (!ValidateNewPassword(newTextBox, confirmTextBox))
				return;
			// Card PINs skip the complexity check. A BIOS password that fails it clears both boxes
			// and keeps the form open, and an empty old password is passed to the check.
			if (!IsCardPin(type) && !prebootManager.VerifyPasswordComplexity("", pwd, type))
			{
				newTextBox.Text = "";
				confirmTextBox.Text = "";
				newTextBox.Focus();
				return;
			}
			bool success = false;
			try
			{
				success = passwordManager.SetPassword(type, pwd);
			}
			catch (Exception ex)
			{
				PrebootLog.GetLog().WriteError(ex.StackTrace);
			}
			Wave.Globalization.MessageBox.Show(success ? Resource.strSuccessCreate : Resource.strFailedCreatePwd, this.Text);
			if (success && type == PasswordType.SystemPassword)
			{
				// The password is stored before QueryEnrollment runs, and only after a system
				// password has been set successfully.
				prebootManager.SystemPassword = pwd;
				prebootManager.QueryEnrollment();
			}
			// Both outcomes close the dialog, and only a successful set returns OK.
			this.DialogResult = success ? DialogResult.OK : DialogResult.Abort;
		}
	}
}
