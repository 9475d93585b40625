/*
 * Modal WinForms prompt with one text box and an OK button, which the tests use to read a
 * password, PIN or passphrase typed by a person. The constructor sets the prompt after
 * InitializeComponent, and EnteredData returns the box text, meaningful once ShowDialog has
 * returned.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using NUnit.Framework;


namespace Wave.Preboot.tests
{
	class EnterPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.TextBox textBox;
		private System.Windows.Forms.Label label;

		private System.ComponentModel.Container components = null;

		public EnterPassword(string text)
		{
			InitializeComponent();
			this.label.Text = text;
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
			this.okButton = new System.Windows.Forms.Button();
			this.textBox = new System.Windows.Forms.TextBox();
			this.label = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(376, 232);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			// 
			// textBox
			// 
			this.textBox.Location = new System.Drawing.Point(112, 120);
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(248, 20);
			this.textBox.TabIndex = 2;
			this.textBox.Text = "";
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(80, 56);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(312, 23);
			this.label.TabIndex = 3;
			this.label.Text = "label1";
			// 
			// EnterPassword
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(464, 266);
			this.Controls.Add(this.label);
			this.Controls.Add(this.textBox);
			this.Controls.Add(this.okButton);
			this.Name = "EnterPassword";
			this.Text = "Enter Password";
			this.ResumeLayout(false);

		}
		#endregion

        public string EnteredData
        {
            get
            {
                // Returns an empty string if the dialog is closed without typing, because the box
                // starts empty.
                return this.textBox.Text;
            }
        }
	}
}
