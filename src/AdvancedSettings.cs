/*
 * Shows a fixed-size, topmost tabbed dialog of advanced preboot settings and keeps the English
 * keyboard layout active while it is open. The constructor drops the smartcard tab when no reader
 * is present and the BIOS password tab when the preboot manager says to hide it. Each activation
 * tries to load the English layout and, on failure, disables the form, warns and closes it. While
 * engLocaleLock is set, any input language change is forced back to English. On close, the lock is
 * cleared and the previous layout is restored.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Wave.Globalization;

namespace Wave.Preboot
{
	/// <summary>
	/// Dialog with the advanced preboot settings.
	/// </summary>
	internal class AdvancedSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button closeButton;
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage windowsLogonTabPage;
        private System.Windows.Forms.TabPage systemPasswordsTabPage;
        private WindowsLogonControl windowsLogonControl1;
        private TorritixSmartcardControl torritixSmartcardControl1;
        private BiosPasswordControl biosPasswordControl1;
        private System.Windows.Forms.TabPage smartcardTabPage;
        private IPrebootManager prebootManager;
        /// <summary>
        /// Set from construction until the dialog closes; while true, InputLanguageChanged switches
        /// any non-English layout back to English.
        /// </summary>
        private bool engLocaleLock;

		public AdvancedSettings()
		{
			// Visual styles are enabled before InitializeComponent creates the controls.
			System.Windows.Forms.Application.EnableVisualStyles();
			this.UpdateStyles();
			System.Windows.Forms.Application.DoEvents();

			// Required for Windows Form Designer support
			//
            InitializeComponent();
			prebootManager = new PrebootManager();
			engLocaleLock = true;

			//
			// Remove the smartcard tab if no reader is available
			//
			if( !TorritixSmartcardControl.IsReaderAvailable ) 
			{
				// Removing a page shifts the indexes of later pages, which is why
				// tabControl1_SelectedIndexChanged matches pages by Name rather than by index.
				tabControl1.TabPages.Remove(smartcardTabPage);
			}

			if( prebootManager.HideBiosPasswords() )
			{
				tabControl1.TabPages.Remove(systemPasswordsTabPage);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSettings));
            this.closeButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.windowsLogonTabPage = new System.Windows.Forms.TabPage();
            this.windowsLogonControl1 = new Wave.Preboot.WindowsLogonControl();
            this.systemPasswordsTabPage = new System.Windows.Forms.TabPage();
            this.biosPasswordControl1 = new Wave.Preboot.BiosPasswordControl();
            this.smartcardTabPage = new System.Windows.Forms.TabPage();
            this.torritixSmartcardControl1 = new Wave.Preboot.TorritixSmartcardControl();
            this.tabControl1.SuspendLayout();
            this.windowsLogonTabPage.SuspendLayout();
            this.systemPasswordsTabPage.SuspendLayout();
            this.smartcardTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Name = "closeButton";
            this.closeButton.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.windowsLogonTabPage);
            this.tabControl1.Controls.Add(this.systemPasswordsTabPage);
            this.tabControl1.Controls.Add(this.smartcardTabPage);
            this.tabControl1.HotTrack = true;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // windowsLogonTabPage
            // 
            resources.ApplyResources(this.windowsLogonTabPage, "windowsLogonTabPage");
            this.windowsLogonTabPage.Controls.Add(this.windowsLogonControl1);
            this.windowsLogonTabPage.Name = "windowsLogonTabPage";
            // 
            // windowsLogonControl1
            // 
            resources.ApplyResources(this.windowsLogonControl1, "windowsLogonControl1");
            this.windowsLogonControl1.Name = "windowsLogonControl1";
            // 
            // systemPasswordsTabPage
            // 
            resources.ApplyResources(this.systemPasswordsTabPage, "systemPasswordsTabPage");
            this.systemPasswordsTabPage.Controls.Add(this.biosPasswordControl1);
            this.systemPasswordsTabPage.Name = "systemPasswordsTabPage";
            // 
            // biosPasswordControl1
            // 
            resources.ApplyResources(this.biosPasswordControl1, "biosPasswordControl1");
            this.biosPasswordControl1.Name = "biosPasswordControl1";
            // 
            // smartcardTabPage
            // 
            resources.ApplyResources(this.smartcardTabPage, "smartcardTabPage");
            this.smartcardTabPage.Controls.Add(this.torritixSmartcardControl1);
            this.smartcardTabPage.Name = "smartcardTabPage";
            // 
            // torritixSmartcardControl1
            // 
            resources.ApplyResources(this.torritixSmartcardControl1, "torritixSmartcardControl1");
            this.torritixSmartcardControl1.Name = "torritixSmartcardControl1";
            // 
            // AdvancedSettings
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.InputLanguageChanged += new System.Windows.Forms.InputLanguageChangedEventHandler(this.AdvancedSettings_InputLanguageChanged);
            this.Closed += new System.EventHandler(this.AdvancedSettings_Closed);
            this.Activated += new System.EventHandler(this.AdvancedSettings_Activated);
            this.tabControl1.ResumeLayout(false);
            this.windowsLogonTabPage.ResumeLayout(false);
            this.systemPasswordsTabPage.ResumeLayout(false);
            this.smartcardTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void controlHelpRequested(object sender, HelpEventArgs hevent)
		{
			Control control = (Control)sender;
			// The popup text is the sender's Tag cast to string, shown at the mouse position in
			// the parent control.
			Help.ShowPopup(control.Parent, (string)control.Tag, hevent.MousePos);
			// Marking the event handled stops it from being passed on to the parent.
			hevent.Handled = true;
		}

		private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			int nTabIndex = tabControl1.SelectedIndex;
			// The lookup is by Name because the constructor may have removed pages; with the
			// smartcard page removed, index 1 is still the system passwords page, but with the
			// system passwords page removed, index 1 becomes the smartcard page.
			string name = tabControl1.TabPages[nTabIndex].Name;
			if( name == "smartcardTabPage" ) 
			{
				torritixSmartcardControl1.InitializeButtons();
			}
			else if( name == "systemPasswordsTabPage" ) 
			{
				biosPasswordControl1.InitializeButtons();
			}
		}

		private void DisableForm()
		{
			// Only top-level controls, the tab control and the close button, are disabled;
			// controls inside them follow their parent's Enabled state.
			foreach( Control control in Controls )
			{
				control.Enabled = false;
			}
		}

		private void AdvancedSettings_InputLanguageChanged(object sender, InputLanguageChangedEventArgs e)
		{
			//
			// Check if the English layout is active
			// If Not then Force to switch to English
			//
			if( engLocaleLock && !prebootManager.isLayoutEnglish() )
			{
				prebootManager.LoadEnglishLayout();
			}
		}

		private void AdvancedSettings_Closed(object sender, System.EventArgs e)
		{
			// The lock is cleared before the previous layout is restored, so a language change
			// raised by that restore is not switched back to English.
			engLocaleLock = false;
			prebootManager.LoadPreviousLayout();
		}

		private void AdvancedSettings_Activated(object sender, System.EventArgs e)
		{
			//
			// Check if the English layout can be loaded
			// If Not then Disable Form
			//
			if( !prebootManager.LoadEnglishLayout() )
			{
				DisableForm();
				Wave.Globalization.MessageBox.Show( Resource.TitleWarning + ": " + Resource.strBlocked, Resource.TitleWarning );
				Close();
			}
		}
	}
}
