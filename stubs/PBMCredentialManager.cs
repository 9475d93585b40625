// Stand-in for the BIOS and preboot credential service library (namespace PBMCredentialManager):
// BIOS passwords, the BIOS preboot user table, service tag, auth type, single sign-on policy and
// plug-in info. State: stand-in device "bios" ("bios.txt"), keys (a missing key takes the default):
//   admin_password, system_password, hdd_password: the set values, empty = not set;
//   admin_max, system_max, hdd_max=32: maximum lengths; supported=admin,system,hdd: the types the
//   BIOS has; hidden=0: passwords hidden from the OS (Hide succeeds); admin_required=0: the admin
//   password is required to enroll users and to set or change the other passwords;
//   hdd_present=1: an internal drive; hdd_failures=0: wrong drive passwords in a row (5 block the
//   drive interface until cleared);
//   users_allowed=8: size of the preboot user table; user.<user@domain>=<key hex>,<auth type>: an
//   enrolled user (lower case); auth_type=both: biometric, smartcard, both or none; service_tag=;
//   sso_enabled=0, sso_allowed=1: single sign-on on, and changeable; plugin_hidden=0.
// The config key is the admin password, or the system password while the admin password is not
// required; with neither set the BIOS is open. A password is changed with its old value or the admin
// password, or reset with an empty old value; while the admin password is required, only with it.
using System;
using System.Linq;
using Stubs;

namespace PBMCredentialManager
{
    public enum BIOS_PASSWORD_TYPE
    {
        BIOS_PASSWORD_TYPE_BIOS_ADMIN,
        BIOS_PASSWORD_TYPE_SYSTEM,
        BIOS_PASSWORD_TYPE_HDD_MASTER
    }

    // The drive check's values are the status codes the enrollment wizard reads.
    public enum BIOS_RETURN_TYPE
    {
        BIOS_RETURN_NO_ERROR = 0,
        BIOS_RETURN_NOT_SUPPORTED = 1,
        BIOS_RETURN_INTERFACE_BLOCKED = 2,
        BIOS_RETURN_BAD_HDD_PASSWORD = 3,
        BIOS_RETURN_BAD_ADMIN_PASSWORD = 4,
        BIOS_RETURN_BAD_PASSWORD = 5,
        BIOS_RETURN_BAD_LENGTH = 6,
        BIOS_RETURN_HDD_NOT_PRESENT = 7
    }

    // Same order as Wave.Preboot.AuthType.
    public enum PBM_AUTH_TYPE
    {
        PBM_AUTH_BIOMETRIC,
        PBM_AUTH_SMARTCARD,
        PBM_AUTH_BOTH,
        PBM_AUTH_NONE
    }

    public interface CBiosPasswords
    {
        bool IsBIOSPasswordSet(BIOS_PASSWORD_TYPE type);
        bool VerifyAdminPassword(string password);
        bool VerifySystemPassword(string password);
        bool VerifyHardDrivePassword(string password, out BIOS_RETURN_TYPE ret);
        void ChangeBIOSPassword(BIOS_PASSWORD_TYPE type, string newPassword, string oldPassword, out BIOS_RETURN_TYPE ret);
        int MaxPasswordLength(BIOS_PASSWORD_TYPE type);
        bool IsAdminPasswordRequired();
        bool IsAdminPasswordSupported();
        bool IsHardDrivePasswordSupported();
        bool Hide();
    }

    public class CBiosPasswordsClass : CBiosPasswords
    {
        internal const string Device = "bios";
        static readonly string[] Names = { "admin", "system", "hdd" };
        const int MaxHddFailures = 5;

        internal static string Value(BIOS_PASSWORD_TYPE type)
        {
            return StubState.Get(Device, Names[(int)type] + "_password", "");
        }

        // the admin password is set and required for changes and enrollment
        static bool AdminLocked()
        {
            return StubState.GetBool(Device, "admin_required", false) && Value(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN) != "";
        }

