/*
 * Exercises the password reset helper through its interface against "bios" state, covering both
 * its string and enum overloads. Each test seeds keys with SetState, calls IsPwdChangeDenied,
 * IsPwdSet, VerifyPwd or ResetPwd, and reads the state back to see what a reset wrote. Type names
 * are matched exactly against enum member names, some types are refused outright, and
 * plugin_hidden turns every call into false.
 */
using NUnit.Framework;

namespace Wave.Preboot.tests.automated
{
    [TestFixture]
    public class PbmResetHelperTest : StubStateTest
    {
        [Test]
        public void ComClientCalls()
        {
            SetState("bios", "system_password", "Sys1");
            SetState("bios", "admin_required", "1");
            IPbmResetHelper helper = new PbmResetHelper();
            // admin_required alone makes IsPwdChangeDenied true, yet both resets below still
            // succeed while no admin password is set.
            Assert.IsTrue(helper.IsPwdChangeDenied());
            Assert.IsTrue(helper.IsPwdSet("SystemPassword"));
            Assert.IsFalse(helper.IsPwdSet(PasswordType.AdminPassword));
            Assert.IsTrue(helper.VerifyPwd("SystemPassword", "Sys1"));
            Assert.IsFalse(helper.VerifyPwd(PasswordType.SystemPassword, "Sys2"));
            // A reset writes through to state: SystemPassword to system_password and AdminPassword
            // to admin_password.
            Assert.IsTrue(helper.ResetPwd("SystemPassword", "Sys2"));
            Assert.IsTrue(helper.ResetPwd(PasswordType.AdminPassword, "Adm1"));
            Assert.AreEqual("Sys2", State("bios", "system_password"));
            Assert.AreEqual("Adm1", State("bios", "admin_password"));
            Assert.IsTrue(helper.VerifyPwd(PasswordType.AdminPassword, "Adm1"));
        }

        [Test]
        public void TypeNamesExactAndCaseSensitive()
        {
            SetState("bios", "admin_password", "Adm1");
            SetState("bios", "hdd_password", "Hdd1");
            IPbmResetHelper helper = new PbmResetHelper();
            // InternalDiskPassword maps to hdd_password, but a name differing only in case is not
            // matched.
            Assert.IsTrue(helper.IsPwdSet("InternalDiskPassword"));
            Assert.IsFalse(helper.IsPwdSet("adminpassword"));
            Assert.IsFalse(helper.VerifyPwd("ADMINPASSWORD", "Adm1"));
            // VerifyPwd for the disk password is false even with the stored value, while ResetPwd
            // for it succeeds below.
            Assert.IsFalse(helper.VerifyPwd("InternalDiskPassword", "Hdd1"));
            // CardUserPin is refused by both overloads, and ModBayDiskPassword reports unset.
            Assert.IsFalse(helper.ResetPwd("CardUserPin", "1234"));
            Assert.IsFalse(helper.ResetPwd(PasswordType.CardUserPin, "1234"));
            Assert.IsFalse(helper.IsPwdSet(PasswordType.ModBayDiskPassword));
            Assert.IsTrue(helper.ResetPwd("InternalDiskPassword", "Hdd2"));
            Assert.AreEqual("Hdd2", State("bios", "hdd_password"));
            SetState("bios", "admin_required", "1");
            // Unlike ComClientCalls, an admin password is set here, so with admin_required the
            // system reset is refused and no system_password is written.
            Assert.IsFalse(helper.ResetPwd("SystemPassword", "Sys1"));
            Assert.IsNull(State("bios", "system_password"));
        }

        [Test]
        public void HiddenPluginLeavesBiosAlone()
        {
            SetState("bios", "plugin_hidden", "1");
            SetState("bios", "system_password", "Sys1");
            SetState("bios", "admin_required", "1");
            IPbmResetHelper helper = new PbmResetHelper();
            // plugin_hidden makes every call return false and leaves system_password untouched,
            // despite the matching value and admin_required.
            Assert.IsFalse(helper.IsPwdChangeDenied());
            Assert.IsFalse(helper.IsPwdSet("SystemPassword"));
            Assert.IsFalse(helper.VerifyPwd("SystemPassword", "Sys1"));
            Assert.IsFalse(helper.ResetPwd(PasswordType.SystemPassword, "Sys2"));
            Assert.AreEqual("Sys1", State("bios", "system_password"));
        }
    }
}
