using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using Stubs;

[assembly: Apartment(System.Threading.ApartmentState.STA)]

namespace Wave.Preboot.tests.automated
{
    /// <summary>
    /// Base of the automated tests: each test gets its own, empty stand-in state folder.
    /// </summary>
    public abstract class StubStateTest
    {
        protected string stateFolder;

        [SetUp]
        public void CreateStateFolder()
        {
            stateFolder = Path.Combine(Path.GetTempPath(), "preboot-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(stateFolder);
            Environment.SetEnvironmentVariable("PREBOOT_STUB_STATE", stateFolder);
            // the test runner set its own principal; the program's admin checks need the Windows one
            Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
        }

        [TearDown]
        public void DeleteStateFolder()
        {
            Directory.Delete(stateFolder, true);
        }

        protected static void SetState(string device, string key, string value)
        {
            StubState.Set(device, key, value);
        }

        protected static string State(string device, string key)
        {
            return StubState.Get(device, key, null);
        }

        protected static string Hex(byte[] key)
        {
            return BitConverter.ToString(key).Replace("-", "");
        }
    }

    /// <summary>
    /// Answers the modal dialogs that open while a test runs, as a person would: each new dialog is
    /// handed to the next answer, after its text is kept in Texts. Dialogs left over are cancelled.
    /// </summary>
    public class DialogAnswerer : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly Queue<Action<Form>> answers;
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public DialogAnswerer(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            timer.Interval = 200;
            timer.Tick += OnTick;
            timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
                forms.Add(form);
            foreach (Form form in forms)
            {
                if (!form.Modal || !form.Visible || seen.Contains(form))
                    continue;
                seen.Add(form);
                Texts.Add(TextOf(form));
                Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : Result(DialogResult.Cancel);
                // run after this tick, so a dialog that the answer opens is answered too
                form.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        answer(form);
                    }
                    catch (Exception ex)
                    {
                        // a wrong dialog fails the test instead of hanging the run
                        Texts.Add("answer failed: " + ex.Message);
                        form.DialogResult = DialogResult.Cancel;
                    }
                }));
            }
        }

        /// <summary>
        /// A message box's text, or else the form's title.
        /// </summary>
        public static string TextOf(Form form)
        {
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text != null ? (string)text.GetValue(form) : form.Text;
        }

        public static Action<Form> Result(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        /// <summary>
        /// Types into the named controls (found anywhere on the form), then clicks the named button.
        /// </summary>
        public static Action<Form> Fill(string button, params string[] namesAndTexts)
        {
            return form =>
            {
                for (int i = 0; i + 1 < namesAndTexts.Length; i += 2)
                    Find(form, namesAndTexts[i]).Text = namesAndTexts[i + 1];
                ((Button)Find(form, button)).PerformClick();
            };
        }

        public static Control Find(Control parent, string name)
        {
            Control[] found = parent.Controls.Find(name, true);
            if (found.Length == 0)
                throw new ArgumentException("no control " + name + " on " + parent.Name);
            return found[0];
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
