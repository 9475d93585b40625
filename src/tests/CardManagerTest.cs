/*
 * NUnit tests for CardManager and its Applet, run against a live smart card reader. Setup builds a
 * new CardManager before each test. Tests either read state, such as the PKI policy, card presence
 * and PIN status, or write to the card. They prompt for PINs and passwords through EnterPassword,
 * and for a directory user through DsObjectPickerDialog owned by the desktop window. Set and
 * NotSet tests, like Inserted and NotInserted, assert opposite results, so which ones pass depends
 * on the card inserted when they run.
 */
using System;
using System.Runtime.InteropServices;
using NUnit.Framework;

namespace Wave.Preboot.tests
{
	[ComVisible(false), TestFixture]
	public class CardManagerTest
	{
		
		/// <summary>
		/// GetDesktopWindow from user32 supplies the owner handle for the modal object picker
		/// dialog.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern System.IntPtr GetDesktopWindow();

		CardManager cardmanager;

		public CardManagerTest()
		{
		}


		[SetUp] public void Setup()
		{
			cardmanager = new CardManager();
		}

		[Test] public void PKIPolicyEnabledTest()
		{
			Assert.IsTrue(cardmanager.isSCPKIEnabled);
		}

		[Test] public void CardInsertedTest()
		{
			Assert.IsTrue(cardmanager.CardInserted);
		}

		[Test] public void checkTorritixCardTest()
		{
			Assert.IsTrue(cardmanager.IsTorritixCard());
		}

		[Test] public void CardNotInsertedTest()
		{
			Assert.IsFalse(cardmanager.CardInserted);
		}

		[Test] public void VerifyUserPin()
		{
			EnterPassword ep = new EnterPassword("Enter user pin:");
			ep.ShowDialog();
			Assert.IsTrue(cardmanager.Applet.VerifyPassword(ep.EnteredData, PasswordType.CardUserPin));
		}

		[Test] public void VerifyWrongUserPin()
		{
			EnterPassword ep = new EnterPassword("Enter wrong user pin:");
			ep.ShowDialog();
			Assert.IsFalse(cardmanager.Applet.VerifyPassword(ep.EnteredData, PasswordType.CardUserPin));
		}

		[Test] public void AdminPinSetTest()
		{
			Assert.IsTrue(cardmanager.Applet.isPasswordSet(PasswordType.CardMaintenancePin));
		}

		[Test] public void AdminPinNotSetTest()
		{
			Assert.IsFalse(cardmanager.Applet.isPasswordSet(PasswordType.CardMaintenancePin));
		}

		[Test] public void UserPinSetTest()
		{
			Assert.IsTrue(cardmanager.Applet.isPasswordSet(PasswordType.CardUserPin));
		}

		[Test] public void UserPinNotSetTest()
		{
			Assert.IsFalse(cardmanager.Applet.isPasswordSet(PasswordType.CardUserPin));
		}

		[Test] public void SetUserPin()
		{
			EnterPassword ep = new EnterPassword("Create a new user pin:");
			ep.ShowDialog();
			cardmanager.Applet.SetPassword(PasswordType.CardUserPin, ep.EnteredData);
		}

		[Test] public void SetAdminPin()
		{
			EnterPassword ep = new EnterPassword("Create a new admin pin:");
			ep.ShowDialog();
			cardmanager.Applet.SetPassword(PasswordType.CardMaintenancePin, ep.EnteredData);
		}

		[Test] public void EnrollUser()
		{
			Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
			dlg.DoModal(GetDesktopWindow());
			EnterPassword ep = new EnterPassword("Enter your smartcard PIN:");
			ep.ShowDialog();
			Assert.IsTrue(cardmanager.Applet.VerifyPassword(ep.EnteredData, PasswordType.CardUserPin));

			// SetWindowsPassword runs both before the enrolled check and again before EnrollUser.
			// The picked user must not be enrolled at the start, and IsUserEnrolled must turn true
			// once EnrollUser succeeds.
			EnterPassword ep2 = new EnterPassword("Enter your windows password:");
			ep2.ShowDialog();
			cardmanager.Applet.SetWindowsPassword(ep2.EnteredData);
			Assert.IsFalse(cardmanager.Applet.IsUserEnrolled(dlg.User, dlg.Domain));
			cardmanager.Applet.SetWindowsPassword(ep2.EnteredData);
			Assert.IsTrue(cardmanager.Applet.EnrollUser(dlg.User, dlg.Domain, "this is a test"));
			Assert.IsTrue(cardmanager.Applet.IsUserEnrolled(dlg.User, dlg.Domain));
		}

		[Test] public void VerifyUser()
		{
			// Uses fixed credentials, so it passes only if that account was already enrolled with
			// passphrase "test".
			Assert.IsTrue(cardmanager.Applet.VerifyPassphrase("jdoe", "exdom", "test"));
		}

		[Test] public void DeleteUser()
		{
			// Deletes the same fixed account, then checks that it no longer reads as enrolled.
			Assert.IsTrue(cardmanager.Applet.DeleteUser("jdoe", "exdom"));
			Assert.IsFalse(cardmanager.Applet.IsUserEnrolled("jdoe", "exdom"));
		}

		[Test] public void ResetCard()
		{
			EnterPassword ep = new EnterPassword("Enter admin pin:");
			ep.ShowDialog();
			Assert.IsTrue(cardmanager.Applet.ResetCard(ep.EnteredData));
		}

		[Test] public void CheckEnrollAgent()
		{
			Assert.IsTrue(cardmanager.Applet.CheckEnrollAgent());
		}

		[Test] public void EnrollTestUserForSCPKI()
		{
			// Calls another test method directly, which prompts for the PIN and asserts the
			// result, so a wrong PIN stops this test before enrolment.
			VerifyUserPin();
			string user = "test";
			string domain = "corp.example";
			string netbios_domain = "CORP";
			string enrollagent = "dc1\\dc ca";
			Assert.IsTrue(cardmanager.Applet.EnrollSCPKI(user, domain, netbios_domain, enrollagent));
		}

		[Test] public void JNCardTest()
		{
			Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
			dlg.DoModal(GetDesktopWindow());
			VerifyUserPin();
			string user = "test";
			string domain = "corp.example";
			string netbios_domain = "CORP";
			string enrollagent = "dc1\\dc ca";
			Assert.IsTrue(cardmanager.Applet.EnrollSCPKI(user, domain, netbios_domain, enrollagent));
			// After the PKI enrolment, the manager's nullWinPwdVal is stored as the Windows
			// password. The enrolled check then uses the short domain name in lower case.
			cardmanager.Applet.SetWindowsPassword(cardmanager.nullWinPwdVal);
			Assert.IsTrue(cardmanager.Applet.IsUserEnrolled("test", "corp"));
		}
	}
}
