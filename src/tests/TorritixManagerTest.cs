/*
 * NUnit tests for TorritixManager, used both directly and through its IEnroller interface. Setup
 * creates one manager per test and points enroller at that same object, so state set through dm,
 * such as a successful Authenticate or SetSupportedAuthType, is seen by the enroller calls.
 * Enrollment tests pick a directory user with DsObjectPickerDialog, then call AuthenticateUser to
 * unlock with the config key password before acting, which makes them interactive. The Set, NotSet
 * and auth type tests each assert one expected state, so which of them pass depends on the
 * machine's firmware settings.
 */
using System;
using System.Runtime.InteropServices;
using NUnit.Framework;
using System.Security.Cryptography;

namespace Wave.Preboot.tests
{
    [ComVisible(false), TestFixture]
    public class TorritixManagerTest
    {
        /// <summary>
        /// Provides the owner window handle for the modal object picker.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern System.IntPtr GetDesktopWindow();

        TorritixManager dm;
        IEnroller enroller;

        public TorritixManagerTest()
        {
        }


        [SetUp]
        public void Setup()
        {
            dm = new TorritixManager();
            // The same instance under its interface type; no second manager is created.
            enroller = dm;
        }

        [Test]
        public void DeleteUserTest()
        {
            // A failed assertion inside the try also lands in the catch and is rewrapped with the
            // catch message, keeping the original as inner exception, so NUnit still reports a
            // failure.
            try
            {

                Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
                dlg.DoModal(GetDesktopWindow());
                // AuthenticateUser is itself a test; called here, it prompts and asserts, so a
                // wrong password fails this test before DeleteUser runs.
                AuthenticateUser();
                Assert.IsTrue(enroller.DeleteUser(dlg.User, dlg.Domain));
            }
            catch (Exception ex)
            {
                throw new AssertionException("delete failed", ex);
            }
        }

        [Test]
        public void UserIsEnrolled()
        {
            Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
            dlg.DoModal(GetDesktopWindow());
            AuthenticateUser();
            Assert.IsTrue(enroller.IsUserEnrolled(dlg.User, dlg.Domain));
        }

        [Test]
        public void UserIsNotEnrolled()
        {
            Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
            dlg.DoModal(GetDesktopWindow());
            AuthenticateUser();
            Assert.IsFalse(enroller.IsUserEnrolled(dlg.User, dlg.Domain));
        }

        [Test]
        public void EnrollUserTest()
        {
            try
            {

                Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
                dlg.DoModal(GetDesktopWindow());
                AuthenticateUser();
                // The biometric auth type is set on the manager before enrolling; enroller sees it
                // because it is the same object.
                this.dm.SetSupportedAuthType = AuthType.Biometric;
                // Enrolls with a fixed passphrase, then checks the enrolled state for the same
                // user and domain.
                Assert.IsTrue(enroller.EnrollUser(dlg.User, dlg.Domain, "this is a test"));
                Assert.IsTrue(enroller.IsUserEnrolled(dlg.User, dlg.Domain));
            }
            catch (Exception ex)
            {
                throw new AssertionException("enroll failed", ex);
            }
        }

        [Test]
        public void VerifyPassphraseTest()
        {
            try
            {
                Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
                dlg.DoModal(GetDesktopWindow());
                AuthenticateUser();
                // The using block disposes the dialog after its text has been read and checked.
                using (EnterPassword pwd = new EnterPassword("Enter the user's passphrase:"))
                {
                    pwd.ShowDialog();
                    Assert.IsTrue(enroller.VerifyPassphrase(dlg.User, dlg.Domain, pwd.EnteredData));
                }
            }
            catch (Exception ex)
            {
                throw new AssertionException("verify failed", ex);
            }
        }

        [Test]
        public void BadVerifyPassphraseTest()
        {
            try
            {
                // Uses a fixed account and passphrase without authenticating first. It passes only
                // when VerifyPassphrase returns false, and a failed assertion here surfaces with
                // the catch message below.
                Assert.IsFalse(enroller.VerifyPassphrase("jdoe", "exdom", "test"));
            }
            catch (Exception ex)
            {
                throw new AssertionException("verification was successful when it should have failed", ex);
            }
        }

        [Test]
        public void AuthenticateUser()
        {
            using (EnterPassword pwd = new EnterPassword("Enter password for config key:"))
            {
                pwd.ShowDialog();
                // The typed text goes straight to Authenticate, and its result decides whether the
                // tests that call this method go on.
                Assert.IsTrue(this.dm.Authenticate(pwd.EnteredData));
            }
        }

        [Test]
        public void AuthenticateUserFailure()
        {
            using (EnterPassword pwd = new EnterPassword("Enter incorrect password for config key:"))
            {
                pwd.ShowDialog();
                Assert.IsFalse(this.dm.Authenticate(pwd.EnteredData));
            }
        }

        [Test]
        public void ChangeSystemPassword()
        {
            using (ChangePassword pwd = new ChangePassword("Change System Password:"))
            {
                pwd.ShowDialog();
                // Both passwords are read after the dialog closes. The PasswordType argument, here
                // SystemPassword and in the next two tests AdminPassword or InternalDiskPassword,
                // selects which password changes.
                Assert.IsTrue(dm.ChangePassword(pwd.OldPassword, pwd.NewPassword, PasswordType.SystemPassword));
            }
        }

        [Test]
        public void ChangeAdminPassword()
        {
            using (ChangePassword pwd = new ChangePassword("Change Admin Password:"))
            {
                pwd.ShowDialog();
                Assert.IsTrue(dm.ChangePassword(pwd.OldPassword, pwd.NewPassword, PasswordType.AdminPassword));
            }
        }

        [Test]
        public void ChangeDrivePassword()
        {
            using (ChangePassword pwd = new ChangePassword("Change Disk Password:"))
            {
                pwd.ShowDialog();
                Assert.IsTrue(dm.ChangePassword(pwd.OldPassword, pwd.NewPassword, PasswordType.InternalDiskPassword));
            }
        }

        [Test]
        public void SystemPasswordSet()
        {
            Assert.IsTrue(dm.isPasswordSet(PasswordType.SystemPassword));
        }

        [Test]
        public void SystemPasswordNotSet()
        {
            Assert.IsFalse(dm.isPasswordSet(PasswordType.SystemPassword));
        }

        [Test]
        public void AdminPasswordSet()
        {
            Assert.IsTrue(dm.isPasswordSet(PasswordType.AdminPassword));
        }

        [Test]
        public void AdminPasswordNotSet()
        {
            Assert.IsFalse(dm.isPasswordSet(PasswordType.AdminPassword));
        }

        [Test]
        public void HardDrivePasswordSet()
        {
            Assert.IsTrue(dm.isPasswordSet(PasswordType.InternalDiskPassword));
        }

        [Test]
        public void HardDrivePasswordNotSet()
        {
            Assert.IsFalse(dm.isPasswordSet(PasswordType.InternalDiskPassword));
        }

        [Test]
        public void AuthTypeBiometric()
        {
            // Each test gets a fresh manager from Setup, so the value set in EnrollUserTest does
            // not carry over into these checks.
            Assert.IsTrue(dm.SupportedAuthType == AuthType.Biometric);
        }

        [Test]
        public void AuthTypeSmartcard()
        {
            Assert.IsTrue(dm.SupportedAuthType == AuthType.Smartcard);
        }

        [Test]
        public void AuthTypeBoth()
        {
            Assert.IsTrue(dm.SupportedAuthType == AuthType.Both);
        }
    }
}
