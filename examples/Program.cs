// Example host for the library surface: the preboot users page, the enrollment wizard, the
// directory user picker, and the IPrebootManager / IPbmResetHelper members called as a COM client would.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Wave.DsObjectPickerDialog;
using Wave.Preboot;

namespace PrebootExample
{
    static class Program
    {
        /// <summary>
        /// Windows Forms and its modal dialogs need the main thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments the command is empty and matches nothing below, so the usage line
            // is printed and 1 returned.
            string command = args.Length > 0 ? args[0] : "";
            if (command == "users")
            {
                UserManageControl page = new UserManageControl();
                Form form = new Form();
                form.Text = "Preboot users";
                form.ClientSize = page.Size;
                page.Dock = DockStyle.Fill;
                form.Controls.Add(page);
                form.Shown += delegate { page.InitializeButtons(); };
                Application.Run(form);
                return 0;
            }
            if (command == "wizard")
            {
                // The second argument is passed as the wizard's mode, and an empty string is
                // passed when it is absent.
                new PrebootWizardForm(args.Length > 1 ? args[1] : "").ShowDialog();
                return 0;
            }
            if (command == "picker")
            {
                DsObjectPickerDialog picker = new DsObjectPickerDialog();
                picker.DoModal(IntPtr.Zero);
                Console.WriteLine("User: " + picker.User);
                Console.WriteLine("Domain: " + picker.Domain);
                return 0;
            }
            // Any other word names an interface member; an overload taking an enum is tried before one taking a string.
            foreach (MethodInfo method in typeof(IPrebootManager).GetMethods().Concat(typeof(IPbmResetHelper).GetMethods())
                .Where(m => m.Name == command && m.GetParameters().Length == args.Length - 1)
                .OrderBy(m => m.GetParameters().Count(p => p.ParameterType == typeof(string))))
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                try
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        Type type = parameters[i].ParameterType;
                        // Enum parameters take a member name, so the argument SystemPassword
                        // becomes PasswordType.SystemPassword. Other types go through
                        // Convert.ChangeType with the invariant culture, so numbers always use a
                        // period as the decimal point.
                        values[i] = type.IsEnum ? Enum.Parse(type, args[i + 1]) : Convert.ChangeType(args[i + 1], type, CultureInfo.InvariantCulture);
                    }
                }
                catch (Exception)
                {
                    // A conversion failure moves on to the next candidate, so a word that is not
                    // an enum member falls through to an overload taking a string.
                    continue;
                }
                // Each call gets a new object of the class that matches the member's declaring
                // interface.
                object target = method.DeclaringType == typeof(IPrebootManager) ? (object)new PrebootManager() : new PbmResetHelper();
                try
                {
                    object result = method.Invoke(target, values);
                    // Invoke returns null for a void member, so those members report done instead
                    // of a value.
                    Console.WriteLine(method.ReturnType == typeof(void) ? command + ": done" : command + ": " + result);
                    return 0;
                }
                catch (TargetInvocationException e)
                {
                    // The member's own exception arrives wrapped. Its HRESULT is printed as eight
                    // hex digits, and no further overload is tried.
                    Console.WriteLine(command + ": failed, HRESULT 0x" + e.InnerException.HResult.ToString("X8") + " " + e.InnerException.Message);
                    return 1;
                }
            }
            // Reached for an unknown word, for a wrong argument count, or when no candidate's
            // arguments convert.
            Console.WriteLine("usage: Example users | wizard <mode> | picker | <IPrebootManager or IPbmResetHelper member> [arguments]");
            return 1;
        }
    }
}
