/*
 * Modal WinForms dialog that the tests use to collect an old and a new password in two text boxes,
 * under a caption passed to the constructor. The OK button carries DialogResult.OK, so clicking it
 * ends a ShowDialog call; callers then read OldPassword and NewPassword.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NUnit.Framework;


namespace Wave.Preboot.tests
{
	class ChangePassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.TextBox oldPasswordTextBox;
		private System.Windows.Forms.TextBox newPasswordTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		private System.Windows.Forms.Label label;

		private System.ComponentModel.Container components = null;

		public ChangePassword(string caption)
		{
			InitializeComponent();
			// Set after InitializeComponent so that it replaces the placeholder text that method
			// assigns.
			this.label.Text = caption;
		}

        public string OldPassword
        {
            // Returns the box text as typed, or an empty string if nothing was entered, since
            // InitializeComponent starts both boxes empty.
            get { return this.oldPasswordTextBox.Text; }
        }

        public string NewPassword
        {
            get { return this.newPasswordTextBox.Text; }
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
                {
                    components.Dispose();
                }
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.oldPasswordTextBox = new System.Windows.Forms.TextBox();
			this.newPasswordTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(400, 208);
			this.button1.Name = "button1";
			this.button1.TabIndex = 2;
			this.button1.Text = "OK";
            // 
            // oldPasswordTextBox
            // 
            this.oldPasswordTextBox.Location = new System.Drawing.Point(184, 104);
            this.oldPasswordTextBox.Name = "oldPasswordTextBox";
            this.oldPasswordTextBox.Size = new System.Drawing.Size(264, 20);
            this.oldPasswordTextBox.TabIndex = 0;
            this.oldPasswordTextBox.Text = "";
            // 
            // newPasswordTextBox
            // 
            this.newPasswordTextBox.Location = new System.Drawing.Point(184, 160);
            this.newPasswordTextBox.Name = "newPasswordTextBox";
            this.newPasswordTextBox.Size = new System.Drawing.Size(264, 20);
            this.newPasswordTextBox.TabIndex = 1;
            this.newPasswordTextBox.Text = "";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(48, 104);
            this.label1.Name = "label1";
            this.label1.TabIndex = 3;
            this.label1.Text = "Old Password";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(48, 160);
            this.label2.Name = "label2";
            this.label2.TabIndex = 4;
            this.label2.Text = "New Password";
            // 
            // label
            // 
            this.label.Location = new System.Drawing.Point(72, 24);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(360, 56);
            this.label.TabIndex = 5;
            this.label.Text = "label3";
            // 
            // ChangePassword
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(520, 262);
            this.Controls.Add(this.label);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.newPasswordTextBox);
            this.Controls.Add(this.oldPasswordTextBox);
            this.Controls.Add(this.button1);
            this.Name = "ChangePassword";
            this.Text = "Change Password";
            this.ResumeLayout(false);

		}
		#endregion
	}
}
