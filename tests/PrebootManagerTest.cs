/*
 * Tests the preboot manager's COM interface against state, the registry and dialogs. Most tests
 * seed "bios", "keyboard" and "loginmanager" keys, call a getter or action, and read the effect
 * back from state. DialogAnswerer answers each message box or form a call opens. Calls that start
 * the enrollment program are checked through the argument lines it records in uew.txt, read by
 * Uew.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace Wave.Preboot.tests.automated
{
    [TestFixture]
    public class PrebootManagerTest : StubStateTest
    {
        const string Config = @"\Fabrikam Security\Preboot Manager\pbmew.xml";

        // what the enrollment program stand-in was started with (needs it installed, see run.sh)
        string[] Uew()
        {
            string file = Path.Combine(stateFolder, "uew.txt");
            // No file means the program was never started, so an empty array lets tests assert a
            // length of 0.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        [Test]
        public void ComClientCalls()
        {
            SetState("bios", "service_tag", "ST42");
            SetState("bios", "auth_type", "smartcard");
            SetState("bios", "users_allowed", "5");
            // A user entry is "user.<account>" with a "<hex key>,<auth type>" value; this one
            // entry makes getUserEnrolled return 1.
            SetState("bios", "user.ann@dom", "0102,smartcard");
            SetState("bios", "system_password", "Sys123");
            SetState("bios", "admin_required", "1");
            SetState("bios", "hidden", "1");
            SetState("keyboard", "installed", "00000407,00000409");
            SetState("keyboard", "current", "00000407");
            SetState("loginmanager", "state", "1");
            IPrebootManager pbm = new PrebootManager();
            Assert.AreEqual("ST42", pbm.getServiceTag());
            Assert.AreEqual(Resource.strSmartcard, pbm.getAuthType());
            Assert.AreEqual(1, pbm.getUserEnrolled());
            Assert.AreEqual(5, pbm.getUserAllowed());
            Assert.IsTrue(pbm.AdminReqForChange());
            Assert.IsTrue(pbm.isPasswordSet(PasswordType.SystemPassword));
            Assert.IsFalse(pbm.isPasswordSet(PasswordType.AdminPassword));
            Assert.IsTrue(pbm.checkAdminPrivilege());
            Assert.IsTrue(pbm.HideBiosPasswords());
            Assert.IsTrue(pbm.isSecureLogonEnabled());
            pbm.EnableSSO(true);
            Assert.AreEqual("1", State("bios", "sso_enabled"));
            // With 00000407 current, LoadEnglishLayout switches to English and LoadPreviousLayout
            // writes 00000407 back to current.
            Assert.IsFalse(pbm.isLayoutEnglish());
            Assert.IsTrue(pbm.LoadEnglishLayout());
            Assert.IsTrue(pbm.isLayoutEnglish());
            Assert.IsTrue(pbm.LoadPreviousLayout());
            Assert.AreEqual("00000407", State("keyboard", "current"));
            Assert.IsTrue(pbm.VerifyPasswordComplexity("", "Pass42x", PasswordType.SystemPassword));
            // EnrollPrebootFP fails with a COMException carrying this HRESULT.
            Assert.AreEqual(unchecked((int)0x80004001), Assert.Throws<COMException>(pbm.EnrollPrebootFP).ErrorCode);
            // ConfigurePassword opens a form with current, new and confirm boxes; Fill types all
            // three and clicks okButton, and the new value lands in system_password.
            using (new DialogAnswerer(DialogAnswerer.Fill("okButton", "currentTextBox", "Sys123", "newTextBox", "Sys456", "confirmTextBox", "Sys456")))
                pbm.ConfigurePassword(PasswordType.SystemPassword);
            Assert.AreEqual("Sys456", State("bios", "system_password"));
            pbm.EnrollUser();
            // EnrollUser starts the enrollment program with "--config" and the config path as its
            // first two arguments.
            Assert.AreEqual(new[] { "--config", Config }, Uew().Take(2));
            Form shown = null;
            // The answer keeps the form and closes it so AdvancedSettings returns; only then is
            // its type checked.
            using (new DialogAnswerer(f => { shown = f; f.Close(); }))
                pbm.AdvancedSettings();
            Assert.IsInstanceOf<AdvancedSettings>(shown);
        }

        [TestCase("biometric", "strFingerprint")]
        [TestCase("both", "strSMOrFP")]
        [TestCase("none", null)]
        public void AuthTypeText(string type, string text)
        {
            SetState("bios", "auth_type", type);
            // A null resource name means the auth type has no text and getAuthType returns an
            // empty string.
            Assert.AreEqual(text == null ? "" : Resource.ResourceManager.GetString(text), new PrebootManager().getAuthType());
        }

        [Test]
        public void QueryEnrollmentPassesEscapedSystemPassword()
        {
            PrebootManager pbm = new PrebootManager();
            // The password mixes spaces, quotes and backslashes, so the argument check below
            // passes only if its quoting survives the command line intact.
            pbm.SystemPassword = @"a ""b"" c\ \""d\";
            using (new DialogAnswerer(DialogAnswerer.Result(DialogResult.No)))
                pbm.QueryEnrollment();
            Assert.AreEqual(0, Uew().Length);
            using (new DialogAnswerer(DialogAnswerer.Result(DialogResult.Yes)))
                pbm.QueryEnrollment();
            Assert.AreEqual(new[] { "--config", Config, "--s", @"bios_system_password=a ""b"" c\ \""d\", "--s", "bypass_system_password_auth=1" }, Uew().Take(6));
            // The seventh argument is checked only by its ending.
            StringAssert.EndsWith("Authentication Manager", Uew()[6]);
            SetState("bios", "user.ann@dom", "0102,both");
            using (var a = new DialogAnswerer())
            {
                pbm.QueryEnrollment();
                Assert.AreEqual(0, a.Texts.Count);
            }
            // Once the user is enrolled as "both", QueryEnrollment shows no dialog and starts
            // nothing, so the seven lines from the earlier run remain.
            Assert.AreEqual(7, Uew().Length);
        }

        [Test]
        public void LimitBlankPasswordReadsLsa()
        {
            const string lsa = @"System\CurrentControlSet\Control\Lsa";
            Registry.LocalMachine.DeleteSubKeyTree(lsa, false);
            // The absent key reads as false; afterwards DWORD 1 reads as true and 0 as false, with
            // a new manager for each read.
            Assert.IsFalse(new PrebootManager().limitBlankPassword());
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(lsa))
            {
                key.SetValue("limitblankpassworduse", 1, RegistryValueKind.DWord);
                Assert.IsTrue(new PrebootManager().limitBlankPassword());
                key.SetValue("limitblankpassworduse", 0, RegistryValueKind.DWord);
                Assert.IsFalse(new PrebootManager().limitBlankPassword());
            }
            Registry.LocalMachine.DeleteSubKeyTree(lsa, false);
        }

        [Test]
        public void ComplexityFailureOffersTheRules()
        {
            SetState("bios", "system_max", "20");
            PrebootManager pbm = new PrebootManager();
            using (var a = new DialogAnswerer(DialogAnswerer.Result(DialogResult.No)))
            {
                // system_max is set to 20; "short" fails the check, and the single message shown
                // is the complexity error, answered No.
                Assert.IsFalse(pbm.VerifyPasswordComplexity("", "short", PasswordType.SystemPassword));
                Assert.AreEqual(new[] { Resource.strPasswordComplexityError }, a.Texts);
            }
        }
    }
}
