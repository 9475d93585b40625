/*
 * Lets the user turn the single sign-on auto-logon policy on or off through one checkbox. On
 * construction it reads the policy through a CAutoLogonPolicy COM object. It enables the box only
 * for administrators, and only when the policy says it is changeable. While the initializing flag
 * is set, assigning Checked does not write anything back. After that, each user change writes the
 * policy and may enable the login manager after asking. On Windows Vista or later it also adjusts
 * the shared DisableCAD count through WavePolicyHelper.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using PBMCredentialManager;
using Wave.SecureLoginSupport;

namespace Wave.Preboot
{
	/// <summary>
	/// Summary description for WindowsLogonControl.
	/// </summary>
	internal class WindowsLogonControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox autoLogonGroupBox;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox enableLogonCheckBox;
		private System.ComponentModel.Container components = null;
		private PrebootManager prebootManager = null;
		/// <summary>
		/// Set while the constructor runs, so enableLogonCheckBox_CheckedChanged ignores the
		/// Checked assignments made in GetAppSettings.
		/// </summary>
		private bool initializing = true;

		public WindowsLogonControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			
			initializing = true;
			
			try
			{
				prebootManager = new PrebootManager();
				if (prebootManager.checkAdminPrivilege())
				{
					enableLogonCheckBox.Visible = true;
					enableLogonCheckBox.Enabled = true;
				}
				else
				{
					enableLogonCheckBox.Visible = true;
					enableLogonCheckBox.Enabled = false;
				}
				// This runs after the admin check; the policy's changeable flag can still take Enabled
				// away from an admin.
				GetAppSettings();
			}
			catch (Exception except)
			{
				// Any failure while building PrebootManager or reading the policy lands here. The
				// box is left disabled after the message is shown and the stack trace is logged.
				Globalization.MessageBox.Show(Resource.strErrorSSO + except.Message, Resource.strPBM);
				enableLogonCheckBox.Enabled = false;
				PrebootLog.GetLog().WriteError(except.StackTrace);
			}
			
			initializing = false;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WindowsLogonControl));
            this.autoLogonGroupBox = new System.Windows.Forms.GroupBox();
            this.enableLogonCheckBox = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.autoLogonGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // autoLogonGroupBox
            // 
            this.autoLogonGroupBox.AccessibleDescription = null;
            this.autoLogonGroupBox.AccessibleName = null;
            resources.ApplyResources(this.autoLogonGroupBox, "autoLogonGroupBox");
            this.autoLogonGroupBox.BackgroundImage = null;
            this.autoLogonGroupBox.Controls.Add(this.enableLogonCheckBox);
            this.autoLogonGroupBox.Controls.Add(this.label4);
            this.autoLogonGroupBox.Font = null;
            this.autoLogonGroupBox.Name = "autoLogonGroupBox";
            this.autoLogonGroupBox.TabStop = false;
            // 
            // enableLogonCheckBox
            // 
            this.enableLogonCheckBox.AccessibleDescription = null;
            this.enableLogonCheckBox.AccessibleName = null;
            resources.ApplyResources(this.enableLogonCheckBox, "enableLogonCheckBox");
            this.enableLogonCheckBox.BackgroundImage = null;
            this.enableLogonCheckBox.Font = null;
            this.enableLogonCheckBox.Name = "enableLogonCheckBox";
            this.enableLogonCheckBox.Tag = "";
            this.enableLogonCheckBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
            this.enableLogonCheckBox.CheckedChanged += new System.EventHandler(this.enableLogonCheckBox_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AccessibleDescription = null;
            this.label4.AccessibleName = null;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Font = null;
            this.label4.Name = "label4";
            // 
            // WindowsLogonControl
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.autoLogonGroupBox);
            this.Font = null;
            this.Name = "WindowsLogonControl";
            this.autoLogonGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

		private void GetAppSettings()
		{
			// A fresh COM policy object is made on each call, so no instance is kept between reads
			// and writes.
			PBMCredentialManager.CAutoLogonPolicy autoLogon = new PBMCredentialManager.CAutoLogonPolicyClass();

			try
			{
				bool bEnableLogon = false;
				bool bChangeable = false;
                autoLogon.GetSSOPolicy(ref bEnableLogon, ref bChangeable);

				if(bEnableLogon)
				{
					enableLogonCheckBox.Checked = true;
				}
				else
				{
					enableLogonCheckBox.Checked = false;
				}
				// Enabled needs both the policy's changeable flag and admin rights, so if either
				// is false the box is disabled.
				if (bChangeable && prebootManager.checkAdminPrivilege())
				{
					enableLogonCheckBox.Enabled = true;
				}
				else
				{
					enableLogonCheckBox.Enabled = false;
				}
			}
			catch(NullReferenceException)
			{
				// A NullReferenceException is treated as having no usable policy. The box is shown
				// unchecked and, for an admin, the stored policy is set off to match.
				enableLogonCheckBox.Checked = false;
				if(prebootManager.checkAdminPrivilege())
				{
					autoLogon.SetSSOPolicy(false);
				
				}
			}
			
		}

		private void SetAuthManagerLogonPolicy()
		{
            
		}

		private void enableLogonCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (initializing) return;
			// For a non-admin the handler writes nothing.
			if (prebootManager.checkAdminPrivilege())
			{
                
				PBMCredentialManager.CAutoLogonPolicy autoLogon = new PBMCredentialManager.CAutoLogonPolicyClass();
				bool bEnableLogon = false;
				bool bChangeable = false;

                // Read before SetSSOPolicy, so bEnableLogon holds the earlier value that the
                // DisableCAD branch below depends on.
                autoLogon.GetSSOPolicy(ref bEnableLogon, ref bChangeable);
				// A check made while the box lacks focus takes the else branch and writes the
				// policy off.
				if(enableLogonCheckBox.Checked && enableLogonCheckBox.Focused)
				{
					DialogResult dialogResult;

                    autoLogon.SetSSOPolicy(true);
					LoginManagerClass ssoLogon = new LoginManagerClass();
					// The user is asked only when the login manager is disabled. Answering No
					// leaves it disabled, so the Vista step below skips turning DisableCAD on.
					if (ssoLogon.GetState() == (int)LoginManagerState.LOGIN_MANAGER_STATE_DISABLED)
					{
						string message = Resource.strSSOEnabled1+ " " + Resource.strSSOEnabled2;

						dialogResult = Globalization.MessageBox.Show(this, message, Resource.strSSOEnabledTitle, MessageBoxButtons.YesNo);
						if( dialogResult == DialogResult.Yes )
						{
							ssoLogon.Enable();
							SetAuthManagerLogonPolicy();

							// Restart message box
							Globalization.MessageBox.Show(Resource.strRestartReq, Resource.TitleWarning);
						}
					}

                    // For Vista/Windows7 automagically setup CAD.
					if (WavePolicyHelper.IsVistaOS() && ssoLogon.GetState() != (int)LoginManagerState.LOGIN_MANAGER_STATE_DISABLED)
					{
						// Turn DisableCAD ON
						WavePolicyHelper.TurnVistaDisableCADOn();
					}
					else if (bEnableLogon)
					{
						// Each on and off call adjusts the shared count in the Wave key, so every
						// on must be balanced by an off: only a policy that was already on may
						// have made one.
						WavePolicyHelper.TurnVistaDisableCADOff();
					}
				}
				else
				{
                    // SSO DISABLED SO UNSET CAD.
                    autoLogon.SetSSOPolicy(false);
					// Only balances the on that enabling made, with the login manager enabled.
					if (WavePolicyHelper.IsVistaOS() && new LoginManagerClass().GetState() != (int)LoginManagerState.LOGIN_MANAGER_STATE_DISABLED)
					{
						// Turn DisableCAD OFF
						WavePolicyHelper.TurnVistaDisableCADOff();
					}
				}

                
			}
		}
		
		private void controlHelpRequested( object sender, HelpEventArgs hevent )
		{
			Control ctrl = (Control) sender;
			// The popup text is the sender's Tag. Marking the event handled stops further help
			// processing.
			Help.ShowPopup( ctrl.Parent, (string) ctrl.Tag, hevent.MousePos );
			hevent.Handled = true;
		}
		
	}
}
