/*
 * Lets the user set or change the PIN on a smart card applet and reset the card. InitializeButtons
 * asks CardManager for the card and keeps the applet in a field that the Click handlers use. Each
 * handler refreshes that field before it acts and again after its dialog closes, so the button
 * labels follow whatever the dialog changed.
 */
using System;
using System.Windows.Forms;
using SmartcardManager;

namespace Wave.Preboot
{
	/// <summary>
	/// Smartcard tab: Set/Change buttons for the card's user PIN and admin PIN (Tag is the
	/// PasswordType) and a Reset button.
	/// </summary>
	internal class TorritixSmartcardControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label userPinLabel;
		private System.Windows.Forms.Label adminPinLabel;
		private System.Windows.Forms.Label resetLabel;
		private System.Windows.Forms.Button userPinButton;
		private System.Windows.Forms.Button adminPinButton;
		private System.Windows.Forms.Button resetButton;
		private PrebootManager prebootManager;
		/// <summary>
		/// Null when the last InitializeButtons found no formatted card. The PIN handler stops
		/// there in that case.
		/// </summary>
		private CardManager.PrebootApplet applet;

		public TorritixSmartcardControl()
		{
			InitializeComponent();
			prebootManager = new PrebootManager();
		}

		/// <summary>
		/// True when a card reader is connected.
		/// </summary>
		public static bool IsReaderAvailable
		{
			get { return new CCardManagerClass().CardReader != null; }
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.userPinLabel = new System.Windows.Forms.Label();
			this.adminPinLabel = new System.Windows.Forms.Label();
			this.resetLabel = new System.Windows.Forms.Label();
			this.userPinButton = new System.Windows.Forms.Button();
			this.adminPinButton = new System.Windows.Forms.Button();
			this.resetButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// userPinLabel
			// 
			this.userPinLabel.Location = new System.Drawing.Point(16, 24);
			this.userPinLabel.Name = "userPinLabel";
			this.userPinLabel.Size = new System.Drawing.Size(180, 20);
			this.userPinLabel.Text = "User PIN";
			// 
			// userPinButton
			// 
			this.userPinButton.Enabled = false;
			this.userPinButton.Location = new System.Drawing.Point(200, 20);
			this.userPinButton.Name = "userPinButton";
			this.userPinButton.Size = new System.Drawing.Size(170, 23);
			this.userPinButton.TabIndex = 0;
			this.userPinButton.Tag = PasswordType.CardUserPin;
			this.userPinButton.Text = "Set your PIN";
			this.userPinButton.Click += new System.EventHandler(this.pinButton_Click);
			// 
			// adminPinLabel
			// 
			this.adminPinLabel.Location = new System.Drawing.Point(16, 64);
			this.adminPinLabel.Name = "adminPinLabel";
			this.adminPinLabel.Size = new System.Drawing.Size(180, 20);
			this.adminPinLabel.Text = "Admin PIN";
			// 
			// adminPinButton
			// 
			this.adminPinButton.Enabled = false;
			this.adminPinButton.Location = new System.Drawing.Point(200, 60);
			this.adminPinButton.Name = "adminPinButton";
			this.adminPinButton.Size = new System.Drawing.Size(170, 23);
			this.adminPinButton.TabIndex = 1;
			this.adminPinButton.Tag = PasswordType.CardMaintenancePin;
			this.adminPinButton.Text = "Set your Admin PIN";
			this.adminPinButton.Click += new System.EventHandler(this.pinButton_Click);
			// 
			// resetLabel
			// 
			this.resetLabel.Location = new System.Drawing.Point(16, 104);
			this.resetLabel.Name = "resetLabel";
			this.resetLabel.Size = new System.Drawing.Size(180, 20);
			this.resetLabel.Text = "Reset the card (admin PIN)";
			// 
			// resetButton
			// 
			this.resetButton.Location = new System.Drawing.Point(200, 100);
			this.resetButton.Name = "resetButton";
			this.resetButton.Size = new System.Drawing.Size(170, 23);
			this.resetButton.TabIndex = 2;
			this.resetButton.Text = "Reset Card";
			this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
			// 
			// TorritixSmartcardControl
			// 
			this.Controls.Add(this.userPinLabel);
			this.Controls.Add(this.userPinButton);
			this.Controls.Add(this.adminPinLabel);
			this.Controls.Add(this.adminPinButton);
			this.Controls.Add(this.resetLabel);
			this.Controls.Add(this.resetButton);
			this.Name = "TorritixSmartcardControl";
			this.Size = new System.Drawing.Size(392, 229);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Prompts for a card if none is in; the PIN buttons work only while a formatted card is
		/// there and read Change when their PIN is set, Set otherwise.
		/// </summary>
		public void InitializeButtons()
		{
			CardManager cardManager = new CardManager();
			applet = cardManager.CheckAndPromptForCard() ? cardManager.Applet : null;
			userPinButton.Enabled = adminPinButton.Enabled = applet != null;
			if (applet == null)
				return;
			userPinButton.Text = applet.isPasswordSet(PasswordType.CardUserPin) ? Resource.strChangeUserPin : Resource.strSetUserPin;
			adminPinButton.Text = applet.isPasswordSet(PasswordType.CardMaintenancePin) ? Resource.strChangeAdminPin : Resource.strSetAdminPin;
		}

		private void pinButton_Click(object sender, EventArgs e)
		{
			// Refreshes the applet first, because the card may have been removed or swapped since
			// the buttons were last updated.
			InitializeButtons();
			if (applet == null)
				return;
			// The Tag set in InitializeComponent picks the PIN, so one handler serves both
			// buttons. A PIN that is already set opens the change form; an unset one opens the
			// create form.
			PasswordType type = (PasswordType)((Control)sender).Tag;
			Form f;
			if (applet.isPasswordSet(type))
				f = new ChangePasswordForm(type, applet);
			else
				f = new CreatePasswordForm(type, applet, prebootManager);
			f.ShowDialog();
			InitializeButtons();
		}

		private void resetButton_Click(object sender, EventArgs e)
		{
			new ResetPinForm().ShowDialog();
			InitializeButtons();
		}
	}
}
