using System;
using PBMCredentialManager;

namespace Wave.Preboot
{
    /// <summary>
    /// The BIOS manager: the BIOS passwords and the BIOS preboot user table. Authenticate opens a
    /// session with the config key (the admin or system password), which the user table changes
    /// go through. Users are kept as lower-case user@domain with the key of their passphrase.
    /// </summary>
    public class TorritixManager : IPasswordManager, IEnroller
    {
        private const int MinPasswordLength = 6;
        // statusPwd bits of VerifyPasswordComplexity: one per broken rule
        private const int BadLength = 1;
        private const int HasAccountName = 2;
        private const int FewClasses = 4;
        private const int NotAscii = 8;
        private const string SpecialChars = "~!@#$%^&*_-+=`|\\(){}[]:;\"'<>,.?/";

        private CBiosPasswords bios = new CBiosPasswordsClass();
        private Ccredentials2 creds = new Ccredentials2Class();
        private bool isAuthenticated = false;
        private string configKey = "";

        private static bool ToBiosType(PasswordType type, out BIOS_PASSWORD_TYPE biosType)
        {
            biosType = BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN;
            if (type == PasswordType.SystemPassword)
                biosType = BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_SYSTEM;
            else if (type == PasswordType.InternalDiskPassword)
                biosType = BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_HDD_MASTER;
            else if (type != PasswordType.AdminPassword)
                return false;
            return true;
        }

        private static string UserKey(string username, string domain)
        {
            return (username + "@" + domain).ToLower();
        }

        public bool isPasswordSet(PasswordType type)
        {
            BIOS_PASSWORD_TYPE biosType;
            return ToBiosType(type, out biosType) && bios.IsBIOSPasswordSet(biosType);
        }

        /// <summary>
        /// A new password is set without an old one.
        /// </summary>
        public bool SetPassword(PasswordType type, String pwd)
        {
            return ChangePassword("", pwd, type);
        }

        /// <summary>
        /// old_pwd is the type's current password or the admin password.
        /// </summary>
        public bool ChangePassword(String old_pwd, String new_pwd, PasswordType type)
        {
            BIOS_PASSWORD_TYPE biosType;
            BIOS_RETURN_TYPE ret = BIOS_RETURN_TYPE.BIOS_RETURN_NOT_SUPPORTED;
            if (ToBiosType(type, out biosType))
                bios.ChangeBIOSPassword(biosType, new_pwd, old_pwd, out ret);
            return ret == BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR;
        }

        public bool VerifyPassword(String pwd, PasswordType type)
        {
            BIOS_RETURN_TYPE ret;
            switch (type)
            {
                case PasswordType.AdminPassword:
                    return bios.VerifyAdminPassword(pwd);
                case PasswordType.SystemPassword:
                    return bios.VerifySystemPassword(pwd);
                case PasswordType.InternalDiskPassword:
                    return bios.VerifyHardDrivePassword(pwd, out ret);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks the config key (admin) first, then the drive password; status is the BIOS return
        /// code (0 correct, 2 interface blocked, 3 bad drive password, 4 bad admin password, 7 no drive).
        /// </summary>
        public bool VerifyHDDPassword(string hdd, string admin, out int status)
        {
            BIOS_RETURN_TYPE ret = BIOS_RETURN_TYPE.BIOS_RETURN_BAD_ADMIN_PASSWORD;
            bool verified = creds.Authenticate(admin) && bios.VerifyHardDrivePassword(hdd, out ret);
            status = (int)ret;
            return verified;
        }

        public bool Authenticate(string pwd)
        {
            isAuthenticated = creds.Authenticate(pwd);
            if (isAuthenticated)
                configKey = pwd;
            return isAuthenticated;
        }

        public bool getIsAuthenticated()
        {
            return isAuthenticated;
        }

        public bool AdminRequiredForEnrollment
        {
            get { return bios.IsAdminPasswordRequired(); }
        }

        public int MaxPasswordLength(PasswordType type)
        {
            BIOS_PASSWORD_TYPE biosType;
            return ToBiosType(type, out biosType) ? bios.MaxPasswordLength(biosType) : 0;
        }

        public bool IsDrivePwdCapable()
        {
            return bios.IsHardDrivePasswordSupported();
        }

        public string ServiceTag()
        {
            return creds.ServiceTag();
        }

        public AuthType SupportedAuthType
        {
            get { return (AuthType)creds.SupportedAuthType; }
        }

        /// <summary>
        /// The auth type the next enrolled users are recorded with.
        /// </summary>
        public AuthType SetSupportedAuthType
        {
            set { creds.SupportedAuthType = (PBM_AUTH_TYPE)value; }
        }

        public bool EnrollUser(String username, String domain, String passphrase)
        {
            return EnrollUser(username, domain, Utils.CreateKeyByte_16(passphrase));
        }

        public bool EnrollUser(String username, String domain, byte[] key)
        {
            return creds.EnrollUser(configKey, UserKey(username, domain), key);
        }

        public bool IsUserEnrolled(String username, String domain)
        {
            return creds.IsUserEnrolled(UserKey(username, domain));
        }

        public bool DeleteUser(String username, String domain)
        {
            return creds.DeleteUser(configKey, UserKey(username, domain));
        }

        public bool VerifyPassphrase(String username, String domain, String phrase)
        {
            return creds.VerifyUserKey(UserKey(username, domain), Utils.CreateKeyByte_16(phrase));
        }

        public bool ChangePassphrase(String username, String domain, String phrase)
        {
            return IsUserEnrolled(username, domain) && EnrollUser(username, domain, phrase);
        }

        public int UsersEnrolled()
        {
            return creds.NumberOfUsersEnrolled();
        }

        public int UsersAllowed()
        {
            return creds.NumberOfUsersAllowed();
        }

        /// <summary>
        /// statusPwd: the broken rules' bits (0 when none); statusLen: the type's maximum length.
        /// </summary>
        public bool VerifyPasswordComplexity(String oldPwd, String newPwd, PasswordType type, out int statusPwd, out int statusLen)
        {
            statusLen = MaxPasswordLength(type);
            statusPwd = 0;
            if (newPwd.Length < MinPasswordLength || newPwd.Length > statusLen)
                statusPwd |= BadLength;
            string account = Environment.UserName.ToLower();
            if (account.Length >= 3 && newPwd.ToLower().Contains(account))
                statusPwd |= HasAccountName;
            int upper = 0, lower = 0, digit = 0, special = 0;
            foreach (char c in newPwd)
            {
                if (c >= 'A' && c <= 'Z') upper = 1;
                else if (c >= 'a' && c <= 'z') lower = 1;
                else if (c >= '0' && c <= '9') digit = 1;
                else if (SpecialChars.IndexOf(c) >= 0) special = 1;
                else if (c < ' ' || c > '~') statusPwd |= NotAscii;
            }
            if (upper + lower + digit + special < 3)
                statusPwd |= FewClasses;
            return statusPwd == 0;
        }

        /// <summary>
        /// The rules behind VerifyPasswordComplexity's statuses: length min..max, ASCII only, no
        /// account name, no required case mix, and a class counts from one character of it.
        /// </summary>
        public void PasswordComplexityRules(int statusPwd, int statusLen, out int min, out int max, out bool asciiOnly,
            out bool noPid, out bool mixCase, out int digits, out int upper, out int lower, out int special)
        {
            min = MinPasswordLength;
            max = statusLen;
            asciiOnly = true;
            noPid = true;
            mixCase = false;
            digits = 1;
            upper = 1;
            lower = 1;
            special = 1;
        }
    }
}
