/*
 * Checks how the object picker dialog and its select-user wrapper split a chosen account into a
 * user and a domain. Most tests drive a real modal picker: a DialogAnswerer types the account into
 * the form's first text box and presses its accept button. The nested Selection class skips the
 * form, planting one selection record and calling the private parser by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using DsObjectPicker;
using Wave.DsObjectPickerDialog;
using Picker = Wave.DsObjectPickerDialog.DsObjectPickerDialog;

namespace Wave.Preboot.tests.automated
{
	[TestFixture]
	public class DsObjectPickerDialogTest : StubStateTest
	{
		/// <summary>
		/// Answers the picker: types the account and presses OK.
		/// </summary>
		internal static Action<Form> Account(string account)
		{
			// The action runs on the UI thread once the answerer's timer finds the modal picker; a
			// form without a TextBox or a Button as AcceptButton makes First or the cast throw,
			// and the answerer then cancels the dialog.
			return form =>
			{
				form.Controls.OfType<TextBox>().First().Text = account;
				((Button)form.AcceptButton).PerformClick();
			};
		}

		private static Picker Pick(string account)
		{
			Picker dlg = new Picker();
			// The answerer must exist before DoModal, because DoModal blocks until the form closes
			// and only the answerer's timer closes it.
			using (new DialogAnswerer(Account(account)))
				dlg.DoModal(IntPtr.Zero);
			return dlg;
		}

		[Test] public void DoModalSplitsDownlevelName()
		{
			// A down-level name splits at the backslash: the text before it becomes Domain, the
			// text after it User.
			Picker dlg = Pick(@"FABRIKAM\jsmith");
			Assert.AreEqual("jsmith", dlg.User);
			Assert.AreEqual("FABRIKAM", dlg.Domain);
		}

		[Test] public void SelectUserTakesUpnAndCancel()
		{
			CSelectUser user = new CSelectUserClass();
			// With a UPN, UserName is the part before '@', DomainName the first dot-separated
			// label after it, and DomainDns the whole part after it.
			using (new DialogAnswerer(Account("jsmith@corp.fabrikam.com")))
				Assert.AreEqual(dlg_results.dlg_OK, user.ShowDialog(true));
			Assert.AreEqual("jsmith", user.UserName);
			Assert.AreEqual("corp", user.DomainName);
			Assert.AreEqual("corp.fabrikam.com", user.DomainDns);
			// without a UPN the short domain stands in; Cancel empties the selection
			using (new DialogAnswerer(Account(@"FABRIKAM\jsmith")))
				user.ShowDialog(false);
			Assert.AreEqual("FABRIKAM", user.DomainDns);
			// An answerer with no answers cancels the picker, so ShowDialog returns dlg_Cancel and
			// both names read back empty.
			using (new DialogAnswerer())
				Assert.AreEqual(dlg_results.dlg_Cancel, user.ShowDialog(true));
			Assert.AreEqual("", user.UserName + user.DomainName);
		}

		/// <summary>
		/// The picker stand-in gives two-part paths only: the three-part form a workgroup computer's
		/// account has is fed to the selection parser directly.
		/// </summary>
		private class Selection : Picker
		{
			public Selection(string path)
			{
				_ADObject = new ADObject[] { new ADObject { pwzADsPath = path, pwzUPN = "" } };
				// MethodInfo.Invoke wraps anything the parser throws in a
				// TargetInvocationException, which is why the tests below expect that type here.
				typeof(Picker).GetMethod("ExtractDataValues", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null);
			}
		}

		[Test] public void ThreePartPathTakesMiddleDomain()
		{
			// Three segments after the scheme give the middle one as Domain and the last as User.
			Selection dlg = new Selection("WinNT://WORKGROUP/PC1/jsmith");
			Assert.AreEqual("PC1", dlg.Domain);
			Assert.AreEqual("jsmith", dlg.User);
		}

		[Test] public void BadPathOrLongDomainThrows()
		{
			// Paths with a non-WinNT scheme or only one segment are rejected by the parser.
			Assert.Throws<TargetInvocationException>(() => new Selection("LDAP://CN=jsmith"));
			Assert.Throws<TargetInvocationException>(() => new Selection("WinNT://jsmith"));
			// A domain of 15 characters is kept, and one of 16 makes DoModal throw a plain
			// Exception whose message contains "too long".
			Assert.AreEqual("FIFTEENCHARSDOM", Pick(@"FIFTEENCHARSDOM\jsmith").Domain);
			Exception e = Assert.Throws<Exception>(() => Pick(@"SIXTEENCHARSDOMA\jsmith"));
			StringAssert.Contains("too long", e.Message);
		}
	}
}
