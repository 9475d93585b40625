/*
 * Declares the COM-visible contracts for a preboot manager: a password reset helper, a dual
 * device-info interface and a manager interface. It also declares packed structs that mirror the
 * Windows token-privilege layout and enums for restart actions and password kinds. COM clients
 * bind to these interfaces by their GUIDs, so changing a GUID or member order breaks existing
 * callers.
 */
using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Security;


namespace Wave.Preboot
{
    /// <summary>
    /// Each query exists as a string overload and a PasswordType overload; COM export renames later
    /// overloads, so their order decides the exported names.
    /// </summary>
    [Guid("7998995B-2514-4daa-A878-55BAD0980B8E"), ComVisible(true)]
    public interface IPbmResetHelper
    {

        bool IsPwdChangeDenied();
        bool IsPwdSet(string type);
        bool VerifyPwd(string type, string password);
        bool ResetPwd(string type, string password);
        bool IsPwdSet(PasswordType type);
        bool VerifyPwd(PasswordType type, string password);
        bool ResetPwd(PasswordType type, string password);

    }
    
    /// <summary>
    /// The two 32-bit halves of a locally unique identifier; the struct is 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct LUID
    {
        public int LowPart;
        public int HighPart;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct LUID_AND_ATTRIBUTES
    {
        public LUID pLuid;
        public int Attributes;
    }

    /// <summary>
    /// Holds one LUID_AND_ATTRIBUTES inline instead of an array, so it can describe only a single
    /// privilege and PrivilegeCount should be 1; the total size is 16 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct TOKEN_PRIVILEGES
    {
        public int PrivilegeCount;
        public LUID_AND_ATTRIBUTES Privileges;
    }
    
    /// <summary>
    /// A dual interface, so late-bound clients call by DispId; keep the numbers stable when adding
    /// members.
    /// </summary>
    [ComVisible(true), Guid("D38B1D00-4115-4107-9CB7-1D9C7FED1417")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPbmInfo
    {
        [Description("Check if a device has been initialized"), DispId(1)]
        bool IsInitialized(int taskType);

        [Description("Check if a device can be reinitialized"), DispId(2)]
        bool IsReinitializationPossible(int taskType);

        [Description("method IsPbaCapable"), DispId(3)]
        bool IsPbaCapable();

        [Description("method IsContactlessCapable"), DispId(4)]
        bool IsContactlessCapable();

        [Description("method USHSmartCardStatus"), DispId(5)]
        int USHSmartCardStatus();

        [Description("method USHFPStatus"), DispId(6)]
        int USHFPStatus();

        [Description("method USHHIDStatus"), DispId(7)]
        int USHHIDStatus();
    }
    
    [Guid("3e781a4c-2dc4-4d82-92e6-c66965d618e6"), ComVisible(true)]
    public interface IPrebootManager
    {
        void AdvancedSettings(); 
        
        void EnrollUser();

        void EnrollPrebootFP();

        void ConfigurePassword(PasswordType type);

        bool isPasswordSet(PasswordType type);

        bool checkAdminPrivilege();

        string getServiceTag();

        string getAuthType();

        int getUserEnrolled();

        int getUserAllowed();

        bool AdminReqForChange();

        bool LoadEnglishLayout();

        bool LoadPreviousLayout();

        bool isLayoutEnglish();

        void EnableSSO(bool bEnable);

        bool isSecureLogonEnabled();

        bool VerifyPasswordComplexity(string oldPwd, string newPwd, PasswordType pwdType);

        int getBackupCV();

        void BackupCV();

        bool HideBiosPasswords();

        void QueryEnrollment();
    }
    
    /// <summary>
    /// The non-negative values match the ExitWindowsEx flags; Suspend and Hibernate are negative
    /// and outside that flag set.
    /// </summary>
    public enum RestartOptions : int
    {
        LogOff = 0,
        PowerOff = 8,
        Reboot = 2,
        ShutDown = 1,
        Suspend = -1,
        Hibernate = -2
    }

    /// <summary>
    /// Values are implicit, 0 for AdminPassword through 5 for CardMaintenancePin, so reordering
    /// changes the numbers COM callers send.
    /// </summary>
    public enum PasswordType : int
    {
        AdminPassword,
        SystemPassword,
        InternalDiskPassword,
        ModBayDiskPassword,
        CardUserPin,
        CardMaintenancePin
    }

}
