using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace Wave.Preboot.tests.automated
{
    /// <summary>
    /// The Advanced Settings dialog, its Windows Logon, System Passwords and Smartcard
    /// tabs, and the password, PIN, reset and wait-for-card dialogs they open.
    /// </summary>
    [TestFixture]
    public class AdvancedSettingsDialogTest : StubStateTest
    {
        /// <summary>
        /// Pwd and Pwd2 are two valid passwords; WaveKey is the HKLM key the Windows Logon tests
        /// create and then delete.
        /// </summary>
        const string Pwd = "Abc123!x", Pwd2 = "Xyz789!q", WaveKey = @"SOFTWARE\Wave Systems Corp.\Common";
        /// <summary>
        /// Answers that end a message box with the given choice; a test lists them in the order the
        /// boxes appear.
        /// </summary>
        static readonly Action<Form> Ok = DialogAnswerer.Result(DialogResult.OK), Yes = DialogAnswerer.Result(DialogResult.Yes),
            No = DialogAnswerer.Result(DialogResult.No);
        // the DialogResult of each acted-on form as it closed, in closing order
        readonly List<DialogResult> closedWith = new List<DialogResult>();

        /// <summary>
        /// NUnit runs every test on one fixture instance, so without this closedWith[0] could be a
        /// form from an earlier test.
        /// </summary>
        [SetUp]
        public void ClearClosedWith()
        {
            closedWith.Clear();
        }

        /// <summary>
        /// Xvfb has no window manager to activate a shown form: do what it would.
        /// </summary>
        static void Activate(Form f)
        {
            // OnActivated is protected, hence the reflection; it runs the dialog's activation
            // code, such as the keyboard layout switch checked below.
            typeof(Form).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { EventArgs.Empty });
        }

        static void Settings()
        {
            // The program's entry point with no arguments opens the Advanced Settings dialog and
            // returns once it closes.
            PrebootManager.Main(new string[0]);
        }

        /// <summary>
        /// Runs the call, answering its dialogs; forms still open after 20 s are closed so a broken
        /// test fails instead of hanging.
        /// </summary>
        static DialogAnswerer Run(Action call, params Action<Form>[] answers)
        {
            // Set only by the timer's Tick, so the assertion below can tell a timed-out run from a
            // normal one.
            bool hung = false;
            using (var a = new DialogAnswerer(answers))
            using (var guard = new System.Windows.Forms.Timer { Interval = 20000 })
            {
                // Closes the newest form first so an inner modal dialog ends before the one that
                // opened it; setting DialogResult on a modal form ends its ShowDialog.
                guard.Tick += (s, e) =>
                {
                    hung = true;
                    foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                        f.DialogResult = DialogResult.Cancel;
                };
                // A Windows Forms timer ticks on this thread's message loop, which keeps running
                // inside the modal ShowDialog that call() enters.
                guard.Start();
                call();
                // A failure here names the forms the answerer saw, to find the one that stayed
                // open.
                Assert.IsFalse(hung, "dialogs left open: " + string.Join(", ", a.Texts));
                return a;
            }
        }

        /// <summary>
        /// Acts on the form, keeping the DialogResult it closes with; closes it if it stays open
        /// unless it is to close by itself.
        /// </summary>
        Action<Form> Act(Action<Form> action, bool close = true)
        {
            return f =>
            {
                // Hooked before the action runs, so a form that the action itself closes is still
                // recorded, and nested forms are recorded inner first.
                f.FormClosing += (s, e) => closedWith.Add(f.DialogResult);
                action(f);
                // A form left with DialogResult.None would block its ShowDialog until the guard
                // fired; pass close = false for forms that close themselves, like the
                // wait-for-card form.
                if (close && f.DialogResult == DialogResult.None)
                    f.DialogResult = DialogResult.Cancel;
            };
        }

        /// <summary>
        /// Fills the form's boxes and clicks OK, once per try.
        /// </summary>
        Action<Form> Submit(params string[][] tries)
        {
            // A wrong try leaves the form open for the next one; after the last try Act cancels it
            // if it is still open (CreatePassword test: closedWith[0] is Cancel).
            return Act(f => { foreach (string[] t in tries) DialogAnswerer.Fill("okButton", t)(f); });
        }

        static string[] New(string pwd)
        {
            // Box names and values in pairs, for a form that creates a password or PIN.
            return new[] { "newTextBox", pwd, "confirmTextBox", pwd };
        }

        static string[] Change(string current, string pwd)
        {
            // The same pairs for a change form, which also asks for the current value.
            return new[] { "currentTextBox", current, "newTextBox", pwd, "confirmTextBox", pwd };
        }

        static Control Page(Form f, string page, string control)
        {
            // Selecting the tab runs whatever the dialog does on a tab change; the Smartcard tab,
            // for example, then waits for a card.
            TabControl tabs = (TabControl)DialogAnswerer.Find(f, "tabControl1");
            tabs.SelectedTab = tabs.TabPages[page];
            return DialogAnswerer.Find(f, control);
        }

        /// <summary>
        /// With a reader and a visible BIOS all three tabs show; with no reader and a hidden BIOS
        /// only Windows Logon shows.
        /// </summary>
        [TestCase("1", "0", "windowsLogonTabPage systemPasswordsTabPage smartcardTabPage")]
        [TestCase("0", "1", "windowsLogonTabPage")]
        public void AdvancedSettings_ShowsTabsInEnglishAndRestoresLayout(string reader, string hidden, string tabs)
        {
            SetState("card", "reader", reader);
            SetState("bios", "hidden", hidden);
            // The layout is German and both English and German are installed, so the dialog has an
            // English layout to switch to.
            SetState("keyboard", "current", "00000407");
            SetState("keyboard", "installed", "00000409,00000407");
            string shown = null, layout = null;
            Run(Settings, Act(f =>
            {
                Activate(f);
                // a person switches to German while the dialog is open: the window system tells the form
                SetState("keyboard", "current", "00000407");
                // Stands in for the window system telling the form about the switch to German;
                // reading the layout just after shows the dialog forced English (00000409) again.
                typeof(Form).GetMethod("OnInputLanguageChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f,
                    new object[] { new InputLanguageChangedEventArgs(new System.Globalization.CultureInfo("de-DE"), 0) });
                layout = State("keyboard", "current");
                shown = string.Join(" ", ((TabControl)DialogAnswerer.Find(f, "tabControl1")).TabPages.Cast<TabPage>().Select(p => p.Name));
            }));
            Assert.AreEqual(tabs, shown);
            Assert.AreEqual("00000409", layout);
            // After the dialog closes, the German layout the person had is back.
            Assert.AreEqual("00000407", State("keyboard", "current"));
        }

        [Test]
        public void AdvancedSettings_WithoutEnglishLayout_WarnsAndCloses()
        {
            SetState("keyboard", "current", "00000407");
            SetState("keyboard", "installed", "00000407");
            // Texts[1] is the warning box, which Ok closes; the layout is left at German.
            DialogAnswerer a = Run(Settings, Activate, Ok);
            Assert.AreEqual(Resource.TitleWarning + ": " + Resource.strBlocked, a.Texts[1]);
            Assert.AreEqual("00000407", State("keyboard", "current"));
        }

        [Test]
        public void WindowsLogon_TickTurnsSsoLoginManagerAndDisableCadOnThenOff()
        {
            // DisableCAD starts at 0 so the test can see it change while the box is ticked and
            // return when it is unticked.
            Registry.LocalMachine.CreateSubKey(WaveKey).SetValue("DisableCAD", 0);
            string ssoOn = null;
            object cadOn = null;
            try
            {
                DialogAnswerer a = Run(Settings, Act(f =>
                {
                    CheckBox box = (CheckBox)DialogAnswerer.Find(f, "enableLogonCheckBox");
                    box.Focus();
                    box.Checked = true;
                    ssoOn = State("bios", "sso_enabled");
                    cadOn = Registry.LocalMachine.OpenSubKey(WaveKey).GetValue("DisableCAD");
                    box.Checked = false;
                }), Yes, Ok);
                Assert.AreEqual(new[] { Resource.strSSOEnabled1 + " " + Resource.strSSOEnabled2, Resource.strRestartReq }, a.Texts.Skip(1));
                Assert.AreEqual("1", ssoOn);
                Assert.AreEqual("1", State("loginmanager", "state"));
                // Ticking sets DisableCAD to 1 only on Vista and leaves it at 0 elsewhere.
                Assert.AreEqual(WavePolicyHelper.IsVistaOS() ? 1 : 0, cadOn);
                Assert.AreEqual("0", State("bios", "sso_enabled"));
                Assert.AreEqual(0, Registry.LocalMachine.OpenSubKey(WaveKey).GetValue("DisableCAD"));
            }
            finally
            {
                // In finally so the key is removed even when an assertion fails; DeleteSubKeyTree
                // removes it whole, whatever it held before.
                Registry.LocalMachine.DeleteSubKeyTree(WaveKey);
            }
        }

        [Test]
        public void WindowsLogon_TickWithLoginManagerLeftDisabledKeepsOtherDisableCadRequests()
        {
            // DisableCAD is already 1 from elsewhere; with No the login manager stays disabled,
            // and unticking must not clear that 1.
            Registry.LocalMachine.CreateSubKey(WaveKey).SetValue("DisableCAD", 1);
            try
            {
                Run(Settings, Act(f =>
                {
                    CheckBox box = (CheckBox)DialogAnswerer.Find(f, "enableLogonCheckBox");
                    box.Focus();
                    box.Checked = true;
                    box.Checked = false;
                }), No);
                Assert.AreEqual(1, Registry.LocalMachine.OpenSubKey(WaveKey).GetValue("DisableCAD"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(WaveKey);
            }
        }

        [Test]
        public void WindowsLogon_ShowsStoredPolicyLockedWhenNotChangeable()
        {
            // SSO is stored as on but may not be changed, so the box shows ticked and disabled.
            SetState("bios", "sso_enabled", "1");
            SetState("bios", "sso_allowed", "0");
            CheckBox box = null;
            Run(Settings, Act(f => box = (CheckBox)DialogAnswerer.Find(f, "enableLogonCheckBox")));
            Assert.IsTrue(box.Checked);
            Assert.IsFalse(box.Enabled);
        }

        [Test]
        public void SystemPasswords_CreateThenChangeAdminPassword()
        {
            string set = null, change = null, created = null;
            DialogAnswerer a = Run(Settings, Act(f =>
            {
                // Trace: Texts[0] is this dialog, [1] the create form, [2] its success box, [3]
                // the change form, [4] its success box; the button text goes from Set to Change
                // after the first click.
                Button b = (Button)Page(f, "systemPasswordsTabPage", "adminButton");
                set = b.Text;
                b.PerformClick();
                change = b.Text;
                created = State("bios", "admin_password");
                b.PerformClick();
            }), Submit(New(Pwd)), Ok, Submit(Change(Pwd, Pwd2)), Ok);
            Assert.AreEqual(new[] { Resource.strSet, Resource.strChange, Pwd }, new[] { set, change, created });
            Assert.AreEqual(Pwd2, State("bios", "admin_password"));
            Assert.AreEqual(new[] { Resource.strSuccessCreate, Resource.strSuccessChange }, new[] { a.Texts[2], a.Texts[4] });
        }

        [Test]
        public void Smartcard_SetThenChangeUserPin()
        {
            SetState("card", "inserted", "1");
            string set = null, change = null;
            DialogAnswerer a = Run(Settings, Act(f =>
            {
                Button b = (Button)Page(f, "smartcardTabPage", "userPinButton");
                set = b.Text;
                b.PerformClick();
                change = b.Text;
                b.PerformClick();
            }), Submit(New("1357")), Ok, Submit(Change("1357", "2468")), Ok);
            Assert.AreEqual(new[] { Resource.strSetUserPin, Resource.strChangeUserPin }, new[] { set, change });
            Assert.AreEqual("2468", State("card", "userpin"));
            Assert.AreEqual(new[] { Resource.strSuccessCreate, Resource.strSuccessChangePin }, new[] { a.Texts[2], a.Texts[4] });
        }

        [Test]
        public void Smartcard_SetAdminPinAfterConfirmation()
        {
            SetState("card", "inserted", "1");
            string change = null;
            DialogAnswerer a = Run(Settings, Act(f =>
            {
                Button b = (Button)Page(f, "smartcardTabPage", "adminPinButton");
                b.PerformClick();
                change = b.Text;
            }), Submit(New("8642")), Yes, Ok);
            // Texts[2] is the confirmation, which Yes accepts before Ok closes the success box.
            Assert.AreEqual(Resource.strConfirmSetAdminPin + "\n\n", a.Texts[2]);
            Assert.AreEqual("8642", State("card", "adminpin"));
            Assert.AreEqual(Resource.strChangeAdminPin, change);
        }

        [Test]
        public void Smartcard_ResetWithWrongAdminPinTwiceAborts()
        {
            SetState("card", "inserted", "1");
            SetState("card", "adminpin", "8642");
            SetState("card", "userpin", "1357");
            // Two wrong admin PINs end it: the reset form closes with Abort after
            // strExceedOldPinAttempts. The card itself has 1 of its 3 tries left, so the limit is
            // the form's, and the user PIN survives.
            DialogAnswerer a = Run(Settings, Act(f => ((Button)Page(f, "smartcardTabPage", "resetButton")).PerformClick()),
                Submit(new[] { "pinTextBox", "1111" }, new[] { "pinTextBox", "2222" }), Ok, Ok);
            Assert.AreEqual(new[] { Resource.strReEnterPin2, Resource.strExceedOldPinAttempts }, a.Texts.Skip(2));
            Assert.AreEqual(DialogResult.Abort, closedWith[0]);
            Assert.AreEqual("1357", State("card", "userpin"));
        }

        [Test]
        public void ResetPinForm_WaitsForFormattedCardThenResetsWithRightAdminPin()
        {
            SetState("card", "inserted", "1");
            SetState("card", "formatted", "0");
            SetState("card", "adminpin", "8642");
            SetState("card", "userpin", "1357");
            DialogAnswerer a = Run(() => new ResetPinForm().ShowDialog(), Act(f =>
            {
                Action<Form> click = DialogAnswerer.Fill("okButton", "pinTextBox", "8642");
                click(f);
                // The card taken out while the form is open: the next click should wait for a card
                // before trying the PIN again.
                SetState("card", "inserted", "0");
                SetState("card", "formatted", "1");
                click(f);
                click(f);
            }), Ok, Act(f => SetState("card", "inserted", "1"), false), Ok);
            Assert.AreEqual(new[] { Resource.strUnformattedCardMsg + " " + Resource.strTryAgainCardMsg, "Insert Smart Card",
                Resource.strSuccessResetCard }, a.Texts.Skip(1));
            Assert.AreEqual(new[] { DialogResult.OK, DialogResult.OK }, closedWith);
            // Reset empties the user PIN and gives its tries back.
            Assert.AreEqual("", State("card", "userpin"));
        }

        [Test]
        public void Smartcard_TabWaitsForCardThenEnablesPinButtons()
        {
            bool enabled = false, closedOnUiThread = true;
            Thread ui = Thread.CurrentThread;
            Action<Form> insert = Act(f =>
            {
                // The wait form polls for the card; this check fails if it is closed from its
                // polling thread and not from the UI thread.
                f.FormClosing += (s, e) => closedOnUiThread &= Thread.CurrentThread == ui;
                SetState("card", "inserted", "1");
            }, false);
            // Opening the tab with no card shows the first wait form; the click after the card is
            // taken out shows the second.
            DialogAnswerer a = Run(Settings, Act(f =>
            {
                Button b = (Button)Page(f, "smartcardTabPage", "userPinButton");
                enabled = b.Enabled;
                // the card taken out while the tab is open: the PIN button waits for it again
                SetState("card", "inserted", "0");
                b.PerformClick();
            }), insert, insert);
            Assert.AreEqual(new[] { "Insert Smart Card", "Insert Smart Card", Resource.strSetUserPin }, a.Texts.Skip(1));
            Assert.AreEqual(new[] { DialogResult.OK, DialogResult.OK }, closedWith.Take(2));
            Assert.IsTrue(closedOnUiThread, "the wait form was closed from its polling thread");
            Assert.IsTrue(enabled);
        }

        [Test]
        public void ChangePassword_ThreeWrongCurrentPasswordsAbort()
        {
            SetState("bios", "system_password", Pwd);
            // Three wrong current passwords: two re-enter boxes, then the exceed box, and the form
            // closes with Abort, leaving the stored password.
            DialogAnswerer a = Run(() => new PrebootManager().ConfigurePassword(PasswordType.SystemPassword),
                Submit(Change("Wrong1!a", Pwd2), Change("Wrong2!a", Pwd2), Change("Wrong3!a", Pwd2)), Ok, Ok, Ok);
            Assert.AreEqual(new[] { Resource.strReEnterOldPwd, Resource.strReEnterOldPwd, Resource.strExceedOldPwdAttempts }, a.Texts.Skip(1));
            Assert.AreEqual(DialogResult.Abort, closedWith[0]);
            Assert.AreEqual(Pwd, State("bios", "system_password"));
        }

        [Test]
        public void CreatePassword_RefusesShortMismatchedAndWeakPasswords()
        {
            // Trace: "Ab1" is too short, the second try's boxes differ, and "abcdefgh" fails
            // complexity. Yes on the complexity error shows the rules box, and after the last try
            // Act cancels the form, so nothing is stored.
            DialogAnswerer a = Run(() => new PrebootManager().ConfigurePassword(PasswordType.SystemPassword),
                Submit(New("Ab1"), new[] { "newTextBox", Pwd, "confirmTextBox", Pwd2 }, New("abcdefgh")), Ok, Ok, Yes, Ok);
            Assert.AreEqual(new[] { Resource.strPasswordLength, Resource.strReEnterPwd, Resource.strPasswordComplexityError,
                string.Format(Resource.strPasswordComplexityRules, 6, 32, true, true, false, 1, 1, 1, 1) }, a.Texts.Skip(1));
            Assert.AreEqual(DialogResult.Cancel, closedWith[0]);
            Assert.IsNull(State("bios", "system_password"));
        }

        [Test]
        public void CreatePassword_NewSystemPasswordOffersEnrollment()
        {
            PrebootManager pm = new PrebootManager();
            // No declines the fingerprint enrollment offer; the new password is both stored and
            // kept on pm.
            DialogAnswerer a = Run(() => pm.ConfigurePassword(PasswordType.SystemPassword), Submit(New(Pwd)), Ok, No);
            Assert.AreEqual(Pwd, State("bios", "system_password"));
            Assert.AreEqual(Pwd, pm.SystemPassword);
            StringAssert.Contains("enroll fingerprints", a.Texts[2]);
        }

        [Test]
        public void ConfigurePassword_AdminRequired_NewSystemPasswordTakesAdminPassword()
        {
            SetState("bios", "admin_password", Pwd);
            SetState("bios", "admin_required", "1");
            string prompt = null;
            // With an admin password set and required, the system password form asks for the admin
            // password as its current value and the prompt changes with it.
            DialogAnswerer a = Run(() => new PrebootManager().ConfigurePassword(PasswordType.SystemPassword), Act(f =>
            {
                prompt = DialogAnswerer.Find(f, "promptLabel").Text;
                DialogAnswerer.Fill("okButton", Change(Pwd, Pwd2))(f);
            }), Ok);
            Assert.AreEqual(new[] { Resource.strTitleChangeSystemPwd, Resource.strWarningPassword2, Resource.strSuccessChange },
                new[] { a.Texts[0], prompt, a.Texts[1] });
            Assert.AreEqual(Pwd2, State("bios", "system_password"));
        }

        [Test]
        public void ConfigurePassword_RefusesAdminOverSystemOrDiskPasswordAndDiskPasswordWithoutDrive()
        {
            PrebootManager pm = new PrebootManager();
            SetState("bios", "hdd_password", Pwd);
            // The same manager refuses an admin password while a disk password exists, then while
            // a system password exists. A disk password is refused when "supported" lists no disk;
            // each Texts[0] is that single message box.
            string hdd = Run(() => pm.ConfigurePassword(PasswordType.AdminPassword), Ok).Texts[0];
            SetState("bios", "system_password", Pwd);
            string system = Run(() => pm.ConfigurePassword(PasswordType.AdminPassword), Ok).Texts[0];
            SetState("bios", "supported", "admin,system");
            string disk = Run(() => pm.ConfigurePassword(PasswordType.InternalDiskPassword), Ok).Texts[0];
            Assert.AreEqual(new[] { Resource.strNoAdminAllowHDD, Resource.strNoAdminAllow, Resource.strWarningPassword1 }, new[] { hdd, system, disk });
            Assert.IsNull(State("bios", "admin_password"));
        }
    }
}
