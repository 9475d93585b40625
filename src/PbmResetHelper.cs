/*
 * Exposes BIOS password checks, verification and resets to COM callers, passing each request to a
 * CBiosPasswordsClass instance. The constructor decides once, from CPluginInfo.HidePlugin(),
 * whether BIOS operations are enabled, and that flag gates every typed method. The string methods
 * turn a password name into a PasswordType and hand it to the matching typed overload, so both
 * entry paths share the same gate and results.
 */
using System;
using System.Runtime.InteropServices;
using PBMCredentialManager;

namespace Wave.Preboot
{
    [ProgId("Wave.Preboot.PbmResetHelper")]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("FEB44CF1-FB87-4ff0-83FA-DE040CDB0F60")]
    [ComVisible(true)]
    public class PbmResetHelper : IPbmResetHelper
    {
        /// <summary>
        /// Set only in the constructor; while false, every query, verification and reset returns
        /// false without touching CBiosPasswordsClass.
        /// </summary>
        private bool   isBiosFunctional = false;

        /// <summary>
        /// BIOS operations are enabled only when HidePlugin() returns false; a true result leaves
        /// the flag false.
        /// </summary>
        public PbmResetHelper() {
            try {
                CPluginInfo pi = new CPluginInfo();
                if (pi.HidePlugin() == false) {
                    //Hide plugin is not enabled
                    isBiosFunctional = true;
                }
            } catch (Exception ex) {
                // Any failure, including one while creating CPluginInfo, logs the stack trace and
                // is rethrown, so construction fails instead of yielding an object with the flag
                // left false.
                PrebootLog plog = PrebootLog.GetLog();
                plog.WriteError(ex.StackTrace);
                throw;
            }
        }

        #region Exposed methods to function in IPbmResetHelper COM object
        /// <summary>
        /// Asks the BIOS object whether an admin password is required, and reports false when BIOS
        /// operations are disabled.
        /// </summary>
        public bool IsPwdChangeDenied() {
            if (!isBiosFunctional) {
                return false;
            }
            CBiosPasswordsClass pwdObj = new CBiosPasswordsClass();
            return pwdObj.IsAdminPasswordRequired();
        }
        /// <summary>
        /// Names must match exactly and are case-sensitive. For example, "SystemPassword" maps to
        /// PasswordType.SystemPassword, while "systempassword" or null falls to default. VerifyPwd
        /// and ResetPwd use the same mapping.
        /// </summary>
        public bool IsPwdSet(string type) {
            PasswordType pwdType = PasswordType.AdminPassword;
            switch(type) {
                case "AdminPassword":
                    pwdType = PasswordType.AdminPassword;
                    break;
                case "SystemPassword":
                    pwdType = PasswordType.SystemPassword;
                    break;
                case "InternalDiskPassword":
                    pwdType = PasswordType.InternalDiskPassword;
                    break;
                // An unknown name returns false at once, so callers cannot tell it apart from an
                // unset password or a disabled BIOS.
                default:
                    return false;
            }
            return IsPwdSet(pwdType);
        }
        public bool VerifyPwd(string type, string password) {
            PasswordType pwdType = PasswordType.AdminPassword;
            switch(type) {
                case "AdminPassword":
                    pwdType = PasswordType.AdminPassword;
                    break;
                case "SystemPassword":
                    pwdType = PasswordType.SystemPassword;
                    break;
                case "InternalDiskPassword":
                    pwdType = PasswordType.InternalDiskPassword;
                    break;
                default:
                    return false;
            }
            return VerifyPwd(pwdType, password);
        }
        public bool ResetPwd(string type, string password) {
            PasswordType pwdType = PasswordType.AdminPassword;
            switch(type) {
                case "AdminPassword":
                    pwdType = PasswordType.AdminPassword;
                    break;
                case "SystemPassword":
                    pwdType = PasswordType.SystemPassword;
                    break;
                case "InternalDiskPassword":
                    pwdType = PasswordType.InternalDiskPassword;
                    break;
                default:
                    return false;
            }
            return ResetPwd(pwdType, password);
        }
        #endregion
        #region Implementation details for COM wrapper
        /*** 
         * This function is to check if BIOS password exists
         * @param  type      [in] type of BIOS password
         * @return true if the BIOS password is set. If the BIOS is not functional, return false.
         * */
        public bool IsPwdSet(PasswordType type) {
            if (!isBiosFunctional) {
                return false;
            }
            // A new BIOS object is created on each call, and no instance is kept between calls.
            CBiosPasswordsClass pwdObj = new CBiosPasswordsClass();
            switch(type) {
                case PasswordType.AdminPassword:
                    return pwdObj.IsBIOSPasswordSet(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN);
                case PasswordType.SystemPassword:
                    return pwdObj.IsBIOSPasswordSet(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_SYSTEM);
                case PasswordType.InternalDiskPassword:
                    // InternalDiskPassword is checked as the HDD master password.
                    return pwdObj.IsBIOSPasswordSet(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_HDD_MASTER);
                default:
                    return false;
            }
        }
        /*** 
         * This function is to check the given password is identical with the BIOS password.
         * @param  type      [in] type of BIOS password
         * @param  password  [in] password to verify
         * @return if this method executes successfully, it returns the result. If fail, return false.
         * */
        public bool VerifyPwd(PasswordType type, string password) {
            if (!isBiosFunctional) {
                return false;
            }
            CBiosPasswordsClass pwdObj = new CBiosPasswordsClass();
            switch(type) {
                case PasswordType.AdminPassword:
                    return pwdObj.VerifyAdminPassword(password);
                case PasswordType.SystemPassword:
                    return pwdObj.VerifySystemPassword(password);
                // Disk passwords are never verified here; this case returns false whatever
                // password is given.
                case PasswordType.InternalDiskPassword:
                    return false;
                default:
                    return false;
            }
        }
        /*** 
         * This function is to change BIOS password into the given value.
         * @param  type      [in] type of BIOS password
         * @param  password  [in] new password
         * */
        public bool ResetPwd(PasswordType type, string password) {
            if (!isBiosFunctional) {
                return false;
            }
            // The out argument is only assigned inside a case. This starting value keeps ret
            // definitely assigned when a type matches no case, and the result then rests only on
            // comparing it with BIOS_RETURN_NO_ERROR.
            BIOS_RETURN_TYPE ret = (BIOS_RETURN_TYPE)(-1);
            CBiosPasswordsClass pwdObj = new CBiosPasswordsClass();
            switch(type) {
                case PasswordType.AdminPassword:
                    // Each case passes the new password with an empty string as the third
                    // argument. Success is judged only from ret.
                    pwdObj.ChangeBIOSPassword(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN, password, "", out ret);
                    break;
                case PasswordType.SystemPassword:
                    pwdObj.ChangeBIOSPassword(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_SYSTEM, password, "", out ret);
                    break;
                case PasswordType.InternalDiskPassword:
                    pwdObj.ChangeBIOSPassword(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_HDD_MASTER, password, "", out ret);
                    break;
            }
            // Any BIOS return code other than BIOS_RETURN_NO_ERROR is reported as false, so the
            // specific code is not passed back to the caller.
            if (ret == BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR) {
                return true;
            } else {
                return false;
            }
        }
        #endregion
    }
}
