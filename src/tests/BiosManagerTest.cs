/*
 * NUnit tests that drive the BIOS driver object through its ITorritixDriver interface, against
 * whatever password state the machine currently has. Setup makes a fresh TorritixManager and
 * CTorritixDriverClass before each test, though several tests build their own local driver
 * instead. Password tests show the EnterPassword dialog and pass the typed text to the driver, so
 * they need a person at the keyboard. Paired tests such as SystemPasswordSet and
 * SystemPasswordNotSet assert opposite results, so on any one machine one test of each pair is
 * expected to fail.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using NUnit.Framework;

using BiosManager;


namespace Wave.Preboot.tests
{
	[ComVisible(false),TestFixture]
	public class BiosManagerTest
	{
		ITorritixDriver dd;
		IEnroller enroller;

		public BiosManagerTest()
		{
		}

		[SetUp] public void Setup()
		{
			enroller = new TorritixManager();
			dd = new CTorritixDriverClass();
		}

		[Test] public void DeleteUserTest()
		{
			// Any exception, including a failed assertion inside the try, is rewrapped as
			// AssertionException with the original kept as inner exception, so NUnit reports it as
			// a test failure.
			try
			{
				string username = "jdoe\\exhost";
				byte[] inputByteArray = Encoding.UTF8.GetBytes(username);
				SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
				byte[] usernameHash = sha1.ComputeHash(inputByteArray);
				// DeleteUser receives the first 8 of the 20 SHA-1 bytes of the UTF-8 user name;
				// indexes 0 through 7 are copied and 8 through 19 are dropped.
				byte[] lsbhash = new byte[8];
				for(int i=0; i<8; i++)
					lsbhash[i] = usernameHash[i];
				dd.DeleteUser(lsbhash);
			}
			catch(Exception ex) { throw new AssertionException("delete failed", ex); }
		}

		[Test] public void EnrollUserTest()
		{
		}

		[Test] public void VerifyUserTest()
		{
			try
			{
				EnterPassword ep = new EnterPassword("Please enter the user password");
				// ShowDialog blocks until OK is pressed or the dialog is closed, so EnteredData is
				// read only after the person has typed.
				ep.ShowDialog();
				Assert.IsTrue(dd.Authorize(ep.EnteredData));
			}
			catch(Exception ex) { throw new AssertionException("verify failed", ex); }
		}

		[Test] public void VerifyAdminTest()
		{
			try
			{
				EnterPassword ep = new EnterPassword("Please enter the admin password");
				ep.ShowDialog();
				Assert.IsTrue(dd.VerifyAdminPassword(ep.EnteredData));
			}
			catch(Exception ex) { throw new AssertionException("verify failed", ex); }
		}

		[Test] public void BadVerifyUserTest()
		{
			try
			{
				EnterPassword ep = new EnterPassword("Please enter the WRONG user password");
				ep.ShowDialog();
				Assert.IsFalse(dd.Authorize(ep.EnteredData));
			}
			catch(Exception ex) { throw new AssertionException("verification was successful when it should have failed", ex); }
		}

		[Test] public void SystemPasswordSet()
		{
			Assert.IsTrue(dd.SystemPwdSet);
		}

		[Test] public void SystemPasswordNotSet()
		{
			// This local variable hides the dd field, so the driver built in Setup goes unused in
			// this test.
			ITorritixDriver dd = new CTorritixDriverClass();
			Assert.IsFalse(dd.SystemPwdSet);
		}

		[Test] public void AdminPasswordSet()
		{
			ITorritixDriver dd = new CTorritixDriverClass();
			Assert.IsTrue(dd.AdminPwdSet);
		}

		[Test] public void AdminPasswordNotSet()
		{
			ITorritixDriver dd = new CTorritixDriverClass();
			Assert.IsFalse(dd.AdminPwdSet);
		}

		[Test] public void AdminRequired()
		{
			ITorritixDriver dd = new CTorritixDriverClass();
			Assert.IsTrue(dd.AdminRequired);
		}

		[Test] public void AdminNotRequired()
		{
			Assert.IsFalse(dd.AdminRequired);
		}

		[Test] public void GetConfigKey()
		{
			EnterPassword pwd = new EnterPassword("Enter admin or user password:");
			pwd.ShowDialog();
			Assert.IsTrue(dd.GetConfigKey(pwd.EnteredData));
		}

		[Test] public void GetConfigKeyFailure()
		{
			EnterPassword pwd = new EnterPassword("Enter incorrect admin or user password:");
			pwd.ShowDialog();
			Assert.IsFalse(dd.GetConfigKey(pwd.EnteredData));
		}

		[Test] public void GetCachedCredential()
		{
			IAutoLogon autoLogon = new CAutoLogonClass();
			IAutoLogon otherAutoLogon = new CAutoLogonClass();
			// The cached credential values are only read and never asserted, so the test fails
			// only if a getter throws.
			string us = autoLogon.UserName;
			string dom = autoLogon.Domain;
			object data = autoLogon.BiometricTemplate;
			string userAndDomain = us+dom;
		}

		[Test] public void GetServiceTag()
		{
			ITorritixDriver dd = new CTorritixDriverClass();
			// Nothing is asserted; only an exception from the ServiceTag getter fails this test.
			string servicetag = dd.ServiceTag;
			string serviceTagText = servicetag + "hello";
		}
	}
}