        internal static bool IsConfigKey(string key)
        {
            string admin = Value(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN);
            string system = Value(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_SYSTEM);
            return (admin == "" && system == "") || (admin != "" && key == admin) || (system != "" && key == system && !AdminLocked());
        }

        // whether the BIOS has the type, and for the drive whether it is there and not blocked
        static BIOS_RETURN_TYPE Check(BIOS_PASSWORD_TYPE type)
        {
            string supported = "," + StubState.Get(Device, "supported", "admin,system,hdd").Replace(" ", "") + ",";
            if (!supported.Contains("," + Names[(int)type] + ","))
                return BIOS_RETURN_TYPE.BIOS_RETURN_NOT_SUPPORTED;
            if (type != BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_HDD_MASTER)
                return BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR;
            if (!StubState.GetBool(Device, "hdd_present", true))
                return BIOS_RETURN_TYPE.BIOS_RETURN_HDD_NOT_PRESENT;
            if (StubState.GetInt(Device, "hdd_failures", 0) >= MaxHddFailures)
                return BIOS_RETURN_TYPE.BIOS_RETURN_INTERFACE_BLOCKED;
            return BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR;
        }

        public bool IsBIOSPasswordSet(BIOS_PASSWORD_TYPE type)
        {
            return Value(type) != "";
        }

        public bool VerifyAdminPassword(string password)
        {
            return password == Value(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN);
        }

        // the admin password also passes the system password prompt
        public bool VerifySystemPassword(string password)
        {
            return password == Value(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_SYSTEM) ||
                (IsBIOSPasswordSet(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN) && VerifyAdminPassword(password));
        }

        public bool VerifyHardDrivePassword(string password, out BIOS_RETURN_TYPE ret)
        {
            ret = Check(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_HDD_MASTER);
            if (ret != BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR)
                return false;
            bool right = password == Value(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_HDD_MASTER);
            StubState.Set(Device, "hdd_failures", right ? null : (StubState.GetInt(Device, "hdd_failures", 0) + 1).ToString());
            ret = right ? BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR : BIOS_RETURN_TYPE.BIOS_RETURN_BAD_HDD_PASSWORD;
            return right;
        }

        // an empty new password clears the type
        public void ChangeBIOSPassword(BIOS_PASSWORD_TYPE type, string newPassword, string oldPassword, out BIOS_RETURN_TYPE ret)
        {
            ret = Check(type);
            if (ret != BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR)
                return;
            if (newPassword.Length > MaxPasswordLength(type))
                ret = BIOS_RETURN_TYPE.BIOS_RETURN_BAD_LENGTH;
            else if (!(IsBIOSPasswordSet(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN) && VerifyAdminPassword(oldPassword)) &&
                (AdminLocked() || (oldPassword != "" && oldPassword != Value(type))))
                ret = BIOS_RETURN_TYPE.BIOS_RETURN_BAD_PASSWORD;
            else
                StubState.Set(Device, Names[(int)type] + "_password", newPassword == "" ? null : newPassword);
        }

        public int MaxPasswordLength(BIOS_PASSWORD_TYPE type)
        {
            return StubState.GetInt(Device, Names[(int)type] + "_max", 32);
        }

        public bool IsAdminPasswordRequired()
        {
            return StubState.GetBool(Device, "admin_required", false);
        }

        public bool IsAdminPasswordSupported()
        {
            return Check(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_BIOS_ADMIN) == BIOS_RETURN_TYPE.BIOS_RETURN_NO_ERROR;
        }

        // a drive that is there and a BIOS that has drive passwords; a blocked interface still counts
        public bool IsHardDrivePasswordSupported()
        {
            BIOS_RETURN_TYPE ret = Check(BIOS_PASSWORD_TYPE.BIOS_PASSWORD_TYPE_HDD_MASTER);
            return ret != BIOS_RETURN_TYPE.BIOS_RETURN_NOT_SUPPORTED && ret != BIOS_RETURN_TYPE.BIOS_RETURN_HDD_NOT_PRESENT;
        }

