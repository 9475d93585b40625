/*
 * Drives the preboot enrollment wizard through its pages, with "bios", "sensor" and "card" state
 * seeded per test. Open builds the form for a mode string, shows it and pumps messages. Next types
 * into named boxes, clicks the wizard's Next button and pumps again, so the page name and status
 * label can be read straight after. Open's answerer answers each dialog in turn and cancels
 * extras, and tests assert its Texts to pin down exactly which messages appeared. Keys are read
 * back as hex so the bios, sensor and card stores can be compared.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using NUnit.Framework;

namespace Wave.Preboot.tests.automated
{
	[TestFixture]
	public class PrebootWizardFormTest : StubStateTest
	{
		/// <summary>
		/// The wizard stores entries under "user." plus this lowercased account of the running
		/// test, so state keys are built from it.
		/// </summary>
		private static readonly string me = (Environment.UserName + "@" + Environment.UserDomainName).ToLower();
		private PrebootWizardForm form;
		private WizardControl wizard;
		private DialogAnswerer answerer;

		/// <summary>
		/// TearDown runs even after a failed assert, so no form or answer timer outlives its test.
		/// </summary>
		[TearDown] public void CloseWizard()
		{
			if (form != null)
				form.Dispose();
			if (answerer != null)
				answerer.Dispose();
		}

		// every dialog of the run gets the next answer (or is cancelled), so none can hang a test
		private void Open(string mode, params Action<Form>[] answers)
		{
			answerer = new DialogAnswerer(answers);
			form = new PrebootWizardForm(mode);
			form.Show();
			// Pumping lets the shown form finish loading before wizardControl is looked up.
			Application.DoEvents();
			wizard = (WizardControl)DialogAnswerer.Find(form, "wizardControl");
		}

		private string Page
		{
			get { return wizard.WizardPages[wizard.SelectedIndex].Name; }
		}

		// types into the named boxes of the page on show, then presses Next
		private void Next(params string[] namesAndTexts)
		{
			for (int i = 0; i + 1 < namesAndTexts.Length; i += 2)
				DialogAnswerer.Find(form, namesAndTexts[i]).Text = namesAndTexts[i + 1];
			wizard.NextButton.PerformClick();
			// Pumping lets work queued by the click run before Page or Status is read.
			Application.DoEvents();
		}

		private string Status
		{
			get { return DialogAnswerer.Find(form, "label10").Text; }
		}

		private static string BiosKey
		{
			// The bios entry is "<hex key>,<auth type>"; the key is the part before the comma.
			get { return State("bios", "user." + me).Split(',')[0]; }
		}

		private static string SensorKey
		{
			// The sensor holds the key as base64 bytes, turned into the same hex form as BiosKey
			// so the two compare directly.
			get { return Hex(Convert.FromBase64String(State("sensor", "user." + me))); }
		}

		[Test] public void EnrollsFingerprintOnSensorAndBios()
		{
			SetState("sensor", "finger", me);
			// The one answer goes to the account picker opened by the select button.
			Open("preboot biometric", DsObjectPickerDialogTest.Account(Environment.UserDomainName + "\\" + Environment.UserName));
			Assert.AreEqual("CreateAdminPasswordPage", Page);
			// With no system password stored, the run starts on CreateAdminPasswordPage and saves
			// the typed password as system_password.
			Next("createAdminPassword_enterPasswordTextBox", "Qwerty12", "createAdminPassword_reenterPasswordTextBox", "Qwerty12");
			Assert.AreEqual("Qwerty12", State("bios", "system_password"));
			Assert.AreEqual("SelectUserPage", Page);
			DialogAnswerer.Find(form, "selectUserPage_userNameTextBox").Text = "";
			DialogAnswerer.Find(form, "selectUserPage_domainTextBox").Text = "";
			((Button)DialogAnswerer.Find(form, "selectUserPage_selectButton")).PerformClick();
			// With both boxes blanked, Select fills the domain from the picker's answer.
			Assert.AreEqual(Environment.UserDomainName, DialogAnswerer.Find(form, "selectUserPage_domainTextBox").Text);
			Next();
			Assert.AreEqual("EnrollmentStatusPage", Page);
			StringAssert.StartsWith(Resource.strSucceedEnroll, Status);
			Assert.AreEqual(SensorKey, BiosKey);
			StringAssert.EndsWith(",biometric", State("bios", "user." + me));
			// The picker is the only dialog of the whole run.
			Assert.AreEqual(1, answerer.Texts.Count);
		}

		[Test] public void EnrollsSmartcardOnCardAndBios()
		{
			SetState("bios", "system_password", "Qwerty12");
			SetState("bios", "auth_type", "smartcard");
			SetState("card", "inserted", "1");
			Open("preboot");
			Next("enterPasswordsPage_AdminPasswordTextBox", "Qwerty12");
			// With a system password stored, the run begins on EnterPasswordsPage; this second
			// Next passes the following page without input.
			Next();
			Assert.AreEqual("EnrollmentTypeSelectionPage", Page);
			Next();
			Assert.AreEqual("InsertSmartcardPage", Page);
			Next("InsertSmartcardPage_enterPinTextBox", "2468", "InsertSmartcardPage_reenterPinTextBox", "2468");
			Assert.AreEqual("SmartcardSSOPage", Page);
			// without logon the card keeps the no-password value: no Windows account needed here
			((CheckBox)DialogAnswerer.Find(form, "SmartcardSSOCheckBox")).Checked = false;
			Next();
			Assert.AreEqual("EnrollmentStatusPage", Page);
			Assert.AreEqual("2468", State("card", "userpin"));
			// The card keeps the account name as base64 UTF-16 text and its key matches the bios
			// key in hex.
			Assert.AreEqual(me, Encoding.Unicode.GetString(Convert.FromBase64String(State("card", "public"))));
			Assert.AreEqual(Hex(Convert.FromBase64String(State("card", "key"))), BiosKey);
			StringAssert.EndsWith(",smartcard", State("bios", "user." + me));
			Assert.IsEmpty(answerer.Texts);
		}

		[Test] public void SmartcardUserInBiometricModeGetsCardPage()
		{
			SetState("bios", "auth_type", "smartcard");
			SetState("bios", "user." + me, "00,smartcard");
			answerer = new DialogAnswerer();
			// This constructor takes user and domain; the page list alone shows that a smartcard
			// user gets InsertSmartcardPage even in biometric mode.
			form = new PrebootWizardForm("preboot biometric", null, Environment.UserName, Environment.UserDomainName);
			wizard = (WizardControl)DialogAnswerer.Find(form, "wizardControl");
			string pages = "";
			foreach (WizardPage page in wizard.WizardPages)
				pages += page.Name + " ";
			Assert.AreEqual("CreateAdminPasswordPage SelectUserPage InsertSmartcardPage EnrollInstallPage EnrollmentStatusPage ", pages);
		}

		[Test] public void UnknownModeWordThrows()
		{
			using (DialogAnswerer a = new DialogAnswerer())
			{
				// An unknown mode word makes the constructor throw, naming the word, after showing
				// strFailInitWzrd once.
				Exception e = Assert.Throws<Exception>(() => new PrebootWizardForm("preboot fingerprint"));
				StringAssert.Contains("fingerprint", e.Message);
				Assert.AreEqual(new[] { Resource.strFailInitWzrd }, a.Texts.ToArray());
			}
		}

		[Test] public void ThirdWrongBiosPasswordEndsWithoutEnrollment()
		{
			SetState("bios", "system_password", "Qwerty12");
			SetState("sensor", "finger", me);
			Open("preboot biometric");
			for (int i = 0; i < 3; i++)
			{
				Assert.AreEqual("EnterPasswordsPage", Page);
				Next("enterPasswordsPage_AdminPasswordTextBox", "Wrong99");
			}
			// Two wrong tries each bring a re-enter message and the third the attempts-exceeded
			// one; the run then ends with no sensor entry written.
			Assert.AreEqual(new[] { Resource.strReEnterPwd, Resource.strReEnterPwd, Resource.strExceedPwdAttempts }, answerer.Texts.ToArray());
			Assert.AreEqual("EnrollmentStatusPage", Page);
			Assert.AreEqual(Resource.strNoEnrollment, Status);
			Assert.IsNull(State("sensor", "user." + me));
		}

		[Test] public void AdminPasswordAloneIsCheckedAsAdmin()
		{
			SetState("bios", "admin_password", "Qwerty12");
			SetState("bios", "admin_required", "1");
			SetState("sensor", "finger", me);
			Open("preboot biometric");
			// an empty box is no admin password, though it equals the unset system password
			Next("enterPasswordsPage_AdminPasswordTextBox", "");
			Assert.AreEqual("EnterPasswordsPage", Page);
			// The admin password is accepted and leads to creating a new system password.
			Next("enterPasswordsPage_AdminPasswordTextBox", "Qwerty12");
			Next("createAdminPassword_enterPasswordTextBox", "Asdf1234", "createAdminPassword_reenterPasswordTextBox", "Asdf1234");
			Assert.AreEqual("Asdf1234", State("bios", "system_password"));
			Next();
			StringAssert.StartsWith(Resource.strSucceedEnroll, Status);
			Assert.AreEqual(new[] { Resource.strReEnterPwd }, answerer.Texts.ToArray());
		}

		[Test] public void NoFingerFailsOnStatusPage()
		{
			// Without a sensor finger the enrollment fails on the status page and no bios user
			// entry is written.
			Open("preboot biometric");
			Next("createAdminPassword_enterPasswordTextBox", "Qwerty12", "createAdminPassword_reenterPasswordTextBox", "Qwerty12");
			Next();
			Assert.AreEqual("EnrollmentStatusPage", Page);
			Assert.AreEqual(Resource.strNoEnrollment, Status);
			Assert.IsNull(State("bios", "user." + me));
		}

		[Test] public void ReenrollKeepsPassphrase()
		{
			// Both stores are seeded with one key; after re-enrollment both still hold it, so the
			// existing key is reused.
			byte[] key = Utils.CreateKeyByte_16("earlier passphrase");
			SetState("bios", "system_password", "Qwerty12");
			SetState("bios", "user." + me, Hex(key) + ",biometric");
			SetState("sensor", "user." + me, Convert.ToBase64String(key));
			SetState("sensor", "finger", me);
			Open("preboot biometric");
			Next("enterPasswordsPage_AdminPasswordTextBox", "Qwerty12");
			Next();
			Assert.AreEqual("EnrollmentStatusPage", Page);
			StringAssert.StartsWith(Resource.strSucceedEnroll, Status);
			Assert.AreEqual(Hex(key), SensorKey);
			Assert.AreEqual(Hex(key), BiosKey);
		}
	}
}
