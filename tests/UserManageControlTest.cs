/*
 * Drives the user-management page with a stubbed BIOS that has a system password and two users
 * enrolled with biometric keys. Each test hosts the page in a plain form, usually submits an admin
 * password, and checks the user grid, the context menu, the page's enabled state, and the recorded
 * dialog texts. The dialog answerer cancels any dialog the page opens, including the enroll
 * wizard.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace Wave.Preboot.tests.automated
{
	[TestFixture]
	public class UserManageControlTest : StubStateTest
	{
		private Form host;
		private UserManageControl page;
		private DialogAnswerer answerer;

		/// <summary>
		/// Runs before Open, so the page sees this state when it initializes.
		/// </summary>
		[SetUp] public void EnrollTwoUsers()
		{
			SetState("bios", "system_password", "Qwerty12");
			SetState("bios", "user.ann@pc1", "00112233445566778899AABBCCDDEEFF,biometric");
			SetState("bios", "user.bob@pc1", "FFEEDDCCBBAA99887766554433221100,biometric");
		}

		[TearDown] public void CloseHost()
		{
			// Either field may still be null if a test failed before Open assigned it.
			if (host != null)
				host.Dispose();
			if (answerer != null)
				answerer.Dispose();
		}

		// hosts the page as a settings dialog does and shows it; its dialogs are cancelled
		private void Open()
		{
			// Created first so that dialogs raised while the page initializes are recorded too.
			answerer = new DialogAnswerer();
			host = new Form();
			page = new UserManageControl();
			host.Controls.Add(page);
			host.Show();
			page.InitializeButtons();
			Application.DoEvents();
		}

		private void Submit(string password)
		{
			DialogAnswerer.Find(page, "AdminPasswordTextBox").Text = password;
			((Button)DialogAnswerer.Find(page, "SubmitButton")).PerformClick();
			Application.DoEvents();
		}

		private DataGrid Grid
		{
			get { return (DataGrid)DialogAnswerer.Find(page, "userDataGrid"); }
		}

		private bool EnrollOffered()
		{
			ContextMenu menu = Grid.ContextMenu;
			// OnPopup is protected, so it is invoked by reflection. This runs the menu's Popup
			// handlers, which decide whether item 1, the enroll item, is enabled.
			typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(menu, new object[] { EventArgs.Empty });
			return menu.MenuItems[1].Enabled;
		}

		[Test] public void RightPasswordListsEnrolledUsers()
		{
			Open();
			Assert.IsNull(Grid.DataSource);
			Submit("Qwerty12");
			ArrayList rows = (ArrayList)Grid.DataSource;
			Assert.AreEqual(2, rows.Count);
			// The second row is shown as the resource text followed by 2.
			Assert.AreEqual(Resource.strPBAUser + " 2", ((UserInfo)rows[1]).UserName);
			Assert.IsFalse(DialogAnswerer.Find(page, "AdminPasswordTextBox").Enabled);
			Assert.IsTrue(EnrollOffered());
			SetState("bios", "users_allowed", "2");
			// With two users enrolled and two allowed, enrollment is no longer offered. The menu
			// is re-evaluated on each popup, so no rebind is needed.
			Assert.IsFalse(EnrollOffered());
			Assert.IsEmpty(answerer.Texts);
		}

		[Test] public void ThirdWrongPasswordDisablesPage()
		{
			Open();
			Submit("Wrong99");
			// A wrong password clears the box, but the page stays usable until the third try.
			Assert.AreEqual("", DialogAnswerer.Find(page, "AdminPasswordTextBox").Text);
			Assert.IsTrue(page.Enabled);
			Submit("Wrong99");
			Submit("Wrong99");
			Assert.AreEqual(new[] { Resource.strReEnterPwd, Resource.strReEnterPwd, Resource.strExceedPwdAttempts }, answerer.Texts.ToArray());
			Assert.IsFalse(page.Enabled);
			// No grid data is ever bound after failed attempts.
			Assert.IsNull(Grid.DataSource);
		}

		// a rebind (here after the wizard of Enroll is cancelled) first ends the lookup the last bind started
		[Test] public void EnrollEndsEarlierNameLookup()
		{
			Open();
			Submit("Qwerty12");
			// aResult holds the async result of the name lookup started by the last bind.
			FieldInfo lookup = typeof(UserManageControl).GetField("aResult", BindingFlags.NonPublic | BindingFlags.Instance);
			System.Runtime.Remoting.Messaging.AsyncResult first = (System.Runtime.Remoting.Messaging.AsyncResult)lookup.GetValue(page);
			Grid.ContextMenu.MenuItems[1].PerformClick();
			// Clicking Enroll opens the wizard, which the answerer cancels. The rebind that
			// follows must call EndInvoke on the earlier lookup before starting a new one.
			Assert.IsTrue(first.EndInvokeCalled);
			Assert.AreNotSame(first, lookup.GetValue(page));
			Assert.AreEqual(2, ((ArrayList)Grid.DataSource).Count);
		}

		[Test] public void NoSystemPasswordWarnsAndLocksBoxes()
		{
			SetState("bios", "system_password", null);
			Open();
			// Opening with no system password shows only this warning and leaves the submit button
			// disabled.
			Assert.AreEqual(new[] { Resource.strSysPwdUnsetUserPage }, answerer.Texts.ToArray());
			Assert.IsFalse(DialogAnswerer.Find(page, "SubmitButton").Enabled);
		}
	}
}