        public bool Hide()
        {
            return StubState.GetBool(Device, "hidden", false);
        }
    }

    /// <summary>
    /// The preboot user table: changes need the config key.
    /// </summary>
    public partial interface Ccredentials2
    {
        int NumberOfUsersAllowed();
        int NumberOfUsersEnrolled();
        bool Authenticate(string configKey);
        bool EnrollUser(string configKey, string userName, byte[] key);
        bool DeleteUser(string configKey, string userName);
        bool IsUserEnrolled(string userName);
        bool VerifyUserKey(string userName, byte[] key);
        PBM_AUTH_TYPE SupportedAuthType { get; set; }
        string ServiceTag();
    }

    public partial class Ccredentials2Class : Ccredentials2
    {
        const string Device = CBiosPasswordsClass.Device;
        static readonly string[] AuthNames = { "biometric", "smartcard", "both", "none" };

        public int NumberOfUsersAllowed()
        {
            return StubState.GetInt(Device, "users_allowed", 8);
        }

        public int NumberOfUsersEnrolled()
        {
            return StubState.Load(Device).Keys.Count(k => k.StartsWith("user."));
        }

        public bool Authenticate(string configKey)
        {
            return CBiosPasswordsClass.IsConfigKey(configKey);
        }

        // a user already there gets the new key and the current auth type
        public bool EnrollUser(string configKey, string userName, byte[] key)
        {
            if (!Authenticate(configKey) || (!IsUserEnrolled(userName) && NumberOfUsersEnrolled() >= NumberOfUsersAllowed()))
                return false;
            StubState.Set(Device, "user." + userName, BitConverter.ToString(key).Replace("-", "") + "," + AuthNames[(int)SupportedAuthType]);
            return true;
        }

        public bool DeleteUser(string configKey, string userName)
        {
            if (!Authenticate(configKey) || !IsUserEnrolled(userName))
                return false;
            StubState.Set(Device, "user." + userName, null);
            return true;
        }

        public bool IsUserEnrolled(string userName)
        {
            return StubState.Get(Device, "user." + userName, null) != null;
        }

        public bool VerifyUserKey(string userName, byte[] key)
        {
            string record = StubState.Get(Device, "user." + userName, null);
            return record != null && record.Split(',')[0].Trim().ToUpper() == BitConverter.ToString(key).Replace("-", "");
        }

        public PBM_AUTH_TYPE SupportedAuthType
        {
            get { return (PBM_AUTH_TYPE)Array.IndexOf(AuthNames, StubState.Get(Device, "auth_type", "both").Trim().ToLower()); }
            set { StubState.Set(Device, "auth_type", AuthNames[(int)value]); }
        }

        public string ServiceTag()
        {
            return StubState.Get(Device, "service_tag", "");
        }
    }

    public interface IAutoLogonPolicy
    {
        void GetSSOPolicy(ref bool enabled, ref bool changeable);
        void SetSSOPolicy(bool enable);
    }

    public interface CAutoLogonPolicy : IAutoLogonPolicy
    {
    }

    public class CAutoLogonPolicyClass : CAutoLogonPolicy
    {
        public void GetSSOPolicy(ref bool enabled, ref bool changeable)
        {
            enabled = StubState.GetBool(CBiosPasswordsClass.Device, "sso_enabled", false);
            changeable = StubState.GetBool(CBiosPasswordsClass.Device, "sso_allowed", true);
        }

        public void SetSSOPolicy(bool enable)
        {
            StubState.SetBool(CBiosPasswordsClass.Device, "sso_enabled", enable);
        }
    }

    public class CPluginInfo
    {
        public bool HidePlugin()
        {
            return StubState.GetBool(CBiosPasswordsClass.Device, "plugin_hidden", false);
        }
    }
}
