/*
 * Exposes preboot and BIOS password management as a COM-visible object, combining credential,
 * password and device managers with Win32 calls for logon checks and keyboard layouts. The
 * constructor captures the current keyboard layout name and opens the Lsa registry key; later
 * calls read that state back, so the layout restored by LoadPreviousLayout is the one active when
 * the object was built. Password configuration decides which dialog to show from which passwords
 * are already set, the TDM state and the caller's administrator role. Enrollment runs an external
 * wizard process with quoted command line arguments and blocks until it exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Threading;
using PBMCredentialManager;
using System.Diagnostics;
using Microsoft.Win32;
using Wave.SecureLoginSupport;


namespace Wave.Preboot
{
    /// <summary>
    /// COM callers create this class through the ProgId; the constructor throws if any of its
    /// managers cannot be created, so a failed creation surfaces to the COM client after the stack
    /// trace is logged.
    /// </summary>
    [Guid("d4d207a5-cde3-4bf4-b423-aba5e2241ea7")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Wave.Preboot.PrebootManager")]
    [ComVisible(true)]
    public class PrebootManager : IPrebootManager
    {
        private static string InternalDiskPasswordKey = "DiskPassword";
        private static string ModBayDiskPasswordKey = "ModBayDiskPassword";
        private static string AdminPasswordKey = "AdminPassword";
        private static string SystemPasswordKey = "SystemPassword";
        private static string CardUserPinKey = "CardUserPin";
        private static string CardMaintenancePinKey = "CardMaintenancePin";
        
        private const UInt32 KLF_ACTIVATE = 0x00000001;
        private const UInt32 KLF_REPLACELANG = 0x00000010;
        private const UInt32 KLF_SETFORPROCESS = 0x00000100;
        private const string LANG_EN_US = "00000409";
        private const int KL_NAMELENGTH = 9;

        private const UInt32 PROCESSOR_X64 = 2;
        private const UInt32 PROCESSOR_X86 = 1;
        private const UInt32 PROCESSOR_NONE = 0;

        private String prevLayout;
        private Hashtable map;
        private int usersEnrolled = 0;
        private IPasswordManager pwdmgr;
        private TorritixManager dm = null;
        private RegistryKey LocalSettingReg;
        private Ccredentials2 PBMCreds2;
        private CBiosPasswords BiosPasswords;
        public string SystemPassword = "";
        public uint E_NOTIMPL = 0x80004001;

        /********** imported methods **********/
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(
            string pszUsername,
            string pszDomain,
            string pszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken
            );

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern IntPtr LoadKeyboardLayout(string pwszKLID, uint Flags);

        [DllImport("user32.dll")]
        private static extern long GetKeyboardLayoutName(System.Text.StringBuilder pwszKLID);

        [DllImport("user32.dll")]
        private static extern IntPtr GetKeyboardLayout(uint idThread);

        [DllImport("SecureLoginSupport.dll")]
        public static extern int GetState();

        /********** imported methods **********/

        public static void Main(string[] args)
        {
            // As a standalone program it only shows the advanced settings dialog.
            PrebootManager pbm = new PrebootManager();
            pbm.AdvancedSettings();
        }

        /// <summary>
        /// pwdmgr and dm are two separate TorritixManager instances; password queries go through
        /// pwdmgr and device queries through dm. Any failure here is logged and rethrown, leaving
        /// no partly built object.
        /// </summary>
        public PrebootManager()
        {
            try
            {
                pwdmgr = new TorritixManager();
                dm = new TorritixManager();
                // Captured once here; LoadPreviousLayout restores this exact layout name later, so
                // it reflects the layout active at construction, not at dialog time.
                prevLayout = GetCurrentLayoutName();
                // OpenSubKey with one argument opens the key read-only; limitBlankPassword reads
                // from this handle for the object's lifetime.
                LocalSettingReg = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Control\Lsa");
                usersEnrolled = 0;
                map = new Hashtable();
                map[PasswordType.InternalDiskPassword] = InternalDiskPasswordKey;
                map[PasswordType.ModBayDiskPassword] = ModBayDiskPasswordKey;
                map[PasswordType.AdminPassword] = AdminPasswordKey;
                map[PasswordType.SystemPassword] = SystemPasswordKey;
                map[PasswordType.CardUserPin] = CardUserPinKey;
                map[PasswordType.CardMaintenancePin] = CardMaintenancePinKey;
                PBMCreds2 = new Ccredentials2Class();
                BiosPasswords = new CBiosPasswordsClass();
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Any nonzero state counts as enabled, so only a state of exactly 0 returns false.
        /// </summary>
        public bool isSecureLogonEnabled()
        {
            LoginManagerClass lm = new LoginManagerClass();
            int state = lm.GetState();

            if (state == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// The SSO policy and the Vista CAD setting are changed only when the caller holds the
        /// Administrator role; otherwise the call silently does nothing. Exceptions are logged and
        /// not rethrown.
        /// </summary>
        public void EnableSSO( Boolean bEnable )
        {
            try
            {
                CAutoLogonPolicy objCAutoLogonPolicy = new CAutoLogonPolicyClass();

                if (checkAdminPrivilege())
                {
                    objCAutoLogonPolicy.SetSSOPolicy(bEnable);

                    // On Vista the CAD setting is switched together with SSO, on when enabling and
                    // off when disabling.
                    if (WavePolicyHelper.IsVistaOS())
                    {
                        if (bEnable)
                            WavePolicyHelper.TurnVistaDisableCADOn();
                        else
                            WavePolicyHelper.TurnVistaDisableCADOff();
                    }
                }
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
        }

        private String GetCurrentLayoutName()
        {
            // KL_NAMELENGTH is 9: eight hex digits of the layout name plus the terminating null.
            System.Text.StringBuilder klid = new System.Text.StringBuilder(KL_NAMELENGTH);

            PrebootManager.GetKeyboardLayoutName(klid);
            return klid.ToString();
        }

        public bool LoadEnglishLayout()
        {
            // The three flags occupy distinct bits, so adding them equals OR-ing them: 0x1 + 0x10
            // + 0x100 = 0x111. A non-null layout handle means the load succeeded.
            if (PrebootManager.LoadKeyboardLayout(PrebootManager.LANG_EN_US, PrebootManager.KLF_ACTIVATE + PrebootManager.KLF_REPLACELANG + PrebootManager.KLF_SETFORPROCESS) != IntPtr.Zero)
                return true;
            else
                return false;
        }

        public bool LoadPreviousLayout()
        {
            if (PrebootManager.LoadKeyboardLayout(prevLayout, PrebootManager.KLF_ACTIVATE + PrebootManager.KLF_REPLACELANG + PrebootManager.KLF_SETFORPROCESS) != IntPtr.Zero)
                return true;
            else
                return false;
        }

        public bool isLayoutEnglish()
        {
            Trace.WriteLine("Enter isLayoutEnglish");
            Trace.WriteLine("GetCurrentLayoutName() = " + GetCurrentLayoutName());

            // Thread id 0 asks for the layout of the calling thread.
            UInt64 hkl = (UInt64)PrebootManager.GetKeyboardLayout(0).ToInt64();
            // Only the low 16 bits of the handle carry the language id; for example a handle of
            // 0x04090409 gives 0x0409 (1033) and returns true, while 0x04070407 gives 0x0407 and
            // returns false.
            UInt32 lang = (UInt32)(hkl & 0xffffffff) & 0x0000ffff;
            Trace.WriteLine("GetKeyboardLayout hkl = " + hkl.ToString("X") + " lang = " + lang.ToString("X"));

            if (lang == 1033)   // 0409 is the Language ID for English
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns an empty string when the device manager throws.
        /// </summary>
        public string getServiceTag()
        {
            string sServiceTag = "";

            try
            {
                sServiceTag = dm.ServiceTag();
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
            return sServiceTag;
        }

        /// <summary>
        /// Maps the device's supported authentication type to a localized label; any other type, or
        /// an exception, yields an empty string.
        /// </summary>
        public string getAuthType()
        {
            String sAuthType = "";

            try
            {
                if (dm.SupportedAuthType == AuthType.Smartcard)
                {
                    sAuthType = Resource.strSmartcard;
                }
                else if (dm.SupportedAuthType == AuthType.Biometric)
                {
                    sAuthType = Resource.strFingerprint;
                }
                else if (dm.SupportedAuthType == AuthType.Both)
                {
                    sAuthType = Resource.strSMOrFP;
                }
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
            return sAuthType;
        }
        /// <summary>
        /// Returns 0 when the credential query throws.
        /// </summary>
        public int getUserAllowed()
        {
            int num_allowed = 0;

            try
            {
                num_allowed = PBMCreds2.NumberOfUsersAllowed();
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
            return num_allowed;
        }
        /// <summary>
        /// The count is cached in usersEnrolled, so on failure this returns the last count read
        /// successfully, or 0 if none was ever read.
        /// </summary>
        public int getUserEnrolled()
        {                        
            try
            {
                usersEnrolled = PBMCreds2.NumberOfUsersEnrolled();
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
            return usersEnrolled;
        }
        // check if TDM lock on start is enabled
        private bool checkTDMIsSet()
        {
            bool isSet = false;
            try
            {
                // Exceptions from the TDM helper are swallowed, so any failure reads as not set.
                if (TdmHelper.TdmLockOnStartEnabled())
                {
                    isSet = true;
                }
            }
            catch (Exception)
            {
            }
            return isSet;
        }
        // check if the TDM is initialized
        private bool checkTDMIsInit()
        {
            bool isInit = false;
            try
            {
                // Exceptions are swallowed here too, so a failing query reads as not initialized.
                isInit = TdmHelper.TdmInitialized();
            }
            catch (Exception)
            {
            }
            return isInit;
        }
        public void EnrollUser()
        {
            // An empty dictionary makes InvokeEnrollmentWizard pass only the --config argument.
            Dictionary<string, string> emptyDict = new Dictionary<string, string>();
            emptyDict.Clear();
            InvokeEnrollmentWizard(emptyDict);
        }

        // Enrolls Preboot FP: not supported
        public void EnrollPrebootFP()
        {
            try
            {
                // The unsigned HRESULT is reinterpreted as a negative int (0x80004001 becomes
                // -2147467263), so a COM caller receives E_NOTIMPL after the catch logs and
                // rethrows it.
                throw new COMException("", (int)E_NOTIMPL);
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
                throw;
            }
        }
        /// <summary>
        /// Chooses between a change and a create dialog, applies blocking rules for admin, system
        /// and internal disk passwords, and shows the dialog only to administrators. Exceptions are
        /// logged and rethrown to the caller.
        /// </summary>
        public void ConfigurePassword(PasswordType type)
        {
            try
            {
                // An internal disk password is refused up front when the drive cannot hold one.
                if ((type == PasswordType.InternalDiskPassword) && (!dm.IsDrivePwdCapable()))
                {
                    Wave.Globalization.MessageBox.Show(Resource.strWarningPassword1, Resource.TitleWarning);
                    return;
                }

                Form f;
                // An existing password is always edited through ChangePasswordForm, skipping the
                // rules below.
                if (pwdmgr.isPasswordSet(type))
                {
                    f = new ChangePasswordForm(type, pwdmgr);
                }
                else
                {
                    // Matches by enum member name. An admin password may not be created once a
                    // system or internal disk password already exists.
                    if (type.ToString() == "AdminPassword")
                    {
                        if (pwdmgr.isPasswordSet(PasswordType.SystemPassword))
                        {
                            Wave.Globalization.MessageBox.Show(Resource.strNoAdminAllow, Resource.strPBM);
                            return;
                        }
                        if (pwdmgr.isPasswordSet(PasswordType.InternalDiskPassword))
                        {
                            Wave.Globalization.MessageBox.Show(Resource.strNoAdminAllowHDD, Resource.strPBM);
                            return;
                        }
                    }
                    // With no system password yet and admin required for enrollment, the change
                    // dialog is used even for a new password; otherwise the create dialog gets
                    // this manager as well.
                    if (!pwdmgr.isPasswordSet(PasswordType.SystemPassword) && dm.AdminRequiredForEnrollment)
                    {
                        f = new ChangePasswordForm(type, pwdmgr);
                    }
                    else
                    {
                        f = new CreatePasswordForm(type, pwdmgr, this);
                    }
                }
                // TDM checks run after the form is chosen. Creating a first system password while
                // TDM lock on start is enabled needs a Yes confirmation, and an internal disk
                // password is refused once TDM is initialized.
                bool TDMIsSet = checkTDMIsSet();
                if (type.ToString() == "SystemPassword")
                {
                    if (TDMIsSet)
                    {
                        if (!isPasswordSet(PasswordType.SystemPassword))
                        {
                            if (Wave.Globalization.MessageBox.Show(Resource.strWarningTDMInit, Resource.strPBM, System.Windows.Forms.MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                            {
                                return;
                            }
                        }
                    }
                }
                else if (type.ToString() == "InternalDiskPassword")
                {
                    if( checkTDMIsInit() )
                    {
                        Wave.Globalization.MessageBox.Show(Resource.strErrorTDMInit, Resource.strPBM);
                        return;
                    }
                }

                // Non-administrators get a message instead of the dialog, but the form is still
                // disposed below.
                bool isAdmin = checkAdminPrivilege();
                if (isAdmin)
                {
                    f.ShowDialog();
                }
                else
                {
                    Wave.Globalization.MessageBox.Show(Resource.strNonAdminPrivilege1, Resource.strPBM);
                }
                f.Dispose();
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
                throw;
            }
        }

        public void AdvancedSettings()
        {
            AdvancedSettings dlg = new AdvancedSettings();
            dlg.ShowDialog();
            dlg.Dispose();
        }

        public bool isPasswordSet(PasswordType type)
        {
            return pwdmgr.isPasswordSet(type);
        }

        /// <summary>
        /// The same flag ConfigurePassword uses to pick ChangePasswordForm for a password not yet
        /// set.
        /// </summary>
        public bool AdminReqForChange()
        {
            return dm.AdminRequiredForEnrollment;
        }

        /**
         * checkSimulation()
         * Simulating the setting of bios pws is not supported,
         * so this always returns false.
         */
        public bool checkSimulation()
        {
            bool canSimulate = false;
            return canSimulate;
        }

        /// <summary>
        /// Returns true only when the current Windows principal is in the built-in Administrator
        /// role; any security or other exception gives false.
        /// </summary>
        public bool checkAdminPrivilege()
        {
            bool admin = false;
            try
            {
                AppDomain myDomain = Thread.GetDomain();
                // The policy is set first so Thread.CurrentPrincipal yields a WindowsPrincipal; if
                // it does not, the cast throws and the outer catch returns false.
                myDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                WindowsPrincipal myPrincipal = (WindowsPrincipal)Thread.CurrentPrincipal;
                // Walks every built-in role and tests only the one named Administrator, returning
                // at the first positive match.
                Array roles = Enum.GetValues(typeof(WindowsBuiltInRole));
                foreach (Object r in roles)
                    try
                    {
                        if (r.ToString() == "Administrator")
                        {
                            admin = myPrincipal.IsInRole((WindowsBuiltInRole)r);
                            if (admin)
                                return admin;
                        }
                    }
                    catch (System.Security.SecurityException e)
                    {
                        Console.WriteLine(e.Message);
                        PrebootLog.GetLog().WriteError(e.StackTrace);
                        return false;
                    }
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reports whether the credentials can log on; the token is only checked for and closed,
        /// never kept. On failure nErrorCode holds the Win32 error, while a managed exception
        /// returns false with nErrorCode still 0.
        /// </summary>
        public bool AuthenciateUser(string sUsername, string sDomain, string sPassword, ref int nErrorCode)
        {
            nErrorCode = 0;

            IntPtr tokenHandle = IntPtr.Zero;
            bool returnValue = false;

            // An empty domain means a local account on this machine; a null domain is passed
            // through unchanged.
            if (sDomain == "")
                sDomain = System.Environment.MachineName;

            try
            {
                returnValue = PrebootManager.LogonUser(
                    sUsername,
                    sDomain,
                    sPassword,
                    2,
                    0,
                    ref tokenHandle        // Security Handle
                    );

                if (returnValue == false)
                {
                    // Readable because the import sets SetLastError = true.
                    nErrorCode = Marshal.GetLastWin32Error();
                }
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }
            finally
            {
                // Runs on every path so a token obtained from a successful logon is always
                // released.
                if (tokenHandle != IntPtr.Zero)
                {
                    CloseHandle(tokenHandle);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads limitblankpassworduse from the Lsa key: a value of 1 gives true, any other value
        /// gives false.
        /// </summary>
        public bool limitBlankPassword()
        {
            bool limited = true;

            try
            {
                // A missing value or key makes this throw, and the catch then reports false.
                string limitBlankValue = LocalSettingReg.GetValue("limitblankpassworduse").ToString();

                if (limitBlankValue == @"1")
                {
                    limited = true;
                }
                else
                {
                    limited = false;
                }
            }
            catch (Exception e)
            {
                limited = false;
                PrebootLog.GetLog().WriteError(e.StackTrace);
            }

            return limited;
        }
        /// <summary>
        /// Returns the complexity check result unchanged; the dialogs are only informational. On
        /// failure the user may answer Yes to see the rules behind the status codes.
        /// </summary>
        public bool VerifyPasswordComplexity(String oldPwd, String newPwd, PasswordType pwdType)
        {
            bool success = false;
            int status_pwd = -1;
            int status_len = -1;

            success = dm.VerifyPasswordComplexity(oldPwd, newPwd, pwdType, out status_pwd, out status_len);

            if (!success)
            {
                string text = Resource.strPasswordComplexityError;
               
                // The default button is the second one (No), so pressing Enter skips the rule
                // details.
                if (Wave.Globalization.MessageBox.Show(text, Resource.strPBM, MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                {
                    int min,
                    max;
                    int numDigits,
                        numUpperCaseAlpha,
                        numLowerCaseAlpha;
                    int numSpecial;

                    bool ASCII_ONLY;
                    bool NO_PID;
                    bool MIX_CASE;

                    dm.PasswordComplexityRules(status_pwd, status_len,
                        out min,
                        out max,
                        out ASCII_ONLY,
                        out NO_PID,
                        out MIX_CASE,
                        out numDigits,
                        out numUpperCaseAlpha,
                        out numLowerCaseAlpha,
                        out numSpecial);

                    // The resource string's placeholders 0 to 8 are filled in this order, from min
                    // length to special character count.
                    text = string.Format(Resource.strPasswordComplexityRules,
                        min,
                        max,
                        ASCII_ONLY,
                        NO_PID,
                        MIX_CASE,
                        numDigits,
                        numUpperCaseAlpha,
                        numLowerCaseAlpha,
                        numSpecial);

                    Wave.Globalization.MessageBox.Show(text, Resource.strPBM, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            return success;
        }
        public int getBackupCV()
        {
            int result = 0;
            return result;
        }

        public void BackupCV()
        {
        }
        /// <summary>
        /// This function hides ALL BIOS passwords, but only if the BIOS
        /// allows passwords to do so.
        /// </summary>
        public bool HideBiosPasswords()
        {
            // first try hiding our passwords
            if (BiosPasswords.Hide())
            {
                return true;
            }

            // if hide failed, check whether the passwords are hidden anyway
            CBiosPasswords passwords = new CBiosPasswordsClass();
            // A fresh instance queries support again; only when both admin and hard drive password
            // support report false is the hide treated as done.
            if ((passwords.IsAdminPasswordSupported() == false) &&
                (passwords.IsHardDrivePasswordSupported() == false))
            {
                // success! already hidden
                return true;
            }

            // we probably need administrator privilege
            return false;
        }

        /// <summary>
        /// Offers enrollment only when no user is enrolled yet, passing the current SystemPassword
        /// field (empty by default) and a flag of "1" to bypass system password authentication.
        /// </summary>
        public void QueryEnrollment()
        {
            if (getUserEnrolled() == 0)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                    "“Preboot Authentication has been enabled, please click Yes to enroll fingerprints or press No to skip fingerprint enrollment.",
                    Resource.strPBM, System.Windows.Forms.MessageBoxButtons.YesNo);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    Dictionary<string, string> props = new Dictionary<string, string>();
                    props.Add("bios_system_password", this.SystemPassword);
                    props.Add("bypass_system_password_auth", "1");
                    InvokeEnrollmentWizard(props);
                }                
            }
        }

        // escapes a value so it stays a single quoted command line argument
        private static string EscapeArgumentValue(string value)
        {
            // A null value becomes an empty argument value.
            if (value == null)
                return "";
            // Each quote gets a backslash and any backslashes right before it are doubled, so a\"b
            // becomes a\\\"b and is read back as a\"b inside the surrounding quotes.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote added by
            // the caller; abc\ becomes abc\\.
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        /// <summary>
        /// Launches the enrollment wizard with the config file and one --s key="value" argument per
        /// entry, and blocks until the wizard exits. Exceptions are logged and rethrown.
        /// </summary>
        public void InvokeEnrollmentWizard(Dictionary<string, string> props)
        {
            bool TDMIsSet = checkTDMIsSet();

            try
            {
                // With TDM lock on start enabled and no system password, enrollment runs only if
                // the user answers Yes.
                if (TDMIsSet)
                {
                    if (!isPasswordSet(PasswordType.SystemPassword))
                    {
                        if (Wave.Globalization.MessageBox.Show(Resource.strWarningEnrollingTDMInit, Resource.strPBM, System.Windows.Forms.MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                        {
                            return;
                        }
                    }
                }

                // The process-wide current directory is saved so it can be put back after the
                // wizard exits.
                string path = Environment.CurrentDirectory;
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string authMgrPath = programFiles + @"\Fabrikam Security\Authentication Manager";

                Process p = new Process();
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.WorkingDirectory = authMgrPath;
                Environment.CurrentDirectory = authMgrPath;
                // The config path is wrapped in quotes because it contains spaces.
                p.StartInfo.Arguments = @"--config """ + programFiles + @"\Fabrikam Security\Preboot Manager\pbmew.xml""";
                if (props.Count != 0)
                {
                    String argsToAdd = "";
                    foreach (KeyValuePair<string, string> pair in props)
                    {
                        argsToAdd += " ";
                        // Keys are added as they are; only values are escaped. For example
                        // {"bypass_system_password_auth": "1"} adds --s
                        // bypass_system_password_auth="1".
                        argsToAdd += @"--s " + pair.Key + "=\"" + EscapeArgumentValue(pair.Value) + @"""";
                    }
                    p.StartInfo.Arguments += argsToAdd;
                }
                p.StartInfo.FileName = authMgrPath + @"\uew.exe";
                p.Start();
                // Blocks the calling thread until the wizard process ends.
                p.WaitForExit();
                p.Dispose();
                Environment.CurrentDirectory = path;
            }
            catch (Exception e)
            {
                PrebootLog.GetLog().WriteError(e.StackTrace);
                throw;
            }
        }
    }
}
