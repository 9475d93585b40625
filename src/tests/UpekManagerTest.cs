/*
 * NUnit tests for UpekManager and the Upek COM wrapper. Each test creates its own objects and,
 * where it needs a user, picks one with DsObjectPickerDialog.
 */
using System;
using System.Runtime.InteropServices;
using NUnit.Framework;

namespace Wave.Preboot.tests
{
	[ComVisible(false), TestFixture]
	public class UpekManagerTest
	{
		
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern System.IntPtr GetDesktopWindow();

		public UpekManagerTest()
		{
		}


		[SetUp] public void Setup()
		{
		}

		[Test] public void VerifyPassphrase()
		{
			UpekManager wvuMgr = new UpekManager();
			Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
			dlg.DoModal(GetDesktopWindow());
			// Asserts only when the picked user is already enrolled; otherwise the test passes
			// without checking. The passphrase is the same one EnrollUser below writes.
			if(wvuMgr.IsUserEnrolled(dlg.User, dlg.Domain))
				Assert.IsTrue(wvuMgr.VerifyPassphrase(dlg.User, dlg.Domain, "this is a test"));
		}

		[Test] public void EnrollUser()
		{
			UpekManager wvuMgr = new UpekManager();
			Wave.DsObjectPickerDialog.DsObjectPickerDialog dlg = new Wave.DsObjectPickerDialog.DsObjectPickerDialog();
			dlg.DoModal(GetDesktopWindow());
			Assert.IsTrue(wvuMgr.EnrollUser(dlg.User, dlg.Domain, "this is a test"));
		}

		[Test] public void GetUser()
		{
			Upek.IVTApiWrapper vtapi = new Upek.CVTApiWrapperClass();
			// Fetches the user for argument 1 and reads its names without asserting, so only a
			// thrown exception fails this test.
			Upek.IUser pUser = vtapi.GetUser(1);
            string username = pUser.UserName;
            string domainname = pUser.DomainName; 
            String userAndDomain = username + domainname;
		}	
	}
}
