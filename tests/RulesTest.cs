/*
 * Unit tests that run the preboot rules against stub state: key derivation and generated
 * passphrases, smartcard and fingerprint-sensor enrollment and PINs, BIOS password types, HDD and
 * complexity status codes, the registry counter behind DisableCAD, and the scan-code filter of a
 * text box. Most tests write stub entries with SetState, build a manager that reads them, act on
 * it, and read the resulting entries back with State. Dialogs are answered by a DialogAnswerer,
 * which also records their texts for checking. The DisableCAD test writes real HKEY_LOCAL_MACHINE
 * keys and clears them again in a finally block.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace Wave.Preboot.tests.automated
{
    [TestFixture]
    public class RulesTest : StubStateTest
    {
        [Test]
        public void KeyIsSha1OfUtf16()
        {
            // The expected key is 16 bytes, written as 32 hex digits.
            Assert.AreEqual("5B4085401E259F3918FB1701D3D9399C", Hex(Utils.CreateKeyByte_16("ab")));
            // CheckNoNullVals takes either a passphrase, which is judged by the bytes of its
            // derived key rather than its characters, or a raw byte array.
            Assert.IsTrue(Utils.CheckNoNullVals("ab"));
            Assert.IsFalse(Utils.CheckNoNullVals("p10")); // its key is 210018...
            Assert.IsFalse(Utils.CheckNoNullVals(new byte[] { 1, 0, 2 }));
        }

        [Test]
        public void GeneratedPassphrasesAreLettersWithoutZeroKeyBytes()
        {
            string phrase = Utils.GenPPhraseString();
            // The phrase is passed as the assertion message so a failing run shows which generated
            // phrase broke the rule.
            Assert.IsTrue(Regex.IsMatch(phrase, "^[A-Z]{20}$"), phrase);
            Assert.IsTrue(Utils.CheckNoNullVals(phrase), phrase);
            byte[] key = Utils.GenPPhraseKeyByte_16();
            Assert.AreEqual(16, key.Length);
            CollectionAssert.DoesNotContain(key, (byte)0);
        }

        CardManager.PrebootApplet Card(bool pki)
        {
            // Both entries must be written before CardManager is constructed, because its Applet
            // is expected to reflect this card state.
            SetState("card", "inserted", "1");
            SetState("card", "pki", pki ? "1" : "0");
            return new CardManager().Applet;
        }

        [Test]
        public void CardEnrollVerifyChangeDelete()
        {
            CardManager.PrebootApplet card = Card(false);
            card.EnrollUser("Ann", "DOM", "pw1");
            // The public entry is Base64 of the UTF-16 bytes of the lowercased user@domain, so
            // "Ann"/"DOM" is stored as ann@dom.
            Assert.AreEqual(Convert.ToBase64String(Encoding.Unicode.GetBytes("ann@dom")), State("card", "public"));
            Assert.AreEqual(Convert.ToBase64String(Utils.CreateKeyByte_16("pw1")), State("card", "key"));
            // A second enrollment of the same name in another case throws instead of returning
            // false.
            Assert.Throws<Exception>(() => card.EnrollUser("ann", "dom", "pw2"));
            Assert.IsTrue(card.VerifyPassphrase("ANN", "Dom", "pw1"));
            Assert.IsFalse(card.VerifyPassphrase("ann", "dom", "pw2"));
            Assert.IsFalse(card.VerifyPassphrase("bob", "dom", "pw1"));
            Assert.IsTrue(card.ChangePassphrase("Ann", "dom", "pw2"));
            Assert.IsTrue(card.VerifyPassphrase("ann", "dom", "pw2"));
            Assert.IsFalse(card.ChangePassphrase("bob", "dom", "pw3"));
            Assert.IsFalse(card.DeleteUser("bob", "dom"));
            Assert.IsTrue(card.DeleteUser("Ann", "DOM"));
            Assert.IsFalse(card.IsUserEnrolled("ann", "dom"));
            // Deleting the user leaves the key entry empty rather than removing it.
            Assert.AreEqual("", State("card", "key"));
        }

        [Test]
        public void CardPinsWithoutPki()
        {
            CardManager.PrebootApplet card = Card(false);
            SetState("card", "userpin", "5678");
            // The user PIN is already 5678, so SetPassword throws instead of overwriting it.
            Assert.Throws<Exception>(() => card.SetPassword(PasswordType.CardUserPin, "1234"));
            Assert.IsFalse(card.VerifyPassword("9999", PasswordType.CardUserPin));
            Assert.IsTrue(card.VerifyPassword("5678", PasswordType.CardUserPin));
            // Answering No to the dialog makes SetPassword return false and leaves the maintenance
            // PIN unset.
            using (new DialogAnswerer(DialogAnswerer.Result(DialogResult.No)))
                Assert.IsFalse(card.SetPassword(PasswordType.CardMaintenancePin, "8765"));
            Assert.IsFalse(card.isPasswordSet(PasswordType.CardMaintenancePin));
            SetState("card", "adminpin", "8765");
            Assert.IsFalse(card.VerifyPassword("0000", PasswordType.CardMaintenancePin));
            Assert.IsTrue(card.VerifyPassword("8765", PasswordType.CardMaintenancePin));
            Assert.AreEqual("8765", State("card", "adminpin"));
            // Without PKI, no pkipin entry is ever written.
            Assert.IsNull(State("card", "pkipin"));
            Assert.IsTrue(new CardManager().IsTorritixCard());
        }

        static string Pins(params string[] keys)
        {
            // string.Join writes a null entry as an empty string, so a missing PIN shows as
            // nothing between the commas.
            return string.Join(",", Array.ConvertAll(keys, k => State("card", k)));
        }

        [Test]
        public void CardPinsWithPkiKeepBothApplets()
        {
            // With this policy on and a PKI card, each PIN is expected to be mirrored into a
            // second applet entry.
            SetState("policy", "Torritix Preboot Manager/Enable PKI Enrollment", "1");
            CardManager.PrebootApplet card = Card(true);
            Assert.IsTrue(card.SetPassword(PasswordType.CardUserPin, "1234"));
            Assert.IsTrue(card.ChangePassword("1234", "5678", PasswordType.CardUserPin));
            // One SetPassword and one ChangePassword leave userpin and pkipin both at 5678.
            Assert.AreEqual("5678,5678", Pins("userpin", "pkipin"));
            SetState("card", "userpin", "");
            // userpin is cleared here, yet the PIN still counts as set, and a successful verify
            // writes it back from the PKI side.
            Assert.IsTrue(card.isPasswordSet(PasswordType.CardUserPin));
            Assert.IsTrue(card.VerifyPassword("5678", PasswordType.CardUserPin));
            Assert.AreEqual("5678", State("card", "userpin"));
            using (new DialogAnswerer(DialogAnswerer.Result(DialogResult.Yes)))
                Assert.IsTrue(card.SetPassword(PasswordType.CardMaintenancePin, "8765"));
            // After the dialog is answered Yes, the maintenance PIN lands in unblockpin. The
            // change below then writes both adminpin and unblockpin.
            Assert.AreEqual("8765", State("card", "unblockpin"));
            SetState("card", "unblockpin", "");
            Assert.IsTrue(card.VerifyPassword("8765", PasswordType.CardMaintenancePin));
            Assert.AreEqual("8765", State("card", "unblockpin"));
            Assert.IsTrue(card.ChangePassword("8765", "4321", PasswordType.CardMaintenancePin));
            Assert.AreEqual("4321,4321", Pins("adminpin", "unblockpin"));
            Assert.IsTrue(new CardManager().IsTorritixCard());
            // The same card stops being recognized as soon as the pki flag is turned off.
            SetState("card", "pki", "0");
            Assert.IsFalse(new CardManager().IsTorritixCard());
        }

        [Test]
        public void CardBlockedPinIsReported()
        {
            CardManager.PrebootApplet card = Card(true);
            SetState("card", "pkipin", "1234");
            SetState("card", "unblockpin", "8765");
            // A try count of 0 makes the unblock PIN blocked from the start.
            SetState("card", "unblockpin.tries", "0");
            using (var a = new DialogAnswerer())
            {
                // The first two wrong user PINs fail silently. The third reports the block.
                Assert.IsFalse(card.VerifyPassword("0000", PasswordType.CardUserPin));
                Assert.IsFalse(card.VerifyPassword("0000", PasswordType.CardUserPin));
                Assert.AreEqual(0, a.Texts.Count);
                Assert.IsFalse(card.VerifyPassword("0000", PasswordType.CardUserPin));
                // Once blocked, even the right PIN 1234 fails and reports the block again.
                Assert.IsFalse(card.VerifyPassword("1234", PasswordType.CardUserPin));
                Assert.IsFalse(card.VerifyPassword("8765", PasswordType.CardMaintenancePin));
                // Texts are trimmed, so spacing around the resource strings does not matter.
                Assert.AreEqual(new[] { Resource.strUserPinBlocked, Resource.strUserPinBlocked, Resource.strAdminPinBlocked }, a.Texts.ConvertAll(t => t.Trim()));
            }
        }

        [Test]
        public void UpekEnrollVerifyChangeDelete()
        {
            UpekManager upek = new UpekManager();
            // This entry stands for the finger on the sensor and names the user it belongs to, as
            // lowercased user@domain.
            SetState("sensor", "finger", "ann@dom");
            Assert.IsTrue(upek.EnrollUser("Ann", "DOM", "pw"));
            Assert.AreEqual(Convert.ToBase64String(Utils.CreateKeyByte_16("pw")), State("sensor", "user.ann@dom"));
            Assert.IsTrue(upek.VerifyPassphrase("ANN", "dom", "pw"));
            byte[] key = new byte[16];
            // GetPassphrase fills a caller-supplied 16-byte buffer with the stored key.
            Assert.IsTrue(upek.GetPassphrase("Ann", "Dom", key));
            Assert.AreEqual(Utils.CreateKeyByte_16("pw"), key);
            Assert.IsTrue(upek.ChangePassphrase("Ann", "DOM", "pw2"));
            Assert.IsTrue(upek.VerifyPassphrase("ann", "dom", "pw2"));
            Assert.IsTrue(upek.IsUserEnrolled("ANN", "Dom"));
            Assert.IsTrue(upek.DeleteUser("Ann", "DOM"));
            Assert.IsFalse(upek.IsUserEnrolled("ann", "dom"));
        }

        [Test]
        public void TorritixPasswordTypesMapToBiosPasswordTypes()
        {
            TorritixManager dm = new TorritixManager();
            Assert.IsTrue(dm.SetPassword(PasswordType.SystemPassword, "Sys1"));
            Assert.IsTrue(dm.isPasswordSet(PasswordType.SystemPassword));
            Assert.IsTrue(dm.ChangePassword("Sys1", "Sys2", PasswordType.SystemPassword));
            Assert.IsTrue(dm.VerifyPassword("Sys2", PasswordType.SystemPassword));
            // The system password type is stored in the system_password entry, and the admin type
            // in admin_password.
            Assert.AreEqual("Sys2", State("bios", "system_password"));
            Assert.IsTrue(dm.SetPassword(PasswordType.AdminPassword, "Adm1"));
            Assert.AreEqual("Adm1", State("bios", "admin_password"));
            // Card PINs are not handled by this manager, so both calls return false.
            Assert.IsFalse(dm.SetPassword(PasswordType.CardUserPin, "1234"));
            Assert.IsFalse(dm.isPasswordSet(PasswordType.CardUserPin));
        }

        static int Hdd(TorritixManager dm, string hdd, string admin)
        {
            int status;
            bool right = dm.VerifyHDDPassword(hdd, admin, out status);
            // Checks that the returned bool is true exactly when status is 0, so callers only
            // compare codes.
            Assert.AreEqual(status == 0, right);
            return status;
        }

        [Test]
        public void TorritixHddStatusCodes()
        {
            SetState("bios", "admin_password", "Adm1");
            SetState("bios", "hdd_password", "Hdd1");
            TorritixManager dm = new TorritixManager();
            // The HDD password is right but the admin password is wrong, which is expected to give
            // status 4.
            Assert.AreEqual(4, Hdd(dm, "Hdd1", "Bad1"));
            Assert.AreEqual(0, Hdd(dm, "Hdd1", "Adm1"));
        }

        static int Complexity(TorritixManager dm, string pwd)
        {
            int status, max;
            // The first argument is empty and the type is always SystemPassword. The reported
            // maximum must echo the stub's system_max of 10.
            bool ok = dm.VerifyPasswordComplexity("", pwd, PasswordType.SystemPassword, out status, out max);
            Assert.AreEqual(10, max);
            Assert.AreEqual(status == 0, ok);
            return status;
        }

        [Test]
        public void TorritixComplexityRules()
        {
            SetState("bios", "system_max", "10");
            TorritixManager dm = new TorritixManager();
            // Length limits are 6 to 10: "Abc123" has 6 characters and passes, while 5 or 11
            // characters give 1.
            Assert.AreEqual(0, Complexity(dm, "Abc123"));
            Assert.AreEqual(1, Complexity(dm, "Abc12"));
            Assert.AreEqual(1, Complexity(dm, "Abcdef12345"));
            // Lowercase letters and digits with no uppercase letter give 4.
            Assert.AreEqual(4, Complexity(dm, "abcd1234"));
            // The accented character gives 8, the non-ASCII result.
            Assert.AreEqual(8, Complexity(dm, "Abc123\u00e9"));
            // The current user name in uppercase gives 2, so the name check ignores case.
            Assert.AreEqual(2, Complexity(dm, "x9" + Environment.UserName.ToUpper()));
            // "abc" gives 5, the sum of the short-length code 1 and the code 4 seen for
            // "abcd1234".
            Assert.AreEqual(5, Complexity(dm, "abc"));
            int min, max, digits, upper, lower, special;
            bool ascii, noPid, mixCase;
            dm.PasswordComplexityRules(0, 10, out min, out max, out ascii, out noPid, out mixCase, out digits, out upper, out lower, out special);
            // Boxing the nine outputs into one array compares them all in a single assertion:
            // limits 6 to 10, ASCII and no-user-name on, mixed case off, and at least one of each
            // character class.
            Assert.AreEqual(new object[] { 6, 10, true, true, false, 1, 1, 1, 1 }, new object[] { min, max, ascii, noPid, mixCase, digits, upper, lower, special });
        }

        [Test]
        public void TorritixUsersNeedTheConfigKey()
        {
            SetState("bios", "admin_password", "Adm1");
            TorritixManager dm = new TorritixManager();
            // The property is set through SetSupportedAuthType and read back through
            // SupportedAuthType.
            dm.SetSupportedAuthType = AuthType.Smartcard;
            Assert.AreEqual(AuthType.Smartcard, dm.SupportedAuthType);
            // Enrollment is refused until the admin password has authenticated the manager.
            Assert.IsFalse(dm.EnrollUser("Ann", "DOM", "pw"));
            Assert.IsTrue(dm.Authenticate("Adm1") && dm.getIsAuthenticated());
            Assert.IsTrue(dm.EnrollUser("Ann", "DOM", "pw"));
            // The stored value is the hex key, a comma, and the lowercased auth type, under
            // user.ann@dom.
            Assert.AreEqual(Hex(Utils.CreateKeyByte_16("pw")) + ",smartcard", State("bios", "user.ann@dom"));
            Assert.IsTrue(dm.IsUserEnrolled("ANN", "dom"));
            Assert.IsTrue(dm.VerifyPassphrase("ann", "DOM", "pw"));
            Assert.IsTrue(dm.ChangePassphrase("ann", "dom", "pw2"));
            Assert.IsFalse(dm.VerifyPassphrase("ann", "dom", "pw"));
            Assert.IsTrue(dm.DeleteUser("Ann", "Dom"));
            // After deletion, changing the passphrase fails because the user is gone.
            Assert.IsFalse(dm.ChangePassphrase("ann", "dom", "pw2"));
        }

        static object DisableCad(string key)
        {
            // Returns null both when the key is missing and when the value is absent.
            using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key))
                return k == null ? null : k.GetValue("DisableCAD");
        }

        /// <summary>
        /// The first path is the subtree that holds the counter, and the second is the Winlogon key
        /// whose DisableCAD value is tested.
        /// </summary>
        const string Wave = @"SOFTWARE\Wave Systems Corp.", Winlogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        static void ClearDisableCad()
        {
            // Passing false makes both deletions silent when the key or value is missing, so
            // cleanup can run on a clean machine. Writing under HKEY_LOCAL_MACHINE needs write
            // access to it.
            Registry.LocalMachine.DeleteSubKeyTree(Wave, false);
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Winlogon))
                k.DeleteValue("DisableCAD", false);
        }

        [Test]
        public void DisableCadCountNeverBelowZero()
        {
            ClearDisableCad();
            try
            {
                // With no Common subkey, turning DisableCAD on fails and Winlogon is left
                // untouched.
                Assert.IsFalse(WavePolicyHelper.TurnVistaDisableCADOn());
                Assert.IsNull(DisableCad(Winlogon));
                Registry.LocalMachine.CreateSubKey(Wave + @"\Common").Close();
                Assert.IsTrue(WavePolicyHelper.TurnVistaDisableCADOn());
                // Two Ons and then one Off leave a count of 1 in both places.
                Assert.IsTrue(WavePolicyHelper.TurnVistaDisableCADOn());
                Assert.IsTrue(WavePolicyHelper.TurnVistaDisableCADOff());
                Assert.AreEqual(new object[] { 1, 1 }, new[] { DisableCad(Wave + @"\Common"), DisableCad(Winlogon) });
                Assert.IsTrue(WavePolicyHelper.TurnVistaDisableCADOff());
                // A third Off after only two Ons still leaves 0, never -1, while Off keeps
                // returning true.
                Assert.IsTrue(WavePolicyHelper.TurnVistaDisableCADOff());
                Assert.AreEqual(new object[] { 0, 0 }, new[] { DisableCad(Wave + @"\Common"), DisableCad(Winlogon) });
            }
            finally
            {
                // Runs even when an assertion fails, so no DisableCAD value outlives the test.
                ClearDisableCad();
            }
        }

        [Test]
        public void ScanCodeFilter()
        {
            // scan code + 0x100 for an extended key
            int[] accepted = { 0x01, 0x02, 0x0D, 0x0E, 0x0F, 0x10, 0x1B, 0x1C, 0x1E, 0x29, 0x2A, 0x2B, 0x35, 0x36, 0x39, 0x3A, 0x11C, 0x145, 0x14B, 0x14D, 0x153 };
            // Each code must be swallowed on both key down and key up. Accepted codes pass on
            // both.
            int[] refused = { 0x00, 0x1D, 0x37, 0x38, 0x3B, 0x47, 0x4B, 0x4D, 0x53, 0x56, 0x110, 0x11E, 0x139, 0x148 };
            using (ScanCodeTextBox box = new ScanCodeTextBox())
            {
                foreach (int code in accepted)
                    Assert.AreEqual(new[] { false, false }, Keys(box, code), code.ToString("X"));
                foreach (int code in refused)
                    Assert.AreEqual(new[] { true, true }, Keys(box, code), code.ToString("X"));
            }
        }

        // key down and key up of one key: whether the box swallowed each
        static bool[] Keys(ScanCodeTextBox box, int code)
        {
            // The scan code goes into bits 16 to 23, the extended flag into bit 24, and the repeat
            // count 1 into bit 0. For example, 0x145 gives 0x450000 | 0x1000000 | 1 = 0x1450001.
            // Key up adds bits 30 and 31, the previous-state and transition flags of WM_KEYUP.
            long lParam = ((code & 0xFF) << 16) | ((code >> 8) << 24) | 1;
            // 0x100 is WM_KEYDOWN and 0x101 is WM_KEYUP. No window handle is needed because
            // PreProcessMessage is called directly.
            Message down = Message.Create(IntPtr.Zero, 0x100, IntPtr.Zero, new IntPtr(lParam));
            Message up = Message.Create(IntPtr.Zero, 0x101, IntPtr.Zero, new IntPtr(lParam | 0xC0000000L));
            return new[] { box.PreProcessMessage(ref down), box.PreProcessMessage(ref up) };
        }
    }
}
