/*
 * Changes one password or card PIN after checking a current credential. The constructor picks
 * whose password that credential is, the type's own when it is set and the admin password
 * otherwise, and labels the form to match. okButton_Click verifies that credential, counts
 * failures across clicks, checks the new pair with CreatePasswordForm.ValidateNewPassword, and
 * passes the verified text to ChangePassword as the old password. The dialog stays open after a
 * wrong entry or a bad pair, and otherwise closes with OK or Abort.
 */
using System;
using System.Windows.Forms;

namespace Wave.Preboot
{
	/// <summary>
	/// Asks for the current password (or card PIN) and a new one twice and changes it through the
	/// password manager. A type with no password yet (ConfigurePassword sends it here when the
	/// admin password is required) is set with the admin password instead of the current one.
	/// </summary>
	internal class ChangePasswordForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Wrong current passwords allowed before the dialog aborts.
		/// </summary>
		private const int MaxFailureCount = 3;

		private System.Windows.Forms.Label promptLabel;
		private System.Windows.Forms.Label currentLabel;
		private System.Windows.Forms.Label newLabel;
		private System.Windows.Forms.Label confirmLabel;
		private ScanCodeTextBox currentTextBox;
		private ScanCodeTextBox newTextBox;
		private ScanCodeTextBox confirmTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private PasswordType type;
		private PasswordType currentType;
		private IPasswordManager passwordManager;
		/// <summary>
		/// Counts wrong current entries over the dialog's lifetime, and a correct entry never
		/// resets it.
		/// </summary>
		private int failureCount;

		public ChangePasswordForm(PasswordType type, IPasswordManager passwordManager)
		{
			InitializeComponent();
			this.type = type;
			this.passwordManager = passwordManager;
			this.currentType = passwordManager.isPasswordSet(type) ? type : PasswordType.AdminPassword;
			// Indexed by PasswordType.
			this.Text = new string[] { Resource.strTitleChangeAdminPwd, Resource.strTitleChangeSystemPwd, Resource.strTitleChangeHardDrivePwd,
				Resource.TitleChangePassword, Resource.strChangeUserPin, Resource.strChangeAdminPin }[(int)type];
			this.promptLabel.Text = currentType == type ? Resource.strEnterExistingPwd : Resource.strWarningPassword2;
			this.currentLabel.Text = currentType == type ? Resource.strCurrentPassword : Resource.strAdminPassword;
			this.newLabel.Text = CreatePasswordForm.IsCardPin(type) ? Resource.strCreatePinLabel : Resource.strPassword2;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.promptLabel = new System.Windows.Forms.Label();
			this.currentLabel = new System.Windows.Forms.Label();
			this.newLabel = new System.Windows.Forms.Label();
			this.confirmLabel = new System.Windows.Forms.Label();
			this.currentTextBox = new ScanCodeTextBox();
			this.newTextBox = new ScanCodeTextBox();
			this.confirmTextBox = new ScanCodeTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// promptLabel
			// 
			this.promptLabel.Location = new System.Drawing.Point(12, 12);
			this.promptLabel.Name = "promptLabel";
			this.promptLabel.Size = new System.Drawing.Size(336, 20);
			// 
			// currentLabel
			// 
			this.currentLabel.Location = new System.Drawing.Point(12, 44);
			this.currentLabel.Name = "currentLabel";
			this.currentLabel.Size = new System.Drawing.Size(144, 20);
			// 
			// currentTextBox
			// 
			this.currentTextBox.Location = new System.Drawing.Point(160, 41);
			this.currentTextBox.Name = "currentTextBox";
			this.currentTextBox.PasswordChar = '*';
			this.currentTextBox.Size = new System.Drawing.Size(188, 20);
			this.currentTextBox.TabIndex = 0;
			// 
			// newLabel
			// 
			this.newLabel.Location = new System.Drawing.Point(12, 74);
			this.newLabel.Name = "newLabel";
			this.newLabel.Size = new System.Drawing.Size(144, 20);
			// 
			// newTextBox
			// 
			this.newTextBox.Location = new System.Drawing.Point(160, 71);
			this.newTextBox.Name = "newTextBox";
			this.newTextBox.PasswordChar = '*';
			this.newTextBox.Size = new System.Drawing.Size(188, 20);
			this.newTextBox.TabIndex = 1;
			// 
			// confirmLabel
			// 
			this.confirmLabel.Location = new System.Drawing.Point(12, 104);
			this.confirmLabel.Name = "confirmLabel";
			this.confirmLabel.Size = new System.Drawing.Size(144, 20);
			this.confirmLabel.Text = "Confirm";
			// 
			// confirmTextBox
			// 
			this.confirmTextBox.Location = new System.Drawing.Point(160, 101);
			this.confirmTextBox.Name = "confirmTextBox";
			this.confirmTextBox.PasswordChar = '*';
			this.confirmTextBox.Size = new System.Drawing.Size(188, 20);
			this.confirmTextBox.TabIndex = 2;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(192, 142);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(273, 142);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			// 
			// ChangePasswordForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(360, 177);
			this.Controls.Add(this.promptLabel);
			this.Controls.Add(this.currentLabel);
			this.Controls.Add(this.currentTextBox);
			this.Controls.Add(this.newLabel);
			this.Controls.Add(this.newTextBox);
			this.Controls.Add(this.confirmLabel);
			this.Controls.Add(this.confirmTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangePasswordForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// A wrong current password clears its box and allows a retry; the last allowed failure
		/// aborts the dialog.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			bool success = false;
			try
			{
				// When the type has no password, currentType is AdminPassword, so the admin
				// password is checked here and later handed to ChangePassword as old_pwd.
				if (!passwordManager.VerifyPassword(currentTextBox.Text, currentType))
				{
					currentTextBox.Text = "";
					currentTextBox.Focus();
					// With MaxFailureCount at 3, failures one and two show the retry message. The
					// third failure brings the count to 3, shows the exceeded message and closes
					// the dialog with Abort.
					if (++failureCount < MaxFailureCount)
					{
						Wave.Globalization.MessageBox.Show(currentType == type ? Resource.strReEnterOldPwd : Resource.strReEnterAdminPwd, Resource.strReEnterPasswordTitle);
					}
					else
					{
						Wave.Globalization.MessageBox.Show(CreatePasswordForm.IsCardPin(type) ? Resource.strExceedOldPinAttempts
							: currentType == PasswordType.AdminPassword ? Resource.strExceedAdminPwdAttempts : Resource.strExceedOldPwdAttempts, Resource.TitleExceededAttempt);
						this.DialogResult = DialogResult.Abort;
					}
					return;
				}
				if (!CreatePasswordForm.ValidateNewPassword(newTextBox, confirmTextBox))
					return;
				success = passwordManager.ChangePassword(currentTextBox.Text, newTextBox.Text, type);
			}
			catch (Exception ex)
			{
				// An exception from either call is logged and leaves success false, so the failure
				// message is shown and the dialog aborts.
				PrebootLog.GetLog().WriteError(ex.StackTrace);
			}
			Wave.Globalization.MessageBox.Show(success ? (CreatePasswordForm.IsCardPin(type) ? Resource.strSuccessChangePin : Resource.strSuccessChange)
				: Resource.strFailedChangePwd, this.Text);
			this.DialogResult = success ? DialogResult.OK : DialogResult.Abort;
		}
	}
}
