/*
 * Runs a Windows Forms wizard that enrolls a user for pre-boot logon by fingerprint or smartcard,
 * and sets or checks BIOS passwords along the way. The constructors choose a BIOS manager, then a
 * shared helper builds the controls, reads the launch mode and removes or reorders pages according
 * to which BIOS passwords exist. Two dispatchers drive the flow. WizardPageEnter prepares each
 * page as it appears, and NextClick validates the page and can cancel the move. Values gathered on
 * the pages (user, domain, type, PIN, passwords) are kept in fields that the enrollment code reads
 * later. Enrollment runs on a delegate's worker thread while the UI thread polls it and copies
 * progress from a messenger object under a shared lock. In preboot mode the keyboard layout is
 * held at English on pages that take passwords or PINs, and restored on other pages and on close.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Principal;

using Crownwood.DotNetMagic.Controls;
using DsObjectPicker;


namespace Wave.Preboot{
	/// <summary>
	/// Pages are matched by their Name strings in several switch statements, so a page renamed in
	/// InitializeComponent silently loses its enter and next handling.
	/// </summary>
	public class PrebootWizardForm : System.Windows.Forms.Form
	{

		/// <summary>
		/// Same signature as EnrollInstall, so that method can be started with BeginInvoke and its
		/// bool result collected with EndInvoke.
		/// </summary>
		private delegate bool WaitForEnrollDelegate();

		#region Private Fields
 
		/// <summary>
		/// Points at the same object as biosmanager, assigned in the helper; this interface view is
		/// used for password-presence checks and password changes.
		/// </summary>
		private IPasswordManager passwordManager;

		/// <summary>
		/// Filled from the entry page only when an admin password exists, admin is required and no
		/// system password exists; it is then passed as the old password when the system password
		/// is set.
		/// </summary>
		private string adminPassword;
		/// <summary>
		/// Holds the system password from either the creation page or the entry page;
		/// CheckTypeSelection can put it back into a disabled entry box.
		/// </summary>
		private string systemPassword;
		/// <summary>
		/// Not set by the helper; it gets a value only when the entry page is passed with a disk
		/// password present.
		/// </summary>
		private string internalDiskPassword;
		/// <summary>
		/// Copied from the PIN box in CheckCardAndBiosStatus; an empty string means no card PIN is
		/// to be created.
		/// </summary>
		private string pin;
		private string userName;
		private string domain;
		private string domainDns;
		/// <summary>
		/// One of "biometric", "smartcard" or "" while undecided; page pruning, the enrollment path
		/// and the result texts all branch on this exact lower-case string.
		/// </summary>
		private string type;
		private string windowsPassword;
		private string caName;

		/// <summary>
		/// Count of failed tries shared by the BIOS password, card PIN and Windows logon checks; it
		/// is reset to 0 on success and after the third failure.
		/// </summary>
		private int countEnter;
		private int pageIndex;

		/// <summary>
		/// True only when EnrollSmartcard itself set a new card PIN; EnrollInstall uses it to reset
		/// that PIN to empty after a failed enrollment.
		/// </summary>
		private bool pinCreated;
		/// <summary>
		/// Result of the sensor enrollment in EnrollBiometric; in preboot mode it must be true
		/// together with enrolledBios for success.
		/// </summary>
		private bool validEnroll;
		/// <summary>
		/// Starts as whether the user already has a BIOS entry, becomes false once that entry is
		/// deleted, and finally holds the result of the new BIOS enrollment.
		/// </summary>
		private bool enrolledBios;
		/// <summary>
		/// Tells EnrollSmartcard whether to read the passphrase key already on the card or to
		/// generate a new passphrase and write the user.
		/// </summary>
		private bool enrolledCard;
		/// <summary>
		/// Mirrors the SSO check box; when false no Windows password or certificate is put on the
		/// card and the SSO page skips its checks.
		/// </summary>
		private bool flagLogOn;
		/// <summary>
		/// Set by the "preboot" mode token; without it BIOS enrollment, layout forcing and the
		/// enrolled-user limit are skipped. Cancel on a password page in biometric mode can clear
		/// it mid-run.
		/// </summary>
		private bool isPreboot;

		/// <summary>
		/// While true in preboot mode, any input-language change is reverted to the English layout
		/// by the InputLanguageChanged and Activated handlers.
		/// </summary>
		private bool inputLangLock;
		/// <summary>
		/// Result of the privilege check; when false the helper stops before wiring events and the
		/// Load handler closes the form.
		/// </summary>
		private bool isUserAdmin;

		private TorritixManager biosmanager;

		/// <summary>
		/// Shared by the enrollment worker and the UI thread; both lock on this object, the worker
		/// writes its fields and the UI thread copies them to controls.
		/// </summary>
		private EnrollInstallMessenger enrollMessenger;
		
		private UpekManager upekmanager;
		private CardManager cardmanager;
		private PrebootManager pm;

		private ArrayList enrollers;

		/// <summary>
		/// Status codes returned through VerifyHDDPassword's out parameter and matched in
		/// ValidatePasswordPage; any other code is treated like a plain failure.
		/// </summary>
		private const int HDD_NOT_PRESENT     = 7;
		private const int INTERFACE_BLOCKED   = 2;
		private const int BAD_ADMIN_PWD       = 4;
		private const int BAD_HDD_PWD         = 3;
		private const int CORRECT_PWD         = 0;
		private const int INTERNAL_ERROR      = -1;

		#endregion Private Fields

		#region Public Constructors 

		/// <summary>
		/// Always creates a new BIOS manager. A setup failure shows a message, logs the stack trace
		/// and rethrows, so the caller gets no form.
		/// </summary>
		public PrebootWizardForm(string mode)
		{
			try
			{
				this.biosmanager = new TorritixManager();
				PrebootWzrdConstructorHelper(mode);
			}
			catch(Exception ex)
			{
				MessageBox.Show(Resource.strFailInitWzrd, Resource.strwzrdFailTitle);
				PrebootLog.GetLog().WriteError(ex.StackTrace);
				throw ex;
			}
		}

		/// <summary>
		/// A null manager falls back to a new one. When the manager is already authenticated, both
		/// BIOS password pages are dropped after the helper's own page pruning has run.
		/// </summary>
		internal PrebootWizardForm(string mode, TorritixManager torritixManager)
		{
			try
			{
				if(torritixManager != null)
				{
					this.biosmanager = torritixManager;
				}
				else
				{
 					this.biosmanager = new TorritixManager();
				}
				PrebootWzrdConstructorHelper(mode);
			}
			catch(Exception ex)
			{
				MessageBox.Show(Resource.strFailInitWzrd, Resource.strwzrdFailTitle);
				PrebootLog.GetLog().WriteError(ex.StackTrace);
				throw ex;
			}
			if (biosmanager.getIsAuthenticated())
			{
				RemovePageIfExist(CreateAdminPasswordPage);
				RemovePageIfExist(EnterPasswordsPage);
			}
		}

		/// <summary>
		/// Like the two-argument form, but the user is given in advance. When the manager is
		/// already authenticated, the user page is removed as well, so the preset user is the one
		/// enrolled.
		/// </summary>
		internal PrebootWizardForm(string mode, TorritixManager torritixManager, string sUserName, string sDomainName)
		{
			try
			{
				if(torritixManager != null)
				{
					this.biosmanager = torritixManager;
				}
				else
				{
 					this.biosmanager = new TorritixManager();
				}
				PrebootWzrdConstructorHelper(mode);
			}
			catch(Exception ex)
			{
				MessageBox.Show(Resource.strFailInitWzrd, Resource.strwzrdFailTitle);
				PrebootLog.GetLog().WriteError(ex.StackTrace);
				throw ex;
			}

			// Assigned after the helper, which resets userName and domain to empty; setting them
			// before the helper would lose them.
			userName = sUserName;
			domain = sDomainName;

			if (biosmanager.getIsAuthenticated())
			{
				RemovePageIfExist(CreateAdminPasswordPage);
				RemovePageIfExist(EnterPasswordsPage);

				RemovePageIfExist(SelectUserPage);
			}


			// A user already enrolled in preboot mode skips the type choice: the type follows the
			// BIOS's supported auth type and the matching device manager is created here.
			if(isPreboot && biosmanager.IsUserEnrolled(userName, domain))
			{
				enrolledBios = true;

				if(biosmanager.SupportedAuthType == AuthType.Smartcard)
				{
					try
					{
						type = "smartcard";
						if (cardmanager == null) 
						{
							cardmanager = new CardManager();
						}
						if(!wizardControl.WizardPages.Contains(InsertSmartcardPage))
						{
							// The card page is placed just before the install page, where it stays
							// once the logon page is removed below.
							wizardControl.WizardPages.Insert(wizardControl.WizardPages.IndexOf(EnrollInstallPage), InsertSmartcardPage);
						}
					} 
					catch (SensorNotFoundException ex) 
					{
						// A missing sensor is only logged and construction goes on; the card page
						// is not inserted if the manager's constructor threw.
						PrebootLog.GetLog().WriteError(ex.StackTrace);
					}
				}

				else if(biosmanager.SupportedAuthType == AuthType.Biometric)
				{
					try
					{
						type = "biometric";
						if (upekmanager == null) 
						{
							upekmanager = new UpekManager();
						}
						if(wizardControl.WizardPages.Contains(InsertSmartcardPage))
						{
							wizardControl.WizardPages.Remove(InsertSmartcardPage);
						}
					} 
					catch (SensorNotFoundException ex) 
					{
						PrebootLog.GetLog().WriteError(ex.StackTrace);
					}
				}
					
				// An existing enrollment never shows the SSO page or the type selection page.
				RemovePageIfExist(SmartcardSSOPage);

				RemovePageIfExist(EnrollmentTypeSelectionPage);
			}
			else
			{
				// New users also lose the SSO page here; EnrollmentTypeSelectionPage_NextClick
				// inserts it again when smartcard is chosen.
				RemovePageIfExist(SmartcardSSOPage);
			}

		}

		/// <summary>
		/// Order matters: the BIOS manager must be assigned before this runs, the controls must
		/// exist before text boxes and limits are set, and ParseMode must run before
		/// ChangeLocaleToEnglish and CheckTypeSelection, which read isPreboot and type.
		/// </summary>
		private void PrebootWzrdConstructorHelper(string mode)
		{

			Application.EnableVisualStyles();
			UpdateStyles();
			Application.DoEvents();

			this.InitializeComponent();

			// Setting these texts fires the TextChanged handlers, which copy the values into
			// userName and domain; the resets below clear those fields again.
			this.selectUserPage_userNameTextBox.Text = Environment.UserName;
			this.selectUserPage_domainTextBox.Text = Environment.UserDomainName;


			this.pm = new PrebootManager();
			this.enrollMessenger = new EnrollInstallMessenger();

			// All three password boxes share one limit, the larger of the two BIOS maximums; for
			// example system 8 and admin 12 give 12.
			int sysMaxLen = this.biosmanager.MaxPasswordLength(PasswordType.SystemPassword);
			int adminMaxLen = this.biosmanager.MaxPasswordLength(PasswordType.AdminPassword);
			int maxLen = sysMaxLen > adminMaxLen ? sysMaxLen : adminMaxLen;

			this.createAdminPassword_enterPasswordTextBox.MaxLength = maxLen;
			this.createAdminPassword_reenterPasswordTextBox.MaxLength = maxLen;
			this.enterPasswordsPage_AdminPasswordTextBox.MaxLength = maxLen;

			passwordManager = biosmanager;
			enrollers = new ArrayList();

			// Strings start empty rather than null because later code compares them with "" and
			// concatenates them.
			pin = "";
			userName = "";
			domain = "";
			adminPassword = "";
			systemPassword = "";
			windowsPassword = "";
			caName = "";
			domainDns = "";
			
			// An unknown mode token throws here and reaches the constructor's catch, which aborts
			// creation of the form.
			this.ParseMode(mode);

			countEnter = 0;
			pageIndex = 0;

			validEnroll = false;
			enrolledBios = false;
			enrolledCard = false;
			flagLogOn = true;
			inputLangLock = true;
			isUserAdmin = false;

			this.ChangeLocaleToEnglish();

			// For a non-admin the message is shown and the rest is skipped, so no pages are pruned
			// and no events are wired; PrebootWizardForm_Load then closes the form.
			this.isUserAdmin = this.pm.checkAdminPrivilege();
			if(!this.isUserAdmin)
			{
				MessageBox.Show(Resource.strNonAdminPrivilege1 + Resource.strNonAdminPrivilege2, Resource.strNonAdminTitle);
				return;
			}
			// With no admin and no system password, the entry page is removed unless a disk
			// password exists. Then it stays so the disk password can be typed.
			if(!passwordManager.isPasswordSet(PasswordType.AdminPassword) && !passwordManager.isPasswordSet(PasswordType.SystemPassword))
			{
				if(!passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
				{
					wizardControl.WizardPages.Remove(this.EnterPasswordsPage);
				}
			}
			else if(passwordManager.isPasswordSet(PasswordType.AdminPassword))
			{
				// Admin set and not required: with a system password too, the creation page goes
				// and the entry page takes either password; with admin only, the entry page goes
				// and the creation page asks for a system password.
				if(!biosmanager.AdminRequiredForEnrollment)
				{
					if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
					{
						wizardControl.WizardPages.Remove(this.CreateAdminPasswordPage);
					}
					else
					{
						wizardControl.WizardPages.Remove(this.EnterPasswordsPage);
					}
				}
				else if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
				{
					wizardControl.WizardPages.Remove(this.CreateAdminPasswordPage);
				}
				else
				{
					// Admin required but no system password: both pages are moved to the front as
					// EnterPasswordsPage then CreateAdminPasswordPage, so the admin password is
					// typed first and later used as the old password when the system password is
					// set.
					wizardControl.WizardPages.Remove(this.EnterPasswordsPage);
					wizardControl.WizardPages.Remove(this.CreateAdminPasswordPage);
					wizardControl.WizardPages.Insert(0, this.CreateAdminPasswordPage);
					wizardControl.WizardPages.Insert(0, this.EnterPasswordsPage);
					wizardControl.SelectedIndex = 0;
				}
			}
			else if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
			{
				wizardControl.WizardPages.Remove(this.CreateAdminPasswordPage);
			}
			
			this.wizardControl.Profile = Profiles.Install;
			// Attached only after the pruning above, so page changes made during construction do
			// not reach the per-page setup methods.
			this.wizardControl.WizardPageEnter += new Crownwood.DotNetMagic.Controls.WizardControl.WizardPageHandler(wizardControl_WizardPageEnter);
			this.wizardControl.CloseButton.Click += new EventHandler(this.CloseButton_Click);

			// Enter in any of these boxes clicks Next when it is enabled, which runs the same
			// NextClick validation as a mouse click.
			this.enterPasswordsPage_AdminPasswordTextBox.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.enterPasswordsPage_HardDiskPasswordTextBox.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.createAdminPassword_reenterPasswordTextBox.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.InsertSmartcardPage_enterPinTextBox.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.InsertSmartcardPage_reenterPinTextBox.KeyDown += new KeyEventHandler(this.OnKeyDown);
			this.SmartcardSSOWinLogonTextBox.KeyDown += new KeyEventHandler(this.OnKeyDown);

			// Prepares whichever page is first after pruning, since the page-enter dispatcher did
			// not run for it.
			this.CheckTypeSelection();
		}

		/// <summary>
		/// Splits on single spaces; tokens are case-insensitive and the last type token wins. An
		/// empty mode means biometric without preboot. For example "Preboot SMARTCARD" gives
		/// preboot with smartcard, and "preboot" alone leaves type empty so the user picks it. Any
		/// other token, including the empty one a double space produces, throws.
		/// </summary>
		private void ParseMode(string mode)
		{
			isPreboot = false;
			type = "";

			if (mode == "")
			{
				type = "biometric";
				return;
			}

			foreach (string arg in mode.Split(' '))
			{
				switch (arg.ToLower())
				{
					case "preboot":
						isPreboot = true;
						break;
					case "biometric":
						type = "biometric";
						break;
					case "smartcard":
						type = "smartcard";
						break;
					default:
						throw new Exception("Invalid launch mode: " + arg);
				}
			}
		}

		/// <summary>
		/// Sets up the first page for preboot runs; for other runs it jumps straight to the user
		/// page and settles the type pages.
		/// </summary>
		private void CheckTypeSelection()
		{
			int index    = 0;
			int length   = wizardControl.WizardPages.Count;
			int i        = 0;
		
			if(isPreboot)
			{
				// Preboot biometric drops every card page and the type selection page, and
				// relabels Cancel as Skip; wizardControl_CancelClick then treats it as skipping
				// the BIOS password pages.
				if(type == "biometric")
				{
					try 
					{
						if (upekmanager == null) 
						{
							upekmanager = new UpekManager();
						}
						RemovePageIfExist(InsertSmartcardPage);

						RemovePageIfExist(SmartcardSSOPage);

						RemovePageIfExist(EnrollmentTypeSelectionPage);

						wizardControl.CancelButton.Text = Resource.strWzrdSkip;
					} 
					catch (SensorNotFoundException ex) 
					{
						PrebootLog.GetLog().WriteError(ex.StackTrace);
					}
				}

				// Only the first page is prepared here; later pages are handled by the page-enter
				// methods.
				switch(wizardControl.WizardPages[0].Name)
				{
					case "CreateAdminPasswordPage":

						// Next stays disabled until
						// createAdminPassword_PasswordTextBox_TextChanged sees two matching
						// non-empty entries.
						wizardControl.EnableNextButton = Status.No;

						// With admin set and no system password, or with no admin password at all,
						// the page asks for a new system password; with both set and admin
						// required, it keeps the admin notice.
						if(passwordManager.isPasswordSet(PasswordType.AdminPassword))
						{
							if(!passwordManager.isPasswordSet(PasswordType.SystemPassword))
							{
								this.CreateAdminPasswordPage.SubTitle = Resource.strTitleCreateSystemPwd;
								CreatePasswordLabel.Text = Resource.strNoticeCreateSystemPwd;
							}
							else if(biosmanager.AdminRequiredForEnrollment)
							{
								CreatePasswordLabel.Text = Resource.strNoticeCreateAdminPwd;
							}
						}
						else
						{
							if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
							{
								CreatePasswordLabel.Text = Resource.strNoticeCreateSystemPwd;
							}

							else if(!passwordManager.isPasswordSet(PasswordType.SystemPassword))
							{
								CreateAdminPasswordPage.SubTitle = Resource.strTitleCreateSystemPwd;
								CreatePasswordLabel.Text = Resource.strNoticeCreateSystemPwd;
							}
						}

						// The "optional" suffix matches the Skip caption set for biometric runs.
						if(type == "biometric")
						{
							CreatePasswordLabel.Text += " " + Resource.strWzrdOptional;
						}

						break;
					case "EnterPasswordsPage":

						enterPasswordsPage_AdminPasswordTextBox.Focus();

						if(passwordManager.isPasswordSet(PasswordType.AdminPassword))
						{
							if(!passwordManager.isPasswordSet(PasswordType.SystemPassword))
							{
								if(!passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
								{
									EnterPasswordsPage.SubTitle = Resource.strEnterPassword;
								}
								EnterPasswordLabel.Text = Resource.strEnterAdminPwd;
								AdSysPasswordLabel.Text = Resource.strAdminPassword;
							}
							else if(!passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
							{
								EnterPasswordsPage.SubTitle = Resource.strEnterPassword;
								if(biosmanager.AdminRequiredForEnrollment)
								{
									EnterPasswordLabel.Text = Resource.strEnterAdminPwd;
									AdSysPasswordLabel.Text = Resource.strAdminPassword;
								}
								else
								{
									EnterPasswordLabel.Text = Resource.strEnterAdminOrSystemPwd;
									AdSysPasswordLabel.Text = Resource.strAdminOrSystemPwd;
								}
							}
							else if(biosmanager.AdminRequiredForEnrollment)
							{
								EnterPasswordLabel.Text = Resource.strEnterAdminAndHDDPwd;
								AdSysPasswordLabel.Text = Resource.strAdminPassword;
							}
							else
							{
								EnterPasswordLabel.Text = Resource.strEnterAdminOrSystemPwd;
								AdSysPasswordLabel.Text = Resource.strAdminOrSystemPwd;
							}
						}
						else
						{
							if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
							{
								if(passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
								{
									EnterPasswordLabel.Text = Resource.strEnterSystemAndHDDPwd;
									AdSysPasswordLabel.Text = Resource.strSystemPassword;
								}
								else
								{
									EnterPasswordsPage.SubTitle = Resource.strEnterPassword;
									EnterPasswordLabel.Text = Resource.strEnterSystemPwd;
									AdSysPasswordLabel.Text = Resource.strSystemPassword;
								}
							}
						}

						// The first box can be used only when an admin or system password exists;
						// the disk box and its label appear only when a disk password exists.
						enterPasswordsPage_AdminPasswordTextBox.Enabled = passwordManager.isPasswordSet(PasswordType.AdminPassword) || passwordManager.isPasswordSet(PasswordType.SystemPassword);
						enterPasswordsPage_HardDiskPasswordTextBox.Visible = passwordManager.isPasswordSet(PasswordType.InternalDiskPassword);
						HDPasswordLabel.Visible = passwordManager.isPasswordSet(PasswordType.InternalDiskPassword);

						if(!enterPasswordsPage_AdminPasswordTextBox.Enabled)
						{
							if(passwordManager.isPasswordSet(PasswordType.AdminPassword))
							{
								enterPasswordsPage_AdminPasswordTextBox.Text = adminPassword;
							}
							else if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
							{
								enterPasswordsPage_AdminPasswordTextBox.Text = systemPassword;
							}
						}

						if(type == "biometric")
						{
							EnterPasswordLabel.Text += " " + Resource.strWzrdOptional;
						}


						// Focus is given to the disk box first and then to the admin box, so the
						// admin box ends up focused when both can be used.
						if(!enterPasswordsPage_HardDiskPasswordTextBox.Enabled)
						{
							enterPasswordsPage_HardDiskPasswordTextBox.Text =internalDiskPassword;
						}

						if(enterPasswordsPage_HardDiskPasswordTextBox.Enabled)
						{
							enterPasswordsPage_HardDiskPasswordTextBox.Focus();
						}

						if(enterPasswordsPage_AdminPasswordTextBox.Enabled)
						{
							enterPasswordsPage_AdminPasswordTextBox.Focus();
						}

						break;
					default:
						// Any other first page needs no input, so Next is enabled.
						wizardControl.EnableNextButton = Status.Yes;
						break;
				}
			}
			else
			{
				// Finds the user page by name; if it is absent, index stays 0 and the first page
				// is selected.
				while(i < length)
				{
					if(wizardControl.WizardPages[i].Name == "SelectUserPage")
					{
						index = i;
						break;
					}
					++i;
				}
			
				wizardControl.EnableNextButton = Status.Yes;
				// Non-preboot runs start at the user page, which passes over the BIOS password
				// pages ahead of it.
				wizardControl.SelectedIndex = index;

				this.RemovePageIfExist(SmartcardSSOPage);

				// A type given in the mode removes the type page and creates the matching manager;
				// any exception from these constructors is not caught here and aborts the form
				// through the constructor's catch.
				if(type != "")
				{
					wizardControl.WizardPages.Remove(EnrollmentTypeSelectionPage);

					if(type == "smartcard")
					{
						cardmanager = new CardManager();
					}

					else if(type == "biometric")
					{
						upekmanager = new UpekManager();
					}
				}
				else
				{
					// With no type given, both choices are offered on the type selection page.
					EnrollSmartcardRadioButton.Enabled = true;
					EnrollFingerprintRadioButton.Enabled = true;
				}

			}
		}

		/// <summary>
		/// An identity whose prefix equals the machine name is not counted as a domain logon. One
		/// with no backslash leaves the prefix empty, so it counts as a domain logon.
		/// </summary>
		private bool isLoggedOnToDomain()
		{
			string logOnDomain = "";
			string fullName = WindowsIdentity.GetCurrent().Name;

			if(fullName.IndexOf("\\") != -1)
			{
				char[] delimiter = new char[1]{'\\'};
				string[]groups = fullName.Split(delimiter);
				logOnDomain = groups[0];
			}

			if(logOnDomain == Environment.MachineName)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Disables each direct child of the form, then makes the Cancel button visible and enabled
		/// again.
		/// </summary>
		private void DisableForm()
		{
			foreach(System.Windows.Forms.Control control in this.Controls)
			{
				control.Enabled = false;
			}

			this.wizardControl.CancelButton.Visible = true;
			this.wizardControl.CancelButton.Enabled = true;
		}

		/// <summary>
		/// Does nothing outside preboot mode; it also re-arms inputLangLock so the language
		/// handlers keep English.
		/// </summary>
		private void ChangeLocaleToEnglish()
		{
			if(isPreboot)
			{
				this.inputLangLock = true;
				this.pm.LoadEnglishLayout();
			}
		}

		/// <summary>
		/// Clears inputLangLock first, so the InputLanguageChanged handler does not force English
		/// back while the previous layout loads.
		/// </summary>
		private void ChangeLocaleToPrevious()
		{
			if(isPreboot)
			{
				this.inputLangLock = false;
				this.pm.LoadPreviousLayout();
			}
		}
		#endregion Public Constructors 

		#region Clean up 

		/// <summary>
		/// Clean up any resources being used.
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

		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;

		/// <summary>
		/// EnrollmentTypeSelectionPage
		/// </summary>
		private Crownwood.DotNetMagic.Controls.WizardPage EnrollmentTypeSelectionPage;

		/// <summary>
		/// EnterPasswordsPage
		/// </summary>
		private Crownwood.DotNetMagic.Controls.WizardPage EnterPasswordsPage;
		#endregion Clean up 

		private System.ComponentModel.Container components = null;
		private Crownwood.DotNetMagic.Controls.WizardControl wizardControl;
		private ScanCodeTextBox enterPasswordsPage_HardDiskPasswordTextBox;
		private ScanCodeTextBox enterPasswordsPage_AdminPasswordTextBox;
		private ScanCodeTextBox createAdminPassword_reenterPasswordTextBox;
		private Crownwood.DotNetMagic.Controls.WizardPage CreateAdminPasswordPage;
		private Crownwood.DotNetMagic.Controls.WizardPage EnrollmentStatusPage;
		private System.Windows.Forms.Label label10;
		private Crownwood.DotNetMagic.Controls.WizardPage SelectUserPage;
		private System.Windows.Forms.TextBox selectUserPage_userNameTextBox;
		private System.Windows.Forms.TextBox selectUserPage_domainTextBox;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private ScanCodeTextBox createAdminPassword_enterPasswordTextBox;

		private System.Windows.Forms.Button selectUserPage_selectButton;

		private System.Windows.Forms.RadioButton EnrollSmartcardRadioButton;
		private System.Windows.Forms.RadioButton EnrollFingerprintRadioButton;
		private Crownwood.DotNetMagic.Controls.WizardPage EnrollInstallPage;
		private System.Windows.Forms.ProgressBar progressBar1;
		private Crownwood.DotNetMagic.Controls.WizardPage SmartcardSSOPage;
		private System.Windows.Forms.Label SmartcardSSOLabel;
		private System.Windows.Forms.Label CreatePasswordLabel;
		private System.Windows.Forms.Label EnterPasswordLabel;
		private Crownwood.DotNetMagic.Controls.WizardPage InsertSmartcardPage;
		private System.Windows.Forms.Label InsertSmartcardLabel;
		private ScanCodeTextBox InsertSmartcardPage_reenterPinTextBox;
		private System.Windows.Forms.Label ReEnterPinLabel;
		private ScanCodeTextBox InsertSmartcardPage_enterPinTextBox;
		private System.Windows.Forms.Label EnterPinLabel;
		private System.Windows.Forms.PictureBox ErrorPic;
		private System.Windows.Forms.Label SmartcardSSOWinLogonLabel;
		private System.Windows.Forms.TextBox SmartcardSSOWinLogonTextBox;
		private System.Windows.Forms.CheckBox SmartcardSSOCheckBox;
		private System.Windows.Forms.Label HDPasswordLabel;
		private System.Windows.Forms.Label NoCardOrFormatLabel;
		private System.Windows.Forms.Label SmartcardSSOHelpLabel;
		private System.Windows.Forms.Label enrollInstallLabel;
		private System.Windows.Forms.Label selectUserPage_passwordLabel;
		private System.Windows.Forms.TextBox selectUserPage_passwordTextBox;
		private System.Windows.Forms.Label AdSysPasswordLabel;
		private System.Windows.Forms.GroupBox SmartcardSSOGroupBox;

		#region Windows Form Designer generated code

		/// <summary>
		/// Designer-built layout. The AddRange order of the pages is the default flow, which the
		/// constructor then trims and reorders; most properties come from the form's resource file
		/// through ApplyResources.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrebootWizardForm));
			this.wizardControl = new Crownwood.DotNetMagic.Controls.WizardControl();
			this.CreateAdminPasswordPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.CreatePasswordLabel = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.createAdminPassword_reenterPasswordTextBox = new ScanCodeTextBox();
			this.createAdminPassword_enterPasswordTextBox = new ScanCodeTextBox();
			this.EnterPasswordsPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.EnterPasswordLabel = new System.Windows.Forms.Label();
			this.HDPasswordLabel = new System.Windows.Forms.Label();
			this.AdSysPasswordLabel = new System.Windows.Forms.Label();
			this.enterPasswordsPage_HardDiskPasswordTextBox = new ScanCodeTextBox();
			this.enterPasswordsPage_AdminPasswordTextBox = new ScanCodeTextBox();
			this.SelectUserPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.selectUserPage_passwordLabel = new System.Windows.Forms.Label();
			this.selectUserPage_passwordTextBox = new System.Windows.Forms.TextBox();
			this.selectUserPage_selectButton = new System.Windows.Forms.Button();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.selectUserPage_domainTextBox = new System.Windows.Forms.TextBox();
			this.selectUserPage_userNameTextBox = new System.Windows.Forms.TextBox();
			this.EnrollmentTypeSelectionPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.EnrollFingerprintRadioButton = new System.Windows.Forms.RadioButton();
			this.EnrollSmartcardRadioButton = new System.Windows.Forms.RadioButton();
			this.InsertSmartcardPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.NoCardOrFormatLabel = new System.Windows.Forms.Label();
			this.InsertSmartcardLabel = new System.Windows.Forms.Label();
			this.InsertSmartcardPage_reenterPinTextBox = new ScanCodeTextBox();
			this.ReEnterPinLabel = new System.Windows.Forms.Label();
			this.InsertSmartcardPage_enterPinTextBox = new ScanCodeTextBox();
			this.EnterPinLabel = new System.Windows.Forms.Label();
			this.SmartcardSSOPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.SmartcardSSOCheckBox = new System.Windows.Forms.CheckBox();
			this.SmartcardSSOLabel = new System.Windows.Forms.Label();
			this.SmartcardSSOGroupBox = new System.Windows.Forms.GroupBox();
			this.SmartcardSSOHelpLabel = new System.Windows.Forms.Label();
			this.SmartcardSSOWinLogonTextBox = new System.Windows.Forms.TextBox();
			this.SmartcardSSOWinLogonLabel = new System.Windows.Forms.Label();
			this.EnrollInstallPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.enrollInstallLabel = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.EnrollmentStatusPage = new Crownwood.DotNetMagic.Controls.WizardPage();
			this.ErrorPic = new System.Windows.Forms.PictureBox();
			this.label10 = new System.Windows.Forms.Label();
			this.CreateAdminPasswordPage.SuspendLayout();
			this.EnterPasswordsPage.SuspendLayout();
			this.SelectUserPage.SuspendLayout();
			this.EnrollmentTypeSelectionPage.SuspendLayout();
			this.InsertSmartcardPage.SuspendLayout();
			this.SmartcardSSOPage.SuspendLayout();
			this.SmartcardSSOGroupBox.SuspendLayout();
			this.EnrollInstallPage.SuspendLayout();
			this.EnrollmentStatusPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ErrorPic)).BeginInit();
			this.SuspendLayout();
			// 
			// wizardControl
			// 
			this.wizardControl.AccessibleDescription = null;
			this.wizardControl.AccessibleName = null;
			resources.ApplyResources(this.wizardControl, "wizardControl");
			this.wizardControl.Font = null;
			this.wizardControl.HeaderPanel.AccessibleDescription = null;
			this.wizardControl.HeaderPanel.AccessibleName = null;
			this.wizardControl.HeaderPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("wizardControl.HeaderPanel.Anchor")));
			this.wizardControl.HeaderPanel.AutoScroll = ((bool)(resources.GetObject("wizardControl.HeaderPanel.AutoScroll")));
			this.wizardControl.HeaderPanel.AutoSize = ((bool)(resources.GetObject("wizardControl.HeaderPanel.AutoSize")));
			this.wizardControl.HeaderPanel.AutoSizeMode = ((System.Windows.Forms.AutoSizeMode)(resources.GetObject("wizardControl.HeaderPanel.AutoSizeMode")));
			this.wizardControl.HeaderPanel.BackColor = System.Drawing.SystemColors.Window;
			this.wizardControl.HeaderPanel.BackgroundImage = null;
			this.wizardControl.HeaderPanel.BackgroundImageLayout = ((System.Windows.Forms.ImageLayout)(resources.GetObject("wizardControl.HeaderPanel.BackgroundImageLayout")));
			this.wizardControl.HeaderPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("wizardControl.HeaderPanel.Dock")));
			this.wizardControl.HeaderPanel.Font = null;
			this.wizardControl.HeaderPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("wizardControl.HeaderPanel.ImeMode")));
			this.wizardControl.HeaderPanel.Location = ((System.Drawing.Point)(resources.GetObject("wizardControl.HeaderPanel.Location")));
			this.wizardControl.HeaderPanel.Name = "_panelTop";
			this.wizardControl.HeaderPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("wizardControl.HeaderPanel.RightToLeft")));
			this.wizardControl.HeaderPanel.Size = ((System.Drawing.Size)(resources.GetObject("wizardControl.HeaderPanel.Size")));
			this.wizardControl.HeaderPanel.TabIndex = ((int)(resources.GetObject("wizardControl.HeaderPanel.TabIndex")));
			this.wizardControl.HeaderPanel.Visible = ((bool)(resources.GetObject("wizardControl.HeaderPanel.Visible")));
			this.wizardControl.Name = "wizardControl";
			this.wizardControl.Profile = Profiles.Controller;
			this.wizardControl.SelectedIndex = 0;
			this.wizardControl.TrailerPanel.AccessibleDescription = null;
			this.wizardControl.TrailerPanel.AccessibleName = null;
			this.wizardControl.TrailerPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("wizardControl.TrailerPanel.Anchor")));
			this.wizardControl.TrailerPanel.AutoScroll = ((bool)(resources.GetObject("wizardControl.TrailerPanel.AutoScroll")));
			this.wizardControl.TrailerPanel.AutoSize = ((bool)(resources.GetObject("wizardControl.TrailerPanel.AutoSize")));
			this.wizardControl.TrailerPanel.AutoSizeMode = ((System.Windows.Forms.AutoSizeMode)(resources.GetObject("wizardControl.TrailerPanel.AutoSizeMode")));
			this.wizardControl.TrailerPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("wizardControl.TrailerPanel.BackgroundImage")));
			this.wizardControl.TrailerPanel.BackgroundImageLayout = ((System.Windows.Forms.ImageLayout)(resources.GetObject("wizardControl.TrailerPanel.BackgroundImageLayout")));
			this.wizardControl.TrailerPanel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("wizardControl.TrailerPanel.Dock")));
			this.wizardControl.TrailerPanel.Font = null;
			this.wizardControl.TrailerPanel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("wizardControl.TrailerPanel.ImeMode")));
			this.wizardControl.TrailerPanel.Location = ((System.Drawing.Point)(resources.GetObject("wizardControl.TrailerPanel.Location")));
			this.wizardControl.TrailerPanel.Name = "_panelBottom";
			this.wizardControl.TrailerPanel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("wizardControl.TrailerPanel.RightToLeft")));
			this.wizardControl.TrailerPanel.Size = ((System.Drawing.Size)(resources.GetObject("wizardControl.TrailerPanel.Size")));
			this.wizardControl.TrailerPanel.TabIndex = ((int)(resources.GetObject("wizardControl.TrailerPanel.TabIndex")));
			this.wizardControl.WizardPages.AddRange(new Crownwood.DotNetMagic.Controls.WizardPage[] {
																									   this.CreateAdminPasswordPage,
																									   this.EnterPasswordsPage,
																									   this.SelectUserPage,
																									   this.EnrollmentTypeSelectionPage,
																									   this.InsertSmartcardPage,
																									   this.SmartcardSSOPage,
																									   this.EnrollInstallPage,
																									   this.EnrollmentStatusPage});
			this.wizardControl.Load += new System.EventHandler(this.wizardControl_Load);
			this.wizardControl.CancelClick += new System.EventHandler(this.wizardControl_CancelClick);
			this.wizardControl.NextClick += new System.ComponentModel.CancelEventHandler(this.wizardControl_NextClick);
			// 
			// CreateAdminPasswordPage
			// 
			this.CreateAdminPasswordPage.AccessibleDescription = null;
			this.CreateAdminPasswordPage.AccessibleName = null;
			resources.ApplyResources(this.CreateAdminPasswordPage, "CreateAdminPasswordPage");
			this.CreateAdminPasswordPage.BackgroundImage = null;
			this.CreateAdminPasswordPage.Controls.Add(this.CreatePasswordLabel);
			this.CreateAdminPasswordPage.Controls.Add(this.label4);
			this.CreateAdminPasswordPage.Controls.Add(this.label3);
			this.CreateAdminPasswordPage.Controls.Add(this.createAdminPassword_reenterPasswordTextBox);
			this.CreateAdminPasswordPage.Controls.Add(this.createAdminPassword_enterPasswordTextBox);
			this.CreateAdminPasswordPage.Font = null;
			this.CreateAdminPasswordPage.FullPage = false;
			this.CreateAdminPasswordPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.CreateAdminPasswordPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.CreateAdminPasswordPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.CreateAdminPasswordPage.Name = "CreateAdminPasswordPage";
			this.CreateAdminPasswordPage.SelectBackColor = System.Drawing.Color.Empty;
			this.CreateAdminPasswordPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.CreateAdminPasswordPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// CreatePasswordLabel
			// 
			this.CreatePasswordLabel.AccessibleDescription = null;
			this.CreatePasswordLabel.AccessibleName = null;
			resources.ApplyResources(this.CreatePasswordLabel, "CreatePasswordLabel");
			this.CreatePasswordLabel.Font = null;
			this.CreatePasswordLabel.Name = "CreatePasswordLabel";
			// 
			// label4
			// 
			this.label4.AccessibleDescription = null;
			this.label4.AccessibleName = null;
			resources.ApplyResources(this.label4, "label4");
			this.label4.Font = null;
			this.label4.Name = "label4";
			// 
			// label3
			// 
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Font = null;
			this.label3.Name = "label3";
			// 
			// createAdminPassword_reenterPasswordTextBox
			// 
			this.createAdminPassword_reenterPasswordTextBox.AccessibleDescription = null;
			this.createAdminPassword_reenterPasswordTextBox.AccessibleName = null;
			resources.ApplyResources(this.createAdminPassword_reenterPasswordTextBox, "createAdminPassword_reenterPasswordTextBox");
			this.createAdminPassword_reenterPasswordTextBox.BackgroundImage = null;
			this.createAdminPassword_reenterPasswordTextBox.Font = null;
			this.createAdminPassword_reenterPasswordTextBox.Name = "createAdminPassword_reenterPasswordTextBox";
			this.createAdminPassword_reenterPasswordTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.createAdminPassword_reenterPasswordTextBox.TextChanged += new System.EventHandler(this.createAdminPassword_PasswordTextBox_TextChanged);
			// 
			// createAdminPassword_enterPasswordTextBox
			// 
			this.createAdminPassword_enterPasswordTextBox.AccessibleDescription = null;
			this.createAdminPassword_enterPasswordTextBox.AccessibleName = null;
			resources.ApplyResources(this.createAdminPassword_enterPasswordTextBox, "createAdminPassword_enterPasswordTextBox");
			this.createAdminPassword_enterPasswordTextBox.BackgroundImage = null;
			this.createAdminPassword_enterPasswordTextBox.Font = null;
			this.createAdminPassword_enterPasswordTextBox.Name = "createAdminPassword_enterPasswordTextBox";
			this.createAdminPassword_enterPasswordTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.createAdminPassword_enterPasswordTextBox.TextChanged += new System.EventHandler(this.createAdminPassword_PasswordTextBox_TextChanged);
			// 
			// EnterPasswordsPage
			// 
			this.EnterPasswordsPage.AccessibleDescription = null;
			this.EnterPasswordsPage.AccessibleName = null;
			resources.ApplyResources(this.EnterPasswordsPage, "EnterPasswordsPage");
			this.EnterPasswordsPage.BackgroundImage = null;
			this.EnterPasswordsPage.Controls.Add(this.EnterPasswordLabel);
			this.EnterPasswordsPage.Controls.Add(this.HDPasswordLabel);
			this.EnterPasswordsPage.Controls.Add(this.AdSysPasswordLabel);
			this.EnterPasswordsPage.Controls.Add(this.enterPasswordsPage_HardDiskPasswordTextBox);
			this.EnterPasswordsPage.Controls.Add(this.enterPasswordsPage_AdminPasswordTextBox);
			this.EnterPasswordsPage.Font = null;
			this.EnterPasswordsPage.FullPage = false;
			this.EnterPasswordsPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.EnterPasswordsPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.EnterPasswordsPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.EnterPasswordsPage.Name = "EnterPasswordsPage";
			this.EnterPasswordsPage.SelectBackColor = System.Drawing.Color.Empty;
			this.EnterPasswordsPage.Selected = false;
			this.EnterPasswordsPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.EnterPasswordsPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// EnterPasswordLabel
			// 
			this.EnterPasswordLabel.AccessibleDescription = null;
			this.EnterPasswordLabel.AccessibleName = null;
			resources.ApplyResources(this.EnterPasswordLabel, "EnterPasswordLabel");
			this.EnterPasswordLabel.Font = null;
			this.EnterPasswordLabel.Name = "EnterPasswordLabel";
			// 
			// HDPasswordLabel
			// 
			this.HDPasswordLabel.AccessibleDescription = null;
			this.HDPasswordLabel.AccessibleName = null;
			resources.ApplyResources(this.HDPasswordLabel, "HDPasswordLabel");
			this.HDPasswordLabel.Font = null;
			this.HDPasswordLabel.Name = "HDPasswordLabel";
			// 
			// AdSysPasswordLabel
			// 
			this.AdSysPasswordLabel.AccessibleDescription = null;
			this.AdSysPasswordLabel.AccessibleName = null;
			resources.ApplyResources(this.AdSysPasswordLabel, "AdSysPasswordLabel");
			this.AdSysPasswordLabel.Font = null;
			this.AdSysPasswordLabel.Name = "AdSysPasswordLabel";
			// 
			// enterPasswordsPage_HardDiskPasswordTextBox
			// 
			this.enterPasswordsPage_HardDiskPasswordTextBox.AccessibleDescription = null;
			this.enterPasswordsPage_HardDiskPasswordTextBox.AccessibleName = null;
			resources.ApplyResources(this.enterPasswordsPage_HardDiskPasswordTextBox, "enterPasswordsPage_HardDiskPasswordTextBox");
			this.enterPasswordsPage_HardDiskPasswordTextBox.BackgroundImage = null;
			this.enterPasswordsPage_HardDiskPasswordTextBox.Font = null;
			this.enterPasswordsPage_HardDiskPasswordTextBox.Name = "enterPasswordsPage_HardDiskPasswordTextBox";
			this.enterPasswordsPage_HardDiskPasswordTextBox.TextChanged += new System.EventHandler(this.enterPasswordsPage_HardDiskPasswordTextBox_TextChanged);
			// 
			// enterPasswordsPage_AdminPasswordTextBox
			// 
			this.enterPasswordsPage_AdminPasswordTextBox.AccessibleDescription = null;
			this.enterPasswordsPage_AdminPasswordTextBox.AccessibleName = null;
			resources.ApplyResources(this.enterPasswordsPage_AdminPasswordTextBox, "enterPasswordsPage_AdminPasswordTextBox");
			this.enterPasswordsPage_AdminPasswordTextBox.BackgroundImage = null;
			this.enterPasswordsPage_AdminPasswordTextBox.Font = null;
			this.enterPasswordsPage_AdminPasswordTextBox.Name = "enterPasswordsPage_AdminPasswordTextBox";
			this.enterPasswordsPage_AdminPasswordTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.enterPasswordsPage_AdminPasswordTextBox.TextChanged += new System.EventHandler(this.enterPasswordsPage_AdminPasswordTextBox_TextChanged);
			// 
			// SelectUserPage
			// 
			this.SelectUserPage.AccessibleDescription = null;
			this.SelectUserPage.AccessibleName = null;
			resources.ApplyResources(this.SelectUserPage, "SelectUserPage");
			this.SelectUserPage.BackgroundImage = null;
			this.SelectUserPage.Controls.Add(this.selectUserPage_passwordLabel);
			this.SelectUserPage.Controls.Add(this.selectUserPage_passwordTextBox);
			this.SelectUserPage.Controls.Add(this.selectUserPage_selectButton);
			this.SelectUserPage.Controls.Add(this.label12);
			this.SelectUserPage.Controls.Add(this.label11);
			this.SelectUserPage.Controls.Add(this.selectUserPage_domainTextBox);
			this.SelectUserPage.Controls.Add(this.selectUserPage_userNameTextBox);
			this.SelectUserPage.Font = null;
			this.SelectUserPage.FullPage = false;
			this.SelectUserPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.SelectUserPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.SelectUserPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.SelectUserPage.Name = "SelectUserPage";
			this.SelectUserPage.SelectBackColor = System.Drawing.Color.Empty;
			this.SelectUserPage.Selected = false;
			this.SelectUserPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.SelectUserPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// selectUserPage_passwordLabel
			// 
			this.selectUserPage_passwordLabel.AccessibleDescription = null;
			this.selectUserPage_passwordLabel.AccessibleName = null;
			resources.ApplyResources(this.selectUserPage_passwordLabel, "selectUserPage_passwordLabel");
			this.selectUserPage_passwordLabel.Font = null;
			this.selectUserPage_passwordLabel.Name = "selectUserPage_passwordLabel";
			// 
			// selectUserPage_passwordTextBox
			// 
			this.selectUserPage_passwordTextBox.AccessibleDescription = null;
			this.selectUserPage_passwordTextBox.AccessibleName = null;
			resources.ApplyResources(this.selectUserPage_passwordTextBox, "selectUserPage_passwordTextBox");
			this.selectUserPage_passwordTextBox.BackgroundImage = null;
			this.selectUserPage_passwordTextBox.Font = null;
			this.selectUserPage_passwordTextBox.Name = "selectUserPage_passwordTextBox";
			this.selectUserPage_passwordTextBox.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.selectUserPage_passwordTextBox_PreviewKeyDown);
			// 
			// selectUserPage_selectButton
			// 
			this.selectUserPage_selectButton.AccessibleDescription = null;
			this.selectUserPage_selectButton.AccessibleName = null;
			resources.ApplyResources(this.selectUserPage_selectButton, "selectUserPage_selectButton");
			this.selectUserPage_selectButton.BackgroundImage = null;
			this.selectUserPage_selectButton.Font = null;
			this.selectUserPage_selectButton.Name = "selectUserPage_selectButton";
			this.selectUserPage_selectButton.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.selectUserPage_selectButton.Click += new System.EventHandler(this.selectUserPage_selectButton_Click);
			// 
			// label12
			// 
			this.label12.AccessibleDescription = null;
			this.label12.AccessibleName = null;
			resources.ApplyResources(this.label12, "label12");
			this.label12.Font = null;
			this.label12.Name = "label12";
			// 
			// label11
			// 
			this.label11.AccessibleDescription = null;
			this.label11.AccessibleName = null;
			resources.ApplyResources(this.label11, "label11");
			this.label11.Font = null;
			this.label11.Name = "label11";
			// 
			// selectUserPage_domainTextBox
			// 
			this.selectUserPage_domainTextBox.AccessibleDescription = null;
			this.selectUserPage_domainTextBox.AccessibleName = null;
			resources.ApplyResources(this.selectUserPage_domainTextBox, "selectUserPage_domainTextBox");
			this.selectUserPage_domainTextBox.BackgroundImage = null;
			this.selectUserPage_domainTextBox.Font = null;
			this.selectUserPage_domainTextBox.Name = "selectUserPage_domainTextBox";
			this.selectUserPage_domainTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.selectUserPage_domainTextBox.TextChanged += new System.EventHandler(this.selectUserPage_domainTextBox_TextChanged);
			// 
			// selectUserPage_userNameTextBox
			// 
			this.selectUserPage_userNameTextBox.AccessibleDescription = null;
			this.selectUserPage_userNameTextBox.AccessibleName = null;
			resources.ApplyResources(this.selectUserPage_userNameTextBox, "selectUserPage_userNameTextBox");
			this.selectUserPage_userNameTextBox.BackgroundImage = null;
			this.selectUserPage_userNameTextBox.Font = null;
			this.selectUserPage_userNameTextBox.Name = "selectUserPage_userNameTextBox";
			this.selectUserPage_userNameTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.selectUserPage_userNameTextBox.TextChanged += new System.EventHandler(this.selectUserPage_userNameTextBox_TextChanged);
			// 
			// EnrollmentTypeSelectionPage
			// 
			this.EnrollmentTypeSelectionPage.AccessibleDescription = null;
			this.EnrollmentTypeSelectionPage.AccessibleName = null;
			resources.ApplyResources(this.EnrollmentTypeSelectionPage, "EnrollmentTypeSelectionPage");
			this.EnrollmentTypeSelectionPage.BackgroundImage = null;
			this.EnrollmentTypeSelectionPage.Controls.Add(this.EnrollFingerprintRadioButton);
			this.EnrollmentTypeSelectionPage.Controls.Add(this.EnrollSmartcardRadioButton);
			this.EnrollmentTypeSelectionPage.Font = null;
			this.EnrollmentTypeSelectionPage.FullPage = false;
			this.EnrollmentTypeSelectionPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.EnrollmentTypeSelectionPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.EnrollmentTypeSelectionPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.EnrollmentTypeSelectionPage.Name = "EnrollmentTypeSelectionPage";
			this.EnrollmentTypeSelectionPage.SelectBackColor = System.Drawing.Color.Empty;
			this.EnrollmentTypeSelectionPage.Selected = false;
			this.EnrollmentTypeSelectionPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.EnrollmentTypeSelectionPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// EnrollFingerprintRadioButton
			// 
			this.EnrollFingerprintRadioButton.AccessibleDescription = null;
			this.EnrollFingerprintRadioButton.AccessibleName = null;
			resources.ApplyResources(this.EnrollFingerprintRadioButton, "EnrollFingerprintRadioButton");
			this.EnrollFingerprintRadioButton.BackgroundImage = null;
			this.EnrollFingerprintRadioButton.Font = null;
			this.EnrollFingerprintRadioButton.Name = "EnrollFingerprintRadioButton";
			this.EnrollFingerprintRadioButton.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.EnrollFingerprintRadioButton.CheckedChanged += new System.EventHandler(this.EnrollFingerprintRadioButton_CheckedChanged);
			// 
			// EnrollSmartcardRadioButton
			// 
			this.EnrollSmartcardRadioButton.AccessibleDescription = null;
			this.EnrollSmartcardRadioButton.AccessibleName = null;
			resources.ApplyResources(this.EnrollSmartcardRadioButton, "EnrollSmartcardRadioButton");
			this.EnrollSmartcardRadioButton.BackgroundImage = null;
			this.EnrollSmartcardRadioButton.Font = null;
			this.EnrollSmartcardRadioButton.Name = "EnrollSmartcardRadioButton";
			this.EnrollSmartcardRadioButton.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.EnrollSmartcardRadioButton.CheckedChanged += new System.EventHandler(this.EnrollSmartcardRadioButton_CheckedChanged);
			// 
			// InsertSmartcardPage
			// 
			this.InsertSmartcardPage.AccessibleDescription = null;
			this.InsertSmartcardPage.AccessibleName = null;
			resources.ApplyResources(this.InsertSmartcardPage, "InsertSmartcardPage");
			this.InsertSmartcardPage.BackgroundImage = null;
			this.InsertSmartcardPage.Controls.Add(this.NoCardOrFormatLabel);
			this.InsertSmartcardPage.Controls.Add(this.InsertSmartcardLabel);
			this.InsertSmartcardPage.Controls.Add(this.InsertSmartcardPage_reenterPinTextBox);
			this.InsertSmartcardPage.Controls.Add(this.ReEnterPinLabel);
			this.InsertSmartcardPage.Controls.Add(this.InsertSmartcardPage_enterPinTextBox);
			this.InsertSmartcardPage.Controls.Add(this.EnterPinLabel);
			this.InsertSmartcardPage.Font = null;
			this.InsertSmartcardPage.FullPage = false;
			this.InsertSmartcardPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.InsertSmartcardPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.InsertSmartcardPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.InsertSmartcardPage.Name = "InsertSmartcardPage";
			this.InsertSmartcardPage.SelectBackColor = System.Drawing.Color.Empty;
			this.InsertSmartcardPage.Selected = false;
			this.InsertSmartcardPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.InsertSmartcardPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// NoCardOrFormatLabel
			// 
			this.NoCardOrFormatLabel.AccessibleDescription = null;
			this.NoCardOrFormatLabel.AccessibleName = null;
			resources.ApplyResources(this.NoCardOrFormatLabel, "NoCardOrFormatLabel");
			this.NoCardOrFormatLabel.Font = null;
			this.NoCardOrFormatLabel.Name = "NoCardOrFormatLabel";
			// 
			// InsertSmartcardLabel
			// 
			this.InsertSmartcardLabel.AccessibleDescription = null;
			this.InsertSmartcardLabel.AccessibleName = null;
			resources.ApplyResources(this.InsertSmartcardLabel, "InsertSmartcardLabel");
			this.InsertSmartcardLabel.Font = null;
			this.InsertSmartcardLabel.Name = "InsertSmartcardLabel";
			// 
			// InsertSmartcardPage_reenterPinTextBox
			// 
			this.InsertSmartcardPage_reenterPinTextBox.AccessibleDescription = null;
			this.InsertSmartcardPage_reenterPinTextBox.AccessibleName = null;
			resources.ApplyResources(this.InsertSmartcardPage_reenterPinTextBox, "InsertSmartcardPage_reenterPinTextBox");
			this.InsertSmartcardPage_reenterPinTextBox.BackgroundImage = null;
			this.InsertSmartcardPage_reenterPinTextBox.Font = null;
			this.InsertSmartcardPage_reenterPinTextBox.Name = "InsertSmartcardPage_reenterPinTextBox";
			this.InsertSmartcardPage_reenterPinTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.InsertSmartcardPage_reenterPinTextBox.TextChanged += new System.EventHandler(this.InsertSmartcardPage_PinTextBox_TextChanged);
			// 
			// ReEnterPinLabel
			// 
			this.ReEnterPinLabel.AccessibleDescription = null;
			this.ReEnterPinLabel.AccessibleName = null;
			resources.ApplyResources(this.ReEnterPinLabel, "ReEnterPinLabel");
			this.ReEnterPinLabel.Font = null;
			this.ReEnterPinLabel.Name = "ReEnterPinLabel";
			// 
			// InsertSmartcardPage_enterPinTextBox
			// 
			this.InsertSmartcardPage_enterPinTextBox.AccessibleDescription = null;
			this.InsertSmartcardPage_enterPinTextBox.AccessibleName = null;
			resources.ApplyResources(this.InsertSmartcardPage_enterPinTextBox, "InsertSmartcardPage_enterPinTextBox");
			this.InsertSmartcardPage_enterPinTextBox.BackgroundImage = null;
			this.InsertSmartcardPage_enterPinTextBox.Font = null;
			this.InsertSmartcardPage_enterPinTextBox.Name = "InsertSmartcardPage_enterPinTextBox";
			this.InsertSmartcardPage_enterPinTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			this.InsertSmartcardPage_enterPinTextBox.TextChanged += new System.EventHandler(this.InsertSmartcardPage_PinTextBox_TextChanged);
			// 
			// EnterPinLabel
			// 
			this.EnterPinLabel.AccessibleDescription = null;
			this.EnterPinLabel.AccessibleName = null;
			resources.ApplyResources(this.EnterPinLabel, "EnterPinLabel");
			this.EnterPinLabel.Font = null;
			this.EnterPinLabel.Name = "EnterPinLabel";
			// 
			// SmartcardSSOPage
			// 
			this.SmartcardSSOPage.AccessibleDescription = null;
			this.SmartcardSSOPage.AccessibleName = null;
			resources.ApplyResources(this.SmartcardSSOPage, "SmartcardSSOPage");
			this.SmartcardSSOPage.BackgroundImage = null;
			this.SmartcardSSOPage.Controls.Add(this.SmartcardSSOCheckBox);
			this.SmartcardSSOPage.Controls.Add(this.SmartcardSSOLabel);
			this.SmartcardSSOPage.Controls.Add(this.SmartcardSSOGroupBox);
			this.SmartcardSSOPage.Font = null;
			this.SmartcardSSOPage.FullPage = false;
			this.SmartcardSSOPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.SmartcardSSOPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.SmartcardSSOPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.SmartcardSSOPage.Name = "SmartcardSSOPage";
			this.SmartcardSSOPage.SelectBackColor = System.Drawing.Color.Empty;
			this.SmartcardSSOPage.Selected = false;
			this.SmartcardSSOPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.SmartcardSSOPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// SmartcardSSOCheckBox
			// 
			this.SmartcardSSOCheckBox.AccessibleDescription = null;
			this.SmartcardSSOCheckBox.AccessibleName = null;
			resources.ApplyResources(this.SmartcardSSOCheckBox, "SmartcardSSOCheckBox");
			this.SmartcardSSOCheckBox.BackgroundImage = null;
			this.SmartcardSSOCheckBox.Font = null;
			this.SmartcardSSOCheckBox.Name = "SmartcardSSOCheckBox";
			this.SmartcardSSOCheckBox.CheckedChanged += new System.EventHandler(this.SmartcardSSOCheckBox_CheckedChanged);
			// 
			// SmartcardSSOLabel
			// 
			this.SmartcardSSOLabel.AccessibleDescription = null;
			this.SmartcardSSOLabel.AccessibleName = null;
			resources.ApplyResources(this.SmartcardSSOLabel, "SmartcardSSOLabel");
			this.SmartcardSSOLabel.Font = null;
			this.SmartcardSSOLabel.Name = "SmartcardSSOLabel";
			// 
			// SmartcardSSOGroupBox
			// 
			this.SmartcardSSOGroupBox.AccessibleDescription = null;
			this.SmartcardSSOGroupBox.AccessibleName = null;
			resources.ApplyResources(this.SmartcardSSOGroupBox, "SmartcardSSOGroupBox");
			this.SmartcardSSOGroupBox.BackgroundImage = null;
			this.SmartcardSSOGroupBox.Controls.Add(this.SmartcardSSOHelpLabel);
			this.SmartcardSSOGroupBox.Controls.Add(this.SmartcardSSOWinLogonTextBox);
			this.SmartcardSSOGroupBox.Controls.Add(this.SmartcardSSOWinLogonLabel);
			this.SmartcardSSOGroupBox.Font = null;
			this.SmartcardSSOGroupBox.Name = "SmartcardSSOGroupBox";
			this.SmartcardSSOGroupBox.TabStop = false;
			// 
			// SmartcardSSOHelpLabel
			// 
			this.SmartcardSSOHelpLabel.AccessibleDescription = null;
			this.SmartcardSSOHelpLabel.AccessibleName = null;
			resources.ApplyResources(this.SmartcardSSOHelpLabel, "SmartcardSSOHelpLabel");
			this.SmartcardSSOHelpLabel.Font = null;
			this.SmartcardSSOHelpLabel.Name = "SmartcardSSOHelpLabel";
			// 
			// SmartcardSSOWinLogonTextBox
			// 
			this.SmartcardSSOWinLogonTextBox.AccessibleDescription = null;
			this.SmartcardSSOWinLogonTextBox.AccessibleName = null;
			resources.ApplyResources(this.SmartcardSSOWinLogonTextBox, "SmartcardSSOWinLogonTextBox");
			this.SmartcardSSOWinLogonTextBox.BackgroundImage = null;
			this.SmartcardSSOWinLogonTextBox.Font = null;
			this.SmartcardSSOWinLogonTextBox.Name = "SmartcardSSOWinLogonTextBox";
			this.SmartcardSSOWinLogonTextBox.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.controlHelpRequested);
			// 
			// SmartcardSSOWinLogonLabel
			// 
			this.SmartcardSSOWinLogonLabel.AccessibleDescription = null;
			this.SmartcardSSOWinLogonLabel.AccessibleName = null;
			resources.ApplyResources(this.SmartcardSSOWinLogonLabel, "SmartcardSSOWinLogonLabel");
			this.SmartcardSSOWinLogonLabel.Font = null;
			this.SmartcardSSOWinLogonLabel.Name = "SmartcardSSOWinLogonLabel";
			// 
			// EnrollInstallPage
			// 
			this.EnrollInstallPage.AccessibleDescription = null;
			this.EnrollInstallPage.AccessibleName = null;
			resources.ApplyResources(this.EnrollInstallPage, "EnrollInstallPage");
			this.EnrollInstallPage.BackgroundImage = null;
			this.EnrollInstallPage.Controls.Add(this.enrollInstallLabel);
			this.EnrollInstallPage.Controls.Add(this.progressBar1);
			this.EnrollInstallPage.Font = null;
			this.EnrollInstallPage.FullPage = false;
			this.EnrollInstallPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.EnrollInstallPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.EnrollInstallPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.EnrollInstallPage.Name = "EnrollInstallPage";
			this.EnrollInstallPage.SelectBackColor = System.Drawing.Color.Empty;
			this.EnrollInstallPage.Selected = false;
			this.EnrollInstallPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.EnrollInstallPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// enrollInstallLabel
			// 
			this.enrollInstallLabel.AccessibleDescription = null;
			this.enrollInstallLabel.AccessibleName = null;
			resources.ApplyResources(this.enrollInstallLabel, "enrollInstallLabel");
			this.enrollInstallLabel.Font = null;
			this.enrollInstallLabel.Name = "enrollInstallLabel";
			// 
			// progressBar1
			// 
			this.progressBar1.AccessibleDescription = null;
			this.progressBar1.AccessibleName = null;
			resources.ApplyResources(this.progressBar1, "progressBar1");
			this.progressBar1.BackgroundImage = null;
			this.progressBar1.Font = null;
			this.progressBar1.Name = "progressBar1";
			// 
			// EnrollmentStatusPage
			// 
			this.EnrollmentStatusPage.AccessibleDescription = null;
			this.EnrollmentStatusPage.AccessibleName = null;
			resources.ApplyResources(this.EnrollmentStatusPage, "EnrollmentStatusPage");
			this.EnrollmentStatusPage.BackgroundImage = null;
			this.EnrollmentStatusPage.Controls.Add(this.ErrorPic);
			this.EnrollmentStatusPage.Controls.Add(this.label10);
			this.EnrollmentStatusPage.Font = null;
			this.EnrollmentStatusPage.FullPage = false;
			this.EnrollmentStatusPage.InactiveBackColor = System.Drawing.Color.Empty;
			this.EnrollmentStatusPage.InactiveTextBackColor = System.Drawing.Color.Empty;
			this.EnrollmentStatusPage.InactiveTextColor = System.Drawing.Color.Empty;
			this.EnrollmentStatusPage.Name = "EnrollmentStatusPage";
			this.EnrollmentStatusPage.SelectBackColor = System.Drawing.Color.Empty;
			this.EnrollmentStatusPage.Selected = false;
			this.EnrollmentStatusPage.SelectTextBackColor = System.Drawing.Color.Empty;
			this.EnrollmentStatusPage.SelectTextColor = System.Drawing.Color.Empty;
			// 
			// ErrorPic
			// 
			this.ErrorPic.AccessibleDescription = null;
			this.ErrorPic.AccessibleName = null;
			resources.ApplyResources(this.ErrorPic, "ErrorPic");
			this.ErrorPic.BackgroundImage = null;
			this.ErrorPic.Font = null;
			this.ErrorPic.ImageLocation = null;
			this.ErrorPic.Name = "ErrorPic";
			this.ErrorPic.TabStop = false;
			// 
			// label10
			// 
			this.label10.AccessibleDescription = null;
			this.label10.AccessibleName = null;
			resources.ApplyResources(this.label10, "label10");
			this.label10.Font = null;
			this.label10.Name = "label10";
			// 
			// PrebootWizardForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackgroundImage = null;
			this.Controls.Add(this.wizardControl);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrebootWizardForm";
			this.InputLanguageChanged += new System.Windows.Forms.InputLanguageChangedEventHandler(this.PrebootWizardForm_InputLanguageChanged);
			this.Closed += new System.EventHandler(this.PrebootWizardForm_Closed);
			this.Activated += new System.EventHandler(this.PrebootWizardForm_Activated);
			this.Load += new System.EventHandler(this.PrebootWizardForm_Load);
			this.CreateAdminPasswordPage.ResumeLayout(false);
			this.CreateAdminPasswordPage.PerformLayout();
			this.EnterPasswordsPage.ResumeLayout(false);
			this.EnterPasswordsPage.PerformLayout();
			this.SelectUserPage.ResumeLayout(false);
			this.SelectUserPage.PerformLayout();
			this.EnrollmentTypeSelectionPage.ResumeLayout(false);
			this.InsertSmartcardPage.ResumeLayout(false);
			this.InsertSmartcardPage.PerformLayout();
			this.SmartcardSSOPage.ResumeLayout(false);
			this.SmartcardSSOGroupBox.ResumeLayout(false);
			this.SmartcardSSOGroupBox.PerformLayout();
			this.EnrollInstallPage.ResumeLayout(false);
			this.EnrollmentStatusPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ErrorPic)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		#region Private Methods  

		/// <summary>
		/// Runs on every page entry: Next is enabled first and the per-page method may then disable
		/// it. The install and status pages need no setup and fall through.
		/// </summary>
		private void wizardControl_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardPage wp, Crownwood.DotNetMagic.Controls.WizardControl wc)
		{
			wc.EnableNextButton = Status.Yes;
			pageIndex++;

			switch(wp.Name)
			{
				case "CreateAdminPasswordPage":
					this.CreateAdminPasswordPage_WizardPageEnter(wc);
					break;
				case "EnterPasswordsPage":
					this.EnterPasswordsPage_WizardPageEnter(wc);
					break;
				case "EnrollmentTypeSelectionPage":
					this.EnrollmentTypeSelectionPage_WizardPageEnter(wc);
					break;
				case "SelectUserPage":
					this.SelectUserPage_WizardPageEnter(wc);
					break;
				case "InsertSmartcardPage":
					this.InsertSmartcardPage_WizardPageEnter(wc);
					break;
				case "SmartcardSSOPage":
					this.SmartcardSSOPage_WizardPageEnter(wc);
					break;
				case "EnrollInstallPage":
					this.EnrollInstallPage_WizardPageEnter(wc);
					break;
				default:
					break;

			}
		}

		/// <summary>
		/// Both boxes empty count as a match here, so Next starts enabled; the TextChanged handler
		/// then also requires a non-empty entry.
		/// </summary>
		private void CreateAdminPasswordPage_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardControl wc)
		{

			this.ChangeLocaleToEnglish();

			if(createAdminPassword_enterPasswordTextBox.Text != createAdminPassword_reenterPasswordTextBox.Text)
			{
				wc.EnableNextButton = Status.No;
			}
			else
			{
				wc.EnableNextButton = Status.Yes;
			}

			// Admin set, admin required and no system password: the page relabels itself to ask
			// for the system password.
			if(pm.isPasswordSet(PasswordType.AdminPassword) && biosmanager.AdminRequiredForEnrollment && !pm.isPasswordSet(PasswordType.SystemPassword))
			{
				CreateAdminPasswordPage.SubTitle = Resource.strTitleCreateSystemPwd;
				CreatePasswordLabel.Text = Resource.strNoticeCreateSystemPwd;
			}
		}

		/// <summary>
		/// Labels follow which passwords exist; for example admin and system set, no disk password
		/// and admin not required gives a prompt that accepts either the admin or the system
		/// password.
		/// </summary>
		private void EnterPasswordsPage_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardControl wc)
		{
			this.ChangeLocaleToEnglish();
			enterPasswordsPage_AdminPasswordTextBox.Focus();

			if(passwordManager.isPasswordSet(PasswordType.AdminPassword))
			{
				if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
				{
					if(passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
					{
						if(biosmanager.AdminRequiredForEnrollment)
						{
							EnterPasswordLabel.Text = Resource.strEnterAdminAndHDDPwd;
							AdSysPasswordLabel.Text = Resource.strAdminPassword;
						}
						else
						{
							EnterPasswordLabel.Text = Resource.strEnterAdminOrSystemPwd;
							AdSysPasswordLabel.Text = Resource.strAdminOrSystemPwd;
						}
					}
					else
					{
						EnterPasswordsPage.SubTitle = Resource.strEnterPassword;
						if(biosmanager.AdminRequiredForEnrollment)
						{
							EnterPasswordLabel.Text = Resource.strEnterAdminPwd;
							AdSysPasswordLabel.Text = Resource.strAdminPassword;
						}
						else
						{
							EnterPasswordLabel.Text = Resource.strEnterAdminOrSystemPwd;
							AdSysPasswordLabel.Text = Resource.strAdminOrSystemPwd;
						}
					}
				}
				else if(!passwordManager.isPasswordSet(PasswordType.SystemPassword))
				{
					EnterPasswordLabel.Text = Resource.strEnterAdminAndHDDPwd;
					AdSysPasswordLabel.Text = Resource.strAdminPassword;
				}
			}
			else
			{
				if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
				{
					if(passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
					{
						EnterPasswordLabel.Text = Resource.strEnterSystemAndHDDPwd;
						AdSysPasswordLabel.Text = Resource.strSystemPassword;
					}
					else
					{
						EnterPasswordsPage.SubTitle = Resource.strEnterPassword;
						EnterPasswordLabel.Text = Resource.strEnterSystemPwd;
						AdSysPasswordLabel.Text = Resource.strSystemPassword;
					}
				}
			}
		}

		/// <summary>
		/// Next is allowed only once a radio button is checked. If the BIOS supports a single auth
		/// type, the other button is disabled and the supported one is checked, which also fires
		/// its CheckedChanged handler.
		/// </summary>
		private void EnrollmentTypeSelectionPage_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardControl wc)
		{
			this.ChangeLocaleToPrevious();

			if(EnrollFingerprintRadioButton.Checked || EnrollSmartcardRadioButton.Checked)
			{
				wc.EnableNextButton = Status.Yes;
			}
			else
			{
				wc.EnableNextButton = Status.No;
			}

			if(biosmanager.SupportedAuthType == AuthType.Smartcard)
			{
				EnrollFingerprintRadioButton.Enabled = false;
				EnrollFingerprintRadioButton.Checked = false;
				EnrollSmartcardRadioButton.Checked = true;
				type = "smartcard";
			}
			else if(biosmanager.SupportedAuthType == AuthType.Biometric)
			{
				EnrollSmartcardRadioButton.Enabled = false;
				EnrollSmartcardRadioButton.Checked = false;
				EnrollFingerprintRadioButton.Checked = true;
				type = "biometric";
			}
		}

		private Boolean IsSelectedUser_LogonUser()
		{
			string selectedUser = this.selectUserPage_domainTextBox.Text + @"\" + this.selectUserPage_userNameTextBox.Text;
			string logonUser = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
			return selectedUser == logonUser;
		}

		/// <summary>
		/// Back is disabled on this page and re-enabled in SelectUserPage_NextClick when it is
		/// left. Next needs both name and domain, and a password field appears when the chosen user
		/// is not the logged-on one.
		/// </summary>
		private void SelectUserPage_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardControl wc)
		{
			wc.EnableBackButton= Status.No;
			this.ChangeLocaleToPrevious();
			wc.EnableNextButton= Status.No;
			this.selectUserPage_selectButton.Focus();
			if(selectUserPage_userNameTextBox.Text != "" && selectUserPage_domainTextBox.Text != "")
			{
				wc.EnableNextButton = Status.Yes;
				wc.NextButton.Focus();
				if (!IsSelectedUser_LogonUser())
				{
					selectUserPage_passwordLabel.Visible = true;
					selectUserPage_passwordTextBox.Visible = true;
					selectUserPage_passwordTextBox.Enabled = true;
					if( selectUserPage_passwordTextBox.Text == "")
					{
						selectUserPage_passwordTextBox.Focus();
					}
				}
			}

		}

		/// <summary>
		/// All PIN controls start hidden with Next disabled. A card that has a PIN shows one box; a
		/// card without one shows two, with Next enabled only for a non-empty match. When
		/// IsTorritixCard is false, everything stays hidden.
		/// </summary>
		private void InsertSmartcardPage_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardControl wc)
		{
			this.ChangeLocaleToEnglish();
			NoCardOrFormatLabel.Visible = false;
			InsertSmartcardLabel.Text = "";
			InsertSmartcardPage_enterPinTextBox.Visible = false;
			InsertSmartcardPage_reenterPinTextBox.Visible = false;
			EnterPinLabel.Visible = false;
			ReEnterPinLabel.Visible = false;
			wc.EnableNextButton = Status.No;

			// The missing-card label is shown, but the card checks below still run.
			if(!cardmanager.CheckAndPromptForCard())
			{
				NoCardOrFormatLabel.Visible = true;
			}

			if(cardmanager.IsTorritixCard())
			{
				if(cardmanager.Applet.isPasswordSet( PasswordType.CardUserPin))
				{
					InsertSmartcardLabel.Text = Resource.strEnterPinLabel;
					InsertSmartcardPage_reenterPinTextBox.Visible =  false;
					ReEnterPinLabel.Visible = false;
					InsertSmartcardPage_enterPinTextBox.Visible =  true;
					EnterPinLabel.Visible = true;
					wc.EnableNextButton = Status.Yes;
				}
				else
				{
					if(InsertSmartcardPage_enterPinTextBox.Text == InsertSmartcardPage_reenterPinTextBox.Text && InsertSmartcardPage_enterPinTextBox.Text != "")
					{
						wc.EnableNextButton = Status.Yes;
					}
					else
					{
						wc.EnableNextButton = Status.No;
					}
					InsertSmartcardLabel.Text = Resource.strCreatePinLabel;
					InsertSmartcardPage_enterPinTextBox.Visible =  true;
					InsertSmartcardPage_reenterPinTextBox.Visible =  true;
					EnterPinLabel.Visible = true;
					ReEnterPinLabel.Visible = true;
				}
				
			}

			if (this.InsertSmartcardPage_enterPinTextBox.Enabled)
			{
				this.InsertSmartcardPage_enterPinTextBox.Focus();
			}

		}

		/// <summary>
		/// The check box is set back to checked on every entry, which also makes flagLogOn true. In
		/// PKI mode the text box takes a CA name shown in clear text, prefilled with the card's
		/// default CA when it has one; otherwise the help text asks for the Windows logon password.
		/// </summary>
		private void SmartcardSSOPage_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardControl wc)
		{
			string defaultCaName = null;
			this.ChangeLocaleToPrevious();
			SmartcardSSOCheckBox.Checked = true;
			SmartcardSSOCheckBox.Visible = true;
			SmartcardSSOWinLogonLabel.Visible = true;
			SmartcardSSOWinLogonTextBox.Visible = true;
			flagLogOn = true;
			if(cardmanager.isSCPKIEnabled)
			{
				SmartcardSSOWinLogonLabel.Text = Resource.strCAname;
				SmartcardSSOWinLogonTextBox.PasswordChar = '\0';
				defaultCaName = cardmanager.Applet.GetDefaultCaName();
				if(defaultCaName != null)
				{
					SmartcardSSOWinLogonTextBox.Text = defaultCaName;
				}
			} 
			else 
			{
				SmartcardSSOHelpLabel.Text = Resource.strSSOHelpLabelWinLogon;
			}

			wc.EnableNextButton = Status.Yes;
			wizardControl.NextButton.Focus();
		}

		/// <summary>
		/// Starts EnrollInstall on a worker with BeginInvoke and polls its wait handle every 100
		/// ms. Each tick copies the messenger to the controls under the lock, steps the bar and
		/// pumps messages, so the form keeps painting during enrollment.
		/// </summary>
		private void EnrollInstallPage_WizardPageEnter(Crownwood.DotNetMagic.Controls.WizardControl wc)
		{
			this.ChangeLocaleToEnglish();
			IAsyncResult result;
			WaitForEnrollDelegate waitForEnrollCall;

			bool enrollResult = false;
			
			progressBar1.Visible = true;
			// The bar runs from 0 to 10000 and starts at 500. At step 10 per 100 ms tick it gains
			// 100 per second; the worker can set the step to 0 to hold it still.
			progressBar1.Minimum = 0;
			progressBar1.Maximum = 10000;
			progressBar1.Value = 500;
			progressBar1.Step = 10;
			
			ChangeToWaitCursor(true);

			// The certificate-check text appears only for a smartcard run with logon enabled on a
			// card that has PKI enabled.
			if(flagLogOn && this.type == "smartcard" && cardmanager.isSCPKIEnabled)
			{
				enrollInstallLabel.Visible = true;
				enrollInstallLabel.Text = Resource.strCertCheck;
			}

			Application.DoEvents();

			try 
			{
				// The messenger is seeded from the current control state, so the first copy back
				// leaves the UI unchanged.
				enrollMessenger.errorPicVisible = this.ErrorPic.Visible;
				enrollMessenger.enrollInstallLabelVisible = this.enrollInstallLabel.Visible;
				enrollMessenger.progressBarStep = this.progressBar1.Step;
				enrollMessenger.label10Text = this.label10.Text;
				enrollMessenger.enrollInstallLabelText = this.enrollInstallLabel.Text;
				waitForEnrollCall = new WaitForEnrollDelegate(EnrollInstall);
				result = waitForEnrollCall.BeginInvoke(null, null);

				while( result.AsyncWaitHandle.WaitOne(100, false) == false)
				{
					lock (enrollMessenger) 
					{
						this.updateUIWithThreadData();
						this.progressBar1.PerformStep();
						Application.DoEvents();
					}
				}		
				
				this.TopMost = true;
				this.updateUIWithThreadData();
			
				// EndInvoke rethrows any exception from the worker, which then lands in the catch
				// below.
				enrollResult = waitForEnrollCall.EndInvoke( result );		    
			
				// The bar then runs to an end: +100 every 10 ms on success, -100 on failure. From
				// 2500, success takes 75 steps to reach 10000; PerformStep clamps at the limits,
				// which ends the loop.
				this.progressBar1.Step = enrollResult ? 100 : -100;
				
				while (this.progressBar1.Value > this.progressBar1.Minimum && this.progressBar1.Value < this.progressBar1.Maximum) 
				{
					this.progressBar1.PerformStep();
					Application.DoEvents();
					System.Threading.Thread.Sleep(10);				
				}	
			}
			catch(Exception ex)
			{
				PrebootLog.GetLog().WriteError(ex.StackTrace);
				MessageBox.Show(Resource.strEnrollFailed, Resource.strPBM);
				enrollMessenger.errorPicVisible = true;
				enrollMessenger.label10Text = Resource.strNoEnrollment;
				this.updateUIWithThreadData();
			}
			
			ChangeToWaitCursor(false);

			// Success or failure, the wizard jumps to the last page, whose text and error picture
			// come from the messenger.
			wc.SelectedIndex = wc.WizardPages.Count-1;
			wizardControl.CloseButton.Focus();

		}

		/// <summary>
		/// Runs only on the UI thread; the worker never touches controls and passes its results
		/// through these five messenger fields.
		/// </summary>
		private void updateUIWithThreadData() 
		{
			this.ErrorPic.Visible = enrollMessenger.errorPicVisible;
			this.enrollInstallLabel.Visible=enrollMessenger.enrollInstallLabelVisible;
			this.progressBar1.Step = enrollMessenger.progressBarStep;
			this.label10.Text = enrollMessenger.label10Text;
			this.enrollInstallLabel.Text = enrollMessenger.enrollInstallLabelText;
		}

		
		/// <summary>
		/// Runs on the worker thread. It chooses the biometric or smartcard path and then writes
		/// the result text into the messenger. A failed biometric result is looked at again through
		/// GetEnrollStatus, where ES_REMOVED_USER counts as success once the BIOS entry is removed.
		/// </summary>
		private bool EnrollInstall()
		{
			bool enrollResult = false;
			
			if(this.type == "biometric")
			{
				try 
				{
				
					lock (enrollMessenger) 
					{
						// Step 0 holds the bar still while the sensor is in use.
						enrollMessenger.progressBarStep = 0;
					}
					enrollResult = EnrollBiometric();
				} 
				catch (SensorNotFoundException ex) 
				{
					PrebootLog.GetLog().WriteError(ex.StackTrace);
				} 
			}
			else
			{
				enrollResult = EnrollSmartcard();
			}

			lock (enrollMessenger) 
			{
				enrollMessenger.enrollInstallLabelVisible = false;
			}

			if(!enrollResult)
			{
				if(this.type == "smartcard")
				{
					// A PIN set earlier in this same run is changed back to empty.
					if(this.pinCreated)
					{
						this.cardmanager.Applet.ChangePassword(this.pin, "", PasswordType.CardUserPin);
					}

					MessageBox.Show(Resource.strEnrollFailed, Resource.strPBM);
					lock (enrollMessenger) 
					{
						enrollMessenger.errorPicVisible = true;
						enrollMessenger.label10Text = Resource.strNoEnrollment;
					}
				}
				else if(this.type == "biometric")
				{
					lock (enrollMessenger) 
					{
						switch(upekmanager.GetEnrollStatus())
						{
							case Upek.EnrollStatus.ES_OTHER :
								PrebootLog.GetLog().WriteError("Error in logic or error enrolling in BIOS. Enroll FP returned false AND ES_OTHER!");
								enrollMessenger.errorPicVisible = true;
								enrollMessenger.label10Text = Resource.strNoEnrollment;
								break;

							case Upek.EnrollStatus.ES_TIMEOUT :
							case Upek.EnrollStatus.ES_FAIL :
								enrollMessenger.errorPicVisible = true;
								enrollMessenger.label10Text = Resource.strNoEnrollment;
								break;

							// Returns true from inside the lock; the lock is released on return,
							// and the error picture stays as it was.
							case Upek.EnrollStatus.ES_REMOVED_USER :
								if(biosmanager.getIsAuthenticated() && biosmanager.IsUserEnrolled(userName, domain))
								{
									biosmanager.DeleteUser(userName, domain);
								}
								enrollMessenger.label10Text = Resource.strFPUserDeleted;
								return true;
							
							default :
								MessageBox.Show(Resource.strEnrollFailed, Resource.strPBM);
								enrollMessenger.errorPicVisible = true;
								enrollMessenger.label10Text = Resource.strNoEnrollment;
								break;
						}
					}
				}
				return false;
			}
			else
			{
				lock (enrollMessenger) 
				{
					enrollMessenger.label10Text = Resource.strSucceedEnroll;

					// Outside preboot the success text is replaced; in preboot a biometric or
					// smartcard note is appended to it.
					if(!isPreboot)
					{
						enrollMessenger.label10Text = Resource.strSucceedEnrollNonPBA;
					}
					else if(this.type == "biometric")
					{
						enrollMessenger.label10Text += " " + Resource.strSucceedEnrollBio;
					}
					else
					{
						enrollMessenger.label10Text += " " + Resource.strSucceedEnrollSM;
					}
				}
				return true;
			}
		}

		
		/// <summary>
		/// Sets a PIN when the card has none and one was typed, then stores the Windows password
		/// after the PIN verifies, and optionally requests a PKI certificate. Card and BIOS are
		/// then tied by one passphrase: a new random one when the card lacks the user, or the key
		/// already on the card. Any old BIOS entry is deleted and a new one is made with that
		/// passphrase.
		/// </summary>
		private bool EnrollSmartcard()
		{
			string sPphraseString = null;
			// Non-null unless GetPPhraseKey returns null, and that case is rejected; a string
			// passphrase, when present, takes precedence at BIOS enrollment.
			byte[] pphraseByte = new Byte[16];

			if(!cardmanager.Applet.isPasswordSet( PasswordType.CardUserPin) && this.pin != "")
			{
				pinCreated = cardmanager.Applet.SetPassword( PasswordType.CardUserPin, this.pin);
			}
			else
			{
				pinCreated = false;
			}

			bool cardUserMayExist = false;
			try
			{
				// The card manager's null value is stored unless logon is enabled without PKI, in
				// which case the Windows password checked on the SSO page is stored.
				string winPassword = cardmanager.nullWinPwdVal;
				if(flagLogOn && !cardmanager.isSCPKIEnabled)
				{
					winPassword = this.windowsPassword;
				}

				// A PIN that fails to verify returns false before the catch, so no card cleanup is
				// attempted.
				if(cardmanager.Applet.VerifyPassword( this.pin, PasswordType.CardUserPin))
				{
					cardmanager.Applet.SetWindowsPassword( winPassword);
				}
				else
				{
					return false;
				}

				if(flagLogOn && cardmanager.isSCPKIEnabled)
				{
					if(!this.EnrollSCPKI())
					{
						throw new Exception("failed PKI Enrollment");
					}
				}
				
				cardmanager.Applet.VerifyPassword( pin, PasswordType.CardUserPin);

				if(!enrolledCard)
				{
					sPphraseString = Utils.GenPPhraseString();
					if(!cardmanager.Applet.EnrollUser(userName, domain, sPphraseString))
					{
						// A card entry may exist now and must be removed in the catch.
						cardUserMayExist = true;
						throw new Exception("Failed to EnrollUser to SmartCard");
					}
				}
				else
				{
					pphraseByte = cardmanager.Applet.GetPPhraseKey(userName, domain);
					if(pphraseByte == null)
					{
						cardUserMayExist = true;
						throw new Exception("Failed to extract passphrase from card");
					}
				}

				// enrolledBios becomes false only when the deletion succeeds.
				if(enrolledBios)
				{
					enrolledBios = !(biosmanager.DeleteUser(userName, domain));
				}
			
				// The BIOS auth type is switched to smartcard before the new entry is written.
				biosmanager.SetSupportedAuthType = AuthType.Smartcard;

				if(sPphraseString != null)
				{
					enrolledBios = biosmanager.EnrollUser(userName, domain, sPphraseString);
				}
				else if (pphraseByte != null)
				{
					enrolledBios = biosmanager.EnrollUser(userName, domain, pphraseByte);
				}
				
				
				// A BIOS failure also goes to the catch, where card cleanup depends only on
				// cardUserMayExist.
				if (!enrolledBios)
				{
					throw new Exception("failed BIOS Enrollment");
				}
				else
				{
					return true;
				}
			
			}
			catch(Exception)
			{
				if(cardUserMayExist)
				{
					cardmanager.Applet.DeleteUser(userName, domain);
				}
				return false;
			}
		}

		/// <summary>
		/// Uses its own CardManager instance. The caller must be an enrollment agent; the
		/// certificate request passes the user, the DNS domain, the domain in upper case and the CA
		/// name. The bar is held at step 0 during the request and set back to 10 after success.
		/// </summary>
		private bool EnrollSCPKI()
		{
			bool success = false;
			CardManager cMgr = new CardManager();
			
			try
			{
				if(cMgr.Applet.CheckEnrollAgent())
				{
					lock (enrollMessenger) 
					{
						enrollMessenger.progressBarStep = 0;
						enrollMessenger.enrollInstallLabelText = Resource.strCertReq;
					}
					success = cMgr.Applet.EnrollSCPKI( userName, domainDns, domain.ToUpper(), caName);
					if(!success)
					{
						MessageBox.Show(Resource.strFailedToCreatePKI, Resource.strTitleFail);
					}
					else
					{
						lock (enrollMessenger) 
						{
							enrollMessenger.progressBarStep = 10;
						}
					}
				}
				else
				{
					lock (enrollMessenger) 
					{
						enrollMessenger.progressBarStep = 0;
					}
					MessageBox.Show(Resource.strNotEnrollAgent, Resource.strTitleFail);
					return false;
				}
			}
			catch(Exception ex)
			{
				PrebootLog.GetLog().WriteError(ex.StackTrace);
				MessageBox.Show(Resource.strFailedToCreatePKI, Resource.strTitleFail);
				return false;
			}

			return success;
		}
	

		
		/// <summary>
		/// A user the sensor already holds has the existing passphrase read back and enrolled
		/// again, so sensor and BIOS share it; a new user gets a new random passphrase string. In
		/// preboot mode success needs both the sensor and the BIOS enrollment; otherwise only the
		/// sensor's.
		/// </summary>
		private bool EnrollBiometric()
		{
			string sPphraseString = null;
			byte[] pphraseByte = new Byte[16];

			if(upekmanager.IsUserEnrolled(userName, domain))
			{
				bool verifyUser = false;

				// Up to three GetPassphrase calls, stopping at the first success; for example
				// false, false, true makes three calls and continues.
				for( int i = 0; verifyUser == false && i < 3; ++i)
				{
					verifyUser = upekmanager.GetPassphrase(userName, domain, pphraseByte);
				}

				if(verifyUser == false)
				{
					MessageBox.Show(Resource.strCannotVerifyBio, Resource.strPBM);
					
					lock (enrollMessenger) 
					{
						enrollMessenger.errorPicVisible = true;
						enrollMessenger.label10Text = Resource.strNoEnrollment;
					}
					return false;
				}
				validEnroll = upekmanager.EnrollUser(userName, domain, pphraseByte);
			}
			else
			{
				sPphraseString = Utils.GenPPhraseString();
				validEnroll = upekmanager.EnrollUser(userName, domain, sPphraseString);
			}

			if(isPreboot)
			{
				if(validEnroll)
				{
					if(enrolledBios)
					{
						enrolledBios = !(biosmanager.DeleteUser(userName, domain));
					}
					biosmanager.SetSupportedAuthType = AuthType.Biometric;
					if(sPphraseString != null)
					{
						enrolledBios = biosmanager.EnrollUser(userName, domain, sPphraseString);
					}
					else if (pphraseByte != null)
					{
						enrolledBios = biosmanager.EnrollUser(userName, domain, pphraseByte);
					}
				}
				// When the sensor enrollment fails, enrolledBios keeps its earlier value, but the
				// && with validEnroll still yields false.
				return enrolledBios && validEnroll;
			}
			else
			{
				return validEnroll;
			}
		}

		/// <summary>
		/// Sets NextButton.Enabled directly; Next is allowed only for two identical non-empty
		/// entries, and the length rule is checked later on Next.
		/// </summary>
		private void createAdminPassword_PasswordTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if(createAdminPassword_enterPasswordTextBox.Text != "" && createAdminPassword_enterPasswordTextBox.Text == createAdminPassword_reenterPasswordTextBox.Text)
			{
				this.wizardControl.NextButton.Enabled = true;
			}
			else
			{
				this.wizardControl.NextButton.Enabled = false;
			}
		}


		private void Finish()
		{
		}

		private void CloseButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Clicking Next this way goes through the same NextClick validation, which can still
		/// cancel the move.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return && this.wizardControl.NextButton.Enabled == true) 
			{
				this.wizardControl.NextButton.Focus();
				this.wizardControl.NextButton.PerformClick();
			}
		}

		/// <summary>
		/// Hides the password field and opens the user picker with the domain-logon flag. A picked
		/// user is taken only if CheckAddingUserAllowed passes, which also clears any typed
		/// password. Afterwards the field reappears whenever the shown user is not the logged-on
		/// one, even after a cancelled dialog.
		/// </summary>
		private void selectUserPage_selectButton_Click(object sender, EventArgs e)
		{
			this.selectUserPage_passwordLabel.Visible = false;
			this.selectUserPage_passwordTextBox.Visible = false;
			this.selectUserPage_passwordTextBox.Enabled = false;

			CSelectUser user = new CSelectUserClass();
			
			dlg_results results = user.ShowDialog(this.isLoggedOnToDomain());
			
			if(results == dlg_results.dlg_OK)
			{
				if (CheckAddingUserAllowed(user.UserName, user.DomainName)== true)
				{
					selectUserPage_userNameTextBox.Text = user.UserName;
					selectUserPage_domainTextBox.Text = user.DomainName;
					domainDns = user.DomainDns;
					selectUserPage_passwordTextBox.Text = "";
					
					wizardControl.EnableNextButton = Status.Yes;
					wizardControl.NextButton.Focus();
				}
			}

			if (!IsSelectedUser_LogonUser())
			{
				selectUserPage_passwordLabel.Visible = true;
				selectUserPage_passwordTextBox.Visible = true;
				selectUserPage_passwordTextBox.Enabled = true;
				selectUserPage_passwordTextBox.Focus();
			}
		}

		/// <summary>
		/// Applies only in preboot mode: a new user is refused once the BIOS enrolled count reaches
		/// the allowed count, while a user already enrolled may enroll again. With 4 allowed and 4
		/// enrolled, a new user is refused and an enrolled one accepted.
		/// </summary>
		private bool CheckAddingUserAllowed(string userName, string domainName)
		{
			if(this.isPreboot)
			{
				if(this.biosmanager.UsersEnrolled() >= this.biosmanager.UsersAllowed() && !this.biosmanager.IsUserEnrolled(userName, domainName))
				{
					MessageBox.Show(Resource.strMaxUsersEnrolled1 + " " + Resource.strMaxUsersEnrolled2);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// In preboot biometric runs Cancel works as Skip on the two password pages: it leaves
		/// preboot mode, restores the Cancel caption and moves one page on by setting
		/// SelectedIndex, which does not go through NextClick validation. If no later page exists,
		/// it falls through to Close.
		/// </summary>
		private void wizardControl_CancelClick(object sender, EventArgs e)
		{
			Crownwood.DotNetMagic.Controls.WizardControl wc = (Crownwood.DotNetMagic.Controls.WizardControl )sender;

			if(isPreboot && type == "biometric")
			{
				switch(wc.WizardPages[wc.SelectedIndex].Name)
				{
					case "CreateAdminPasswordPage":
						isPreboot = false;
						this.wizardControl.CancelButton.Text = Resource.strCancelButton;
						RemovePageIfExist(EnterPasswordsPage);
						if(wc.SelectedIndex < wc.WizardPages.Count-1)
						{
							wc.SelectedIndex += 1;
							return;
						}
						break;

					case "EnterPasswordsPage":
						isPreboot = false;
						this.wizardControl.CancelButton.Text = Resource.strCancelButton;
						if(wc.SelectedIndex < wc.WizardPages.Count-1)
						{
							wc.SelectedIndex += 1;
							return;
						}
						break;

					default :
						break;
				}
			}
			Close();
		}

		/// <summary>
		/// Requires at least 4 characters and matching entries, and the length is checked first to
		/// pick the message: "abc"/"abc" gets the length message, "abcd"/"abce" the mismatch
		/// message. Either way both boxes are cleared and the move is cancelled.
		/// </summary>
		private bool ValidateCreateAdminPassword(CancelEventArgs e)
		{
			if( createAdminPassword_enterPasswordTextBox.Text != createAdminPassword_reenterPasswordTextBox.Text ||  createAdminPassword_enterPasswordTextBox.TextLength < 4)
			{
				if(createAdminPassword_enterPasswordTextBox.TextLength < 4)
				{
					MessageBox.Show(Resource.strPasswordLength, Resource.strPBM);
				}
				else
				{
					MessageBox.Show(Resource.strPassword2, Resource.strPBM);
				}
				e.Cancel = true;
				createAdminPassword_enterPasswordTextBox.Text = "";
				createAdminPassword_reenterPasswordTextBox.Text = "";

				return false;
			}
			return true;
		}

		/// <summary>
		/// Disabled boxes count as verified. The disk password is checked together with the typed
		/// admin or system text, and the returned status decides which box is blamed. The third
		/// failure in a row sends the wizard to the last page with the failure text.
		/// </summary>
		private bool ValidatePasswordPage(CancelEventArgs e)
		{
			bool adminOrSystemPasswordVerified = false;
			bool hddPasswordVerified = true;
			bool isHDPswdSet = passwordManager.isPasswordSet(PasswordType.InternalDiskPassword);

			// With a system password present, the typed value authenticates the BIOS session.
			// Otherwise only the admin password can be typed here, and it is only checked.
			if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
			{
				adminOrSystemPasswordVerified = biosmanager.Authenticate(enterPasswordsPage_AdminPasswordTextBox.Text);
			}
			else
			{
				adminOrSystemPasswordVerified = biosmanager.VerifyPassword(enterPasswordsPage_AdminPasswordTextBox.Text, PasswordType.AdminPassword);
			}

			// With no disk password the status stays INTERNAL_ERROR, so the switch below falls to
			// its default case.
			int hddPasswordStatus = INTERNAL_ERROR;
			if(isHDPswdSet)
			{
				hddPasswordVerified = biosmanager.VerifyHDDPassword(enterPasswordsPage_HardDiskPasswordTextBox.Text, enterPasswordsPage_AdminPasswordTextBox.Text, out hddPasswordStatus);
			}

			if(!enterPasswordsPage_AdminPasswordTextBox.Enabled)
			{
				adminOrSystemPasswordVerified = true;
			}

			if(!enterPasswordsPage_HardDiskPasswordTextBox.Enabled)
			{
				hddPasswordVerified = true;
			}

			if(adminOrSystemPasswordVerified && hddPasswordVerified)
			{
				countEnter = 0;
				return true;
			}
			else
			{
				e.Cancel = true;

				if (isHDPswdSet)
				{
					string stat, title;
					// A missing or blocked disk stops with its own message and does not count as a
					// try. BAD_ADMIN_PWD blames only the first box, even if the admin check above
					// passed.
					switch(hddPasswordStatus)
					{
						case HDD_NOT_PRESENT :
							stat = Resource.strHDDNotPresent;
							title = Resource.strEnrollFailed;
							MessageBox.Show(stat, title);
							return false;
									
						case INTERFACE_BLOCKED :
							stat = Resource.strHDDInterfaceBlocked;
							title = Resource.strEnrollFailed;
							MessageBox.Show(stat, title);
							return false;

						case BAD_ADMIN_PWD :
							adminOrSystemPasswordVerified = false;
							hddPasswordVerified = true;
							break;

						case BAD_HDD_PWD :
							hddPasswordVerified = false;
							break;

						default :
							break;
					}
				}

				// Only the boxes judged wrong are cleared, so a correct entry need not be typed
				// again.
				if(adminOrSystemPasswordVerified == false && hddPasswordVerified == true)
				{
					enterPasswordsPage_AdminPasswordTextBox.Text = "";
				}
				else if(hddPasswordVerified == false && adminOrSystemPasswordVerified == true)
				{
					enterPasswordsPage_HardDiskPasswordTextBox.Text = "";
				}
				else if(hddPasswordVerified == false && adminOrSystemPasswordVerified == false)
				{
					enterPasswordsPage_AdminPasswordTextBox.Text = "";
					enterPasswordsPage_HardDiskPasswordTextBox.Text = "";
				}

				// The first and second failures show the retry message; the third resets the count
				// to 0 and ends on the last page.
				++countEnter;
				if(countEnter < 3)
				{
					MessageBox.Show(Resource.strReEnterPwd, Resource.strReEnterPasswordTitle);
					
					// The admin box is focused last, so it keeps focus when both entries were
					// wrong.
					if(hddPasswordVerified == false)
					{
						this.enterPasswordsPage_HardDiskPasswordTextBox.Focus();
					}

					if(adminOrSystemPasswordVerified == false)
					{
						this.enterPasswordsPage_AdminPasswordTextBox.Focus();
					}

				}
				else
				{
					countEnter = 0;
					MessageBox.Show(Resource.strExceedPwdAttempts, Resource.TitleExceededAttempt);
					this.ErrorPic.Visible = true;
					this.label10.Text = Resource.strNoEnrollment;
					this.wizardControl.SelectedIndex = this.wizardControl.WizardPages.Count-1;
					this.wizardControl.CloseButton.Focus();
				}
			}

			return false;
		}

		/// <summary>
		/// Two empty boxes ask whether to go on without a PIN; Yes leaves the PIN empty, so
		/// EnrollSmartcard creates none. Different entries clear both boxes and cancel. Any other
		/// input passes.
		/// </summary>
		private bool ValidateCreateSmartcard(CancelEventArgs e)
		{
			string message = Resource.NoPinCreated;
			string caption = Resource.TitleNoPinCreated;
			MessageBoxButtons buttons = MessageBoxButtons.YesNo;
			DialogResult result;
			if(InsertSmartcardPage_enterPinTextBox.Text == "" && InsertSmartcardPage_reenterPinTextBox.Text == "")
			{
				result = MessageBox.Show(this, message, caption, buttons);
				if(result == DialogResult.Yes)
				{
					return true;
				}
				else if(result == DialogResult.No)
				{
					e.Cancel = true;
					InsertSmartcardPage_enterPinTextBox.Focus();
					return false;
				}
			}
			else if(InsertSmartcardPage_enterPinTextBox.Text != InsertSmartcardPage_reenterPinTextBox.Text)
			{
				e.Cancel = true;
				InsertSmartcardPage_enterPinTextBox.Text = "";
				InsertSmartcardPage_reenterPinTextBox.Text = "";
				InsertSmartcardPage_enterPinTextBox.Focus();
				MessageBox.Show(Resource.strFailCreateSmartCard, Resource.TitleFailCreateSmartCard);
				return false;
			}
			return true;
		}

		/// <summary>
		/// With a disabled PIN box the card check still runs but its result is ignored. The 3-try
		/// limit mirrors the password page and uses the same countEnter.
		/// </summary>
		private bool ValidateSmartcardPage(CancelEventArgs e)
		{
			bool correctPin = cardmanager.Applet.VerifyPassword(this.InsertSmartcardPage_enterPinTextBox.Text, PasswordType.CardUserPin);
			
			if(!this.InsertSmartcardPage_enterPinTextBox.Enabled)
			{
				correctPin = true;
			}

			if(correctPin)
			{
				countEnter = 0;
				return true;
			}
			else
			{
				e.Cancel = true;
				// For example a third wrong PIN raises countEnter to 3, resets it, shows the
				// failure and moves to the last page.
				++countEnter;
				if(countEnter < 3)
				{
					InsertSmartcardPage_enterPinTextBox.Text = "";
					InsertSmartcardPage_enterPinTextBox.Focus();
					MessageBox.Show(Resource.strReEnterPin2, Resource.TitleReEnterPin2);
				}
				else
				{
					countEnter = 0;
					MessageBox.Show(Resource.strExceedOldPinAttempts, Resource.TitleExceededAttempt);
					this.ErrorPic.Visible = true;
					this.label10.Text = Resource.strNoEnrollment;
					this.wizardControl.SelectedIndex = this.wizardControl.WizardPages.Count-1;
					this.wizardControl.CloseButton.Focus();
				}
			}
			return false;
		}


		/// <summary>
		/// Runs before the wizard moves; the page handlers cancel by setting e.Cancel, and some of
		/// them also change SelectedIndex themselves. The install and status pages have no checks.
		/// </summary>
		private void wizardControl_NextClick(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Crownwood.DotNetMagic.Controls.WizardControl wz = (Crownwood.DotNetMagic.Controls.WizardControl )sender;

			switch(wz.WizardPages[wz.SelectedIndex].Name)
			{
				case "CreateAdminPasswordPage":
					this.CreateAdminPasswordPage_NextClick(wz, e);
					break;

				case "EnterPasswordsPage":
					this.EnterPasswordsPage_NextClick(wz, e);
					break;

				case "SelectUserPage":
					this.SelectUserPage_NextClick(wz, e);
					break;

				case "EnrollmentTypeSelectionPage":
					this.EnrollmentTypeSelectionPage_NextClick(wz, e);
					break;

				case "InsertSmartcardPage":
					this.InsertSmartcardPage_NextClick(wz, e);
					break;

				case "SmartcardSSOPage":
					this.SmartcardSSOPage_NextClick(wz, e);
					break;

				default :
					break;
			}
		}

		/// <summary>
		/// The new value becomes the system password. When admin is required, it is set with the
		/// admin password typed on the entry page, which comes earlier, and the session is
		/// authenticated with that admin password; otherwise it is set directly and used to
		/// authenticate.
		/// </summary>
		private void CreateAdminPasswordPage_NextClick(Crownwood.DotNetMagic.Controls.WizardControl wz, System.ComponentModel.CancelEventArgs e)
		{
			if(!ValidateCreateAdminPassword(e))
			{
				return;
			}

			systemPassword = createAdminPassword_enterPasswordTextBox.Text;

			if(biosmanager.AdminRequiredForEnrollment)
			{
				passwordManager.ChangePassword(enterPasswordsPage_AdminPasswordTextBox.Text, systemPassword, PasswordType.SystemPassword);
				biosmanager.Authenticate(enterPasswordsPage_AdminPasswordTextBox.Text);
			}
			else
			{
				passwordManager.SetPassword(PasswordType.SystemPassword, systemPassword);
				biosmanager.Authenticate(systemPassword);
			}
		}

		/// <summary>
		/// After validation the typed values are kept: as the system password when only a system
		/// password exists, and as the disk password when one exists. With admin set, admin
		/// required and no system password, the typed admin password is used to set systemPassword
		/// as the system password.
		/// </summary>
		private void EnterPasswordsPage_NextClick(Crownwood.DotNetMagic.Controls.WizardControl wz, System.ComponentModel.CancelEventArgs e)
		{
			if(!ValidatePasswordPage(e))
			{
				return;
			}

			if(passwordManager.isPasswordSet(PasswordType.AdminPassword))
			{
				if(biosmanager.AdminRequiredForEnrollment && !passwordManager.isPasswordSet(PasswordType.SystemPassword))
				{
					this.adminPassword = enterPasswordsPage_AdminPasswordTextBox.Text;
					passwordManager.ChangePassword(this.adminPassword, this.systemPassword, PasswordType.SystemPassword);
				}
			}
			else if(passwordManager.isPasswordSet(PasswordType.SystemPassword))
			{
				systemPassword = enterPasswordsPage_AdminPasswordTextBox.Text;
			}

			if(passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
			{
				internalDiskPassword = enterPasswordsPage_HardDiskPasswordTextBox.Text;
			}
		}

		/// <summary>
		/// Does nothing for a page that is absent, so callers need not track which pages are still
		/// present.
		/// </summary>
		private void RemovePageIfExist(Crownwood.DotNetMagic.Controls.WizardPage page)
		{
			if(wizardControl.WizardPages.Contains(page))
			{
				wizardControl.WizardPages.Remove(page);
			}
		}

		/// <summary>
		/// Checks in order: the user limit; on the first Next for another user, showing the
		/// password field and cancelling so it can be filled; then a Windows logon for that user,
		/// where each listed error code gets its own message. Only after all pass are userName and
		/// domain taken from the boxes.
		/// </summary>
		private void SelectUserPage_NextClick(Crownwood.DotNetMagic.Controls.WizardControl wz, System.ComponentModel.CancelEventArgs e)
		{
			string tmpUserName = selectUserPage_userNameTextBox.Text;
			string tmpDomain = selectUserPage_domainTextBox.Text;
			string tmpPassword = selectUserPage_passwordTextBox.Text;
			int winError = 0;

			if(!CheckAddingUserAllowed(tmpUserName, tmpDomain))
			{
				e.Cancel = true;
				return;
			}

			if(!IsSelectedUser_LogonUser() && !selectUserPage_passwordTextBox.Visible )
			{
				selectUserPage_passwordLabel.Visible = true;
				selectUserPage_passwordTextBox.Visible = true;
				selectUserPage_passwordTextBox.Enabled = true;
				selectUserPage_passwordTextBox.Focus();
				e.Cancel = true;
				return;
			}

			if(!IsSelectedUser_LogonUser() && !pm.AuthenciateUser(tmpUserName, tmpDomain, tmpPassword, ref winError))
			{
				switch(winError)
				{
					case 1330:
						MessageBox.Show(Resource.strPasswordExpired, Resource.strPasswordExpiredTitle);
						break;
					case 1907:
						MessageBox.Show(Resource.strPasswordChange, Resource.strPasswordChangeTitle);
						break;
					case 1327:
						MessageBox.Show(Resource.strUserAccountRestr, Resource.strUserAccountRestrTitle);
						break;
					default:
						MessageBox.Show(Resource.strWrongWindowPwd, Resource.strPBM);
						break;
				}
				this.selectUserPage_passwordTextBox.Text = "";
				this.selectUserPage_passwordTextBox.Focus();
				e.Cancel = true;
				return;
			}
			userName = selectUserPage_userNameTextBox.Text;
			this.domain = this.selectUserPage_domainTextBox.Text;
			// For the logged-on user, domainDns is replaced with the domain box text.
			if( IsSelectedUser_LogonUser() )
			{
				this.domainDns = this.selectUserPage_domainTextBox.Text;
			}
			
			// Biometric drops the card page and notes an existing BIOS entry. For smartcard or
			// undecided type, another user's Windows password prefills the SSO box unless the PKI
			// policy is on.
			if(type == "biometric")
			{
				RemovePageIfExist(InsertSmartcardPage);
				if(isPreboot && biosmanager.IsUserEnrolled(userName, domain))
				{
					this.enrolledBios = true;
				}
			}
			else if( (type == "smartcard") || (type == "") )
			{
				if(!IsSelectedUser_LogonUser() && !this.isPKIEnabled() )
				{
					SmartcardSSOWinLogonTextBox.Text = tmpPassword;
				}
			}

			wz.EnableBackButton = Status.Yes;

		}

		/// <summary>
		/// Reads the machine-scope policy collection; a missing key or any failure gives false, and
		/// if the key repeats, the last one wins.
		/// </summary>
		private bool isPKIEnabled()
		{
			bool enabled = false;

			try
			{
				Wave.Configuration.PolicyManager manager = new Wave.Configuration.PolicyManager();
				Wave.Configuration.PolicyCollection pCollection = manager.GetPolicyCollection("Torritix Preboot Manager",Wave.Configuration.PolicyManager.Scope.MC);

				foreach (Wave.Configuration.Policy p in pCollection)
				{
					if(p.Key == "Enable PKI Enrollment")
					{
						enabled = ((Wave.Configuration.BooleanPolicy)p).Value;
					}
				}   
			}
			catch(Exception)
			{
				enabled = false;
			}

			return enabled;
		}

		/// <summary>
		/// Rebuilds the page list for the chosen type. Biometric removes both card pages; smartcard
		/// inserts the SSO page before the install page and then the card page before the SSO page,
		/// giving card, SSO, install. A SensorNotFoundException cancels the move.
		/// </summary>
		private void EnrollmentTypeSelectionPage_NextClick(Crownwood.DotNetMagic.Controls.WizardControl wz, System.ComponentModel.CancelEventArgs e)
		{
			if(type == "biometric")
			{
				try
				{
					if (upekmanager == null) 
					{
						upekmanager = new UpekManager();
					}
					RemovePageIfExist(InsertSmartcardPage);
					RemovePageIfExist(SmartcardSSOPage);
					if(isPreboot)
					{
						enrolledBios = biosmanager.IsUserEnrolled(userName, domain);
					}
				} 
				catch (SensorNotFoundException ex) 
				{
					PrebootLog.GetLog().WriteError(ex.StackTrace);
					e.Cancel = true;
					return;
				}
			}

			else if(type == "smartcard")
			{
				try
				{
					if (cardmanager == null) 
					{
						cardmanager = new CardManager();
					}
					if(!wizardControl.WizardPages.Contains(SmartcardSSOPage))
					{
						wizardControl.WizardPages.Insert(wizardControl.WizardPages.IndexOf(EnrollInstallPage), SmartcardSSOPage);
					}
					if(!wizardControl.WizardPages.Contains(InsertSmartcardPage))
					{
						wizardControl.WizardPages.Insert(wizardControl.WizardPages.IndexOf(SmartcardSSOPage), InsertSmartcardPage);
					}
				} 
				catch (SensorNotFoundException ex) 
				{
					PrebootLog.GetLog().WriteError(ex.StackTrace);
					e.Cancel = true;
					return;
				}
			}
		}

		private void InsertSmartcardPage_NextClick(Crownwood.DotNetMagic.Controls.WizardControl wz, System.ComponentModel.CancelEventArgs e)
		{
			// When IsTorritixCard is false, SelectedIndex is stepped back one without setting
			// e.Cancel.
			if (!cardmanager.IsTorritixCard())
			{
				wz.SelectedIndex -= 1;
			}
			else if (!cardmanager.Applet.isPasswordSet( PasswordType.CardUserPin))
			{
				if( ValidateCreateSmartcard(e) )
				{
					this.CheckCardAndBiosStatus();
				}
				// A card without a PIN returns here, so ValidateSmartcardPage's PIN check is never
				// reached for it.
				return;
			}
			else if ( ValidateSmartcardPage(e) )
			{
				this.CheckCardAndBiosStatus();
			}
		}

		/// <summary>
		/// Records the PIN and whether the user is already in the BIOS and on the card;
		/// EnrollSmartcard reads these flags to choose its steps.
		/// </summary>
		private void CheckCardAndBiosStatus()
		{
			pin = InsertSmartcardPage_enterPinTextBox.Text;
			if( biosmanager.IsUserEnrolled(userName, domain))
			{
				this.enrolledBios = true;
			}
			else
			{
				this.enrolledBios = false;
			}
			if(cardmanager.Applet.IsUserEnrolled(userName, domain))
			{
				this.enrolledCard = true;
			}
			else
			{
				this.enrolledCard = false;
			}
		}

		/// <summary>
		/// With no recognised card, it steps back two pages, past the card page that precedes this
		/// one. With PKI off, a blank Windows password under the blank-password limit is refused
		/// and steps back one page; otherwise the logon is checked. With PKI on, the domain check
		/// runs only after the CA name passes, and caName is saved only when both pass.
		/// </summary>
		private void SmartcardSSOPage_NextClick(Crownwood.DotNetMagic.Controls.WizardControl wz, System.ComponentModel.CancelEventArgs e)
		{

			if(this.type == "smartcard" && !cardmanager.IsTorritixCard())
			{
				wz.SelectedIndex -= 2;
			}
			else if (flagLogOn)
			{
				if (!cardmanager.isSCPKIEnabled)
				{
					if (SmartcardSSOWinLogonTextBox.Text == "" && pm.limitBlankPassword())
					{
						MessageBox.Show(Resource.strUnableBlankPwd1 + "\n" + Resource.strUnableBlankPwd2 , Resource.strUnableBlankPwdTitle);
						wz.SelectedIndex -= 1;
						return;
					}
					this.ValidateLogOnUser(e);
				}
				else
				{
					if ( ValidateCAName(e) && ValidateDomainUser(e) )
					{
						this.caName = this.SmartcardSSOWinLogonTextBox.Text;
					}
				}
			}
		}

		/// <summary>
		/// Passes only when the box is checked and the domain differs from the machine name, so
		/// local accounts are refused for certificate enrollment.
		/// </summary>
		private bool ValidateDomainUser(CancelEventArgs e)
		{
			bool ret = false;
			try
			{
				if (this.SmartcardSSOCheckBox.Checked &&
					(this.domain != Environment.MachineName) )
				{
					ret = true;
				}
				else
				{
					ret = false;
				}

				if (ret)
				{
					return ret;
				}
				else
				{
					e.Cancel = true;
					string mess = Resource.strLocalUserPKI1 + " " + Resource.strLocalUserPKI2;
					MessageBox.Show(mess, Resource.TitleWarning);
				}
			}
			catch (Exception ex)
			{
				PrebootLog.GetLog().WriteError(ex.StackTrace);
			}
			return false;
		}

		/// <summary>
		/// Any non-empty text holding a slash or backslash passes: "host\CA" passes, "CA" fails. An
		/// unchecked box leaves the text empty, so it fails.
		/// </summary>
		private bool ValidateCAName(CancelEventArgs e)
		{
			bool ret = false;
			string s = "";
			try
			{
				if (SmartcardSSOCheckBox.Checked)
				{
					s = this.SmartcardSSOWinLogonTextBox.Text;
				}

				if(s.Length != 0)
				{
					foreach (char c in s.ToCharArray())
					{
						if (c == '/' || c == '\\')
						{
							ret = true;
						}
					}
				}
				else
				{
					ret = false;
				}

				if (ret)
				{
					return ret;
				}
				else
				{
					e.Cancel = true;
					MessageBox.Show(Resource.strEnterValidCA, Resource.strPBM);
					if (SmartcardSSOCheckBox.Checked)
					{
						this.SmartcardSSOWinLogonTextBox.Text = "";
						this.SmartcardSSOWinLogonTextBox.Focus();
					}
				}
			}
			catch (Exception ex)
			{
				PrebootLog.GetLog().WriteError(ex.StackTrace);
			}
			return false;
		}

		/// <summary>
		/// Authenticates the selected user with the SSO box text and keeps it as windowsPassword on
		/// success. Codes 1907 and 1330 show their messages and end on the last page; code 1327
		/// only shows its message; other failures count toward the shared three-try limit.
		/// </summary>
		private bool ValidateLogOnUser(CancelEventArgs e)
		{
			bool ret = false;
			string s = "";
			int winError = 0;
			try
			{
				if (SmartcardSSOCheckBox.Checked)
				{
					s = this.SmartcardSSOWinLogonTextBox.Text;
				}

				ret = pm.AuthenciateUser(userName, domain, s, ref winError);

				if (ret)
				{
					windowsPassword = s;
					return true;
				}
				else
				{
					e.Cancel = true;
					if(winError == 1907 || winError == 1330)
					{
						if(winError == 1330)
						{
							MessageBox.Show(Resource.strPasswordExpired, Resource.strPasswordExpiredTitle);
						}
						else
						{
							MessageBox.Show(Resource.strPasswordChange, Resource.strPasswordChangeTitle);
						}
						ErrorPic.Visible = true;
						label10.Text = Resource.strNoEnrollment;
						wizardControl.SelectedIndex = wizardControl.WizardPages.Count-1;
						wizardControl.CloseButton.Focus();
					}
					else if(winError == 1327)
					{
						MessageBox.Show(Resource.strUserAccountRestr, Resource.strUserAccountRestrTitle);
					}
					else
					{
						++countEnter;
						if(countEnter < 3)
						{
							MessageBox.Show(Resource.strWrongWindowPwd, Resource.strPBM);
							if (SmartcardSSOCheckBox.Checked)
							{
								this.SmartcardSSOWinLogonTextBox.Text = "";
								this.SmartcardSSOWinLogonTextBox.Focus();
							}
						}
						else
						{
							countEnter = 0;
							MessageBox.Show(Resource.strExceedWinPwdAttempts);
							ErrorPic.Visible = true;
							label10.Text = Resource.strNoEnrollment;
							wizardControl.SelectedIndex = wizardControl.WizardPages.Count-1;
							wizardControl.CloseButton.Focus();
						}
					}
				}
			}
			catch (Exception ex)
			{
				PrebootLog.GetLog().WriteError(ex.StackTrace);
			}
			return false;
		}

		/// <summary>
		/// If the factory returns null, the current cursor is left as it is.
		/// </summary>
		private void ChangeToWaitCursor(bool show)
		{
			if (show)
			{
				Cursor hourGlassCursor = CursorFactory.GetWaitCursor();
				if(hourGlassCursor != null)
				{
					this.Cursor = hourGlassCursor;
				}
			}
			else
			{
				this.Cursor = Cursors.Default;
			}
		}


		#endregion Private Methods  

		#region Control Event Handlers 

		/// <summary>
		/// Fires for both buttons when the selection moves. The unchecked side sets the other type,
		/// so type is the same whichever handler runs last.
		/// </summary>
		private void EnrollFingerprintRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			if(EnrollFingerprintRadioButton.Checked)
			{
				type = "biometric";
			}
			else
			{
				type = "smartcard";
			}
			wizardControl.EnableNextButton = Status.Yes;
			wizardControl.NextButton.Focus();
		}

		private void EnrollSmartcardRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			if(EnrollSmartcardRadioButton.Checked)
			{
				type = "smartcard";
			}
			else
			{
				type = "biometric";
			}
			wizardControl.EnableNextButton = Status.Yes;
			wizardControl.NextButton.Focus();
		}

		#region Password Text Changed Handlers 

		/// <summary>
		/// In two-box mode Next needs a non-empty match; in one-box mode, for a card that already
		/// has a PIN, Next is always allowed.
		/// </summary>
		private void InsertSmartcardPage_PinTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if(InsertSmartcardPage_reenterPinTextBox.Visible)
			{
				if(InsertSmartcardPage_reenterPinTextBox.Text == InsertSmartcardPage_enterPinTextBox.Text && InsertSmartcardPage_enterPinTextBox.Text != "")
				{
					wizardControl.EnableNextButton = Status.Yes;
				}
				else
				{
					wizardControl.EnableNextButton = Status.No;
				}
			}
			else
			{
				wizardControl.EnableNextButton = Status.Yes;
			}
		}

		/// <summary>
		/// Looks only at this box, so typing here can enable Next even while a required disk box is
		/// still empty.
		/// </summary>
		private void enterPasswordsPage_AdminPasswordTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if(enterPasswordsPage_AdminPasswordTextBox.Text != "")
			{
				wizardControl.EnableNextButton = Status.Yes;
			}
			else
			{
				wizardControl.EnableNextButton = Status.No;
			}
		}

		/// <summary>
		/// Next needs a non-empty admin box and, when a disk password exists, a non-empty disk box
		/// as well.
		/// </summary>
		private void enterPasswordsPage_HardDiskPasswordTextBox_TextChanged(object sender, System.EventArgs e)
		{
			if(enterPasswordsPage_AdminPasswordTextBox.Text != "")
			{
				if(passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
				{
					if(enterPasswordsPage_HardDiskPasswordTextBox.Text != "")
					{
						wizardControl.EnableNextButton = Status.Yes;
					}
					else
					{
						wizardControl.EnableNextButton = Status.No;
					}
				}
				else if(!passwordManager.isPasswordSet(PasswordType.InternalDiskPassword))
				{
					wizardControl.EnableNextButton = Status.Yes;
				}
			}
			else
			{
				wizardControl.EnableNextButton = Status.No;
			}
		}

		/// <summary>
		/// Also drives flagLogOn, which decides whether the SSO page is checked and what
		/// EnrollSmartcard stores on the card.
		/// </summary>
		private void SmartcardSSOCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if(SmartcardSSOCheckBox.Checked)
			{
				SmartcardSSOGroupBox.Enabled = true;
				SmartcardSSOWinLogonTextBox.Focus();
				flagLogOn = true;
			}
			else
			{
				SmartcardSSOGroupBox.Enabled = false;
				flagLogOn = false;
			}
		}

		#endregion

		#endregion

		#region Private Methods

		/// <summary>
		/// Shows the control's Tag text as a popup at the mouse position and marks the request
		/// handled.
		/// </summary>
		private void controlHelpRequested(Object sender, HelpEventArgs hevent)
		{
			Control ctl = (Control)sender;	
			Help.ShowPopup(ctl.Parent, (string)ctl.Tag, hevent.MousePos);
			hevent.Handled=true;
		}

		private void PrebootWizardForm_InputLanguageChanged(object sender, InputLanguageChangedEventArgs e)
		{
			if(isPreboot == false)
			{
				return;
			}

			// While locked in preboot mode, any switch away from English is reverted at once.
			if(inputLangLock)
			{
				if(!pm.isLayoutEnglish())
				{
					this.pm.LoadEnglishLayout();
				}
			}
		}

		private void PrebootWizardForm_Closed(object sender, EventArgs e)
		{
			if(isPreboot == false)
			{
				return;
			}

			// Clears the lock before loading the previous layout, so the language handler does not
			// undo the switch.
			this.inputLangLock = false;
			this.pm.LoadPreviousLayout();
		}

		private void PrebootWizardForm_Activated(object sender, EventArgs e)
		{
			if(isPreboot == false)
			{
				return;
			}

			// Each activation forces English again. If loading fails, the form is disabled apart
			// from Cancel, the lock is released and a warning is shown.
			if(inputLangLock && !this.pm.LoadEnglishLayout())
			{
				DisableForm();
				inputLangLock = false;
				MessageBox.Show(Resource.TitleWarning + ": " + Resource.strBlocked, Resource.TitleWarning);
			}
		}

		private void selectUserPage_passwordTextBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Only moves focus to Next; unlike OnKeyDown, which is not attached to this box, it
			// does not click Next.
			if (e.KeyCode == Keys.Return)
			{
				this.wizardControl.NextButton.Focus();
			}
		}

		/// <summary>
		/// Closes the form here when the helper found no admin rights, since the form cannot be
		/// closed while it is still being constructed.
		/// </summary>
		private void PrebootWizardForm_Load(object sender, EventArgs e)
		{
			if(this.isUserAdmin == false)
			{
				this.Close();
			}
		}
		#endregion

		private void selectUserPage_userNameTextBox_TextChanged(object sender, EventArgs e)
		{
			// Empty text leaves the field unchanged, so clearing the box keeps the last non-empty
			// name.
			if (selectUserPage_userNameTextBox.Text != "")
			{
				userName = selectUserPage_userNameTextBox.Text;
			}
		}

		private void selectUserPage_domainTextBox_TextChanged(object sender, EventArgs e)
		{
			// As with the user name, clearing the box keeps the last non-empty domain.
			if (selectUserPage_domainTextBox.Text != "")
			{
				domain = selectUserPage_domainTextBox.Text;
			}
		}

		private void wizardControl_Load(object sender, EventArgs e)
		{
		
		}
	}
}
