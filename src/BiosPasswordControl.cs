/*
 * Keeps one Set or Change caption per BIOS password type in step with the preboot manager.
 * InitializeButtons asks whether each type's password is set, and a click passes the button's Tag
 * to ConfigurePassword and then re-reads all three captions. The designer sets no button text, so
 * InitializeButtons must run once before any caption appears.
 */
using System;
using System.Windows.Forms;

namespace Wave.Preboot
{
	/// <summary>
	/// System Passwords tab: one Set/Change button per BIOS password type. Each button's Tag is
	/// its PasswordType.
	/// </summary>
	internal class BiosPasswordControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label adminLabel;
		private System.Windows.Forms.Label systemLabel;
		private System.Windows.Forms.Label diskLabel;
		private System.Windows.Forms.Button adminButton;
		private System.Windows.Forms.Button systemButton;
		private System.Windows.Forms.Button diskButton;
		private PrebootManager prebootManager;

		public BiosPasswordControl()
		{
			InitializeComponent();
			prebootManager = new PrebootManager();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.adminLabel = new System.Windows.Forms.Label();
			this.systemLabel = new System.Windows.Forms.Label();
			this.diskLabel = new System.Windows.Forms.Label();
			this.adminButton = new System.Windows.Forms.Button();
			this.systemButton = new System.Windows.Forms.Button();
			this.diskButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// adminLabel
			// 
			this.adminLabel.Location = new System.Drawing.Point(16, 24);
			this.adminLabel.Name = "adminLabel";
			this.adminLabel.Size = new System.Drawing.Size(200, 20);
			this.adminLabel.Text = "Admin Password";
			// 
			// adminButton
			// 
			this.adminButton.Location = new System.Drawing.Point(232, 20);
			this.adminButton.Name = "adminButton";
			this.adminButton.Size = new System.Drawing.Size(120, 23);
			this.adminButton.TabIndex = 0;
			this.adminButton.Tag = PasswordType.AdminPassword;
			this.adminButton.Click += new System.EventHandler(this.passwordButton_Click);
			// 
			// systemLabel
			// 
			this.systemLabel.Location = new System.Drawing.Point(16, 64);
			this.systemLabel.Name = "systemLabel";
			this.systemLabel.Size = new System.Drawing.Size(200, 20);
			this.systemLabel.Text = "System Password";
			// 
			// systemButton
			// 
			this.systemButton.Location = new System.Drawing.Point(232, 60);
			this.systemButton.Name = "systemButton";
			this.systemButton.Size = new System.Drawing.Size(120, 23);
			this.systemButton.TabIndex = 1;
			this.systemButton.Tag = PasswordType.SystemPassword;
			this.systemButton.Click += new System.EventHandler(this.passwordButton_Click);
			// 
			// diskLabel
			// 
			this.diskLabel.Location = new System.Drawing.Point(16, 104);
			this.diskLabel.Name = "diskLabel";
			this.diskLabel.Size = new System.Drawing.Size(200, 20);
			this.diskLabel.Text = "Internal Hard Drive Password";
			// 
			// diskButton
			// 
			this.diskButton.Location = new System.Drawing.Point(232, 100);
			this.diskButton.Name = "diskButton";
			this.diskButton.Size = new System.Drawing.Size(120, 23);
			this.diskButton.TabIndex = 2;
			this.diskButton.Tag = PasswordType.InternalDiskPassword;
			this.diskButton.Click += new System.EventHandler(this.passwordButton_Click);
			// 
			// BiosPasswordControl
			// 
			this.Controls.Add(this.adminLabel);
			this.Controls.Add(this.adminButton);
			this.Controls.Add(this.systemLabel);
			this.Controls.Add(this.systemButton);
			this.Controls.Add(this.diskLabel);
			this.Controls.Add(this.diskButton);
			this.Name = "BiosPasswordControl";
			this.Size = new System.Drawing.Size(392, 229);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Each button reads Change when its password is set, Set otherwise.
		/// </summary>
		public void InitializeButtons()
		{
			foreach (Button button in new Button[] { adminButton, systemButton, diskButton })
			{
				// The cast unboxes the PasswordType that InitializeComponent stored in each
				// button's Tag.
				button.Text = prebootManager.isPasswordSet((PasswordType)button.Tag) ? Resource.strChange : Resource.strSet;
			}
		}

		private void passwordButton_Click(object sender, EventArgs e)
		{
			prebootManager.ConfigurePassword((PasswordType)((Control)sender).Tag);
			InitializeButtons();
		}
	}
}
