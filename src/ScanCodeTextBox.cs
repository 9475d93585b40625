using System.Runtime.InteropServices;
using System.Windows.Forms; 

namespace Wave.Preboot
{
	public class ScanCodeTextBox : System.Windows.Forms.TextBox
	{
		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;

		private System.ComponentModel.IContainer components;
		[DllImport("kernel32.dll", EntryPoint="Beep")]		
		public static extern bool Beep( int freq, int duration);

		public ScanCodeTextBox()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
		{
			if (msg.Msg == WM_KEYDOWN || msg.Msg == WM_KEYUP)
			{
				// The key message lParam packs the repeat count in bits 0-15, the hardware scan
				// code in bits 16-23 and the extended-key flag in bit 24; casting through long
				// keeps only the low 32 bits on 64-bit processes.
				int lParam = (int)(long)msg.LParam;
				int scan_code = lParam & 0x00FF0000;
				scan_code >>= 16;

				// Bit 24 separates keys that share a scan code, such as the arrow keys and the
				// numeric keypad (left arrow and keypad 4 are both 75).
				bool is_extended = (((lParam >> 24) & 1) == 1);
				if (!ValidScanCode(scan_code, is_extended))
				{
					// Both key down and key up are swallowed so the control never sees half of a
					// rejected keystroke, but only key down beeps, so each press beeps once.
					if (msg.Msg == WM_KEYDOWN)
						Beep(500,50);
					return true;
				}
			}

			return base.PreProcessMessage(ref msg);
		}
		private bool IsControlCharacter(int scan_code, bool is_extended)
		{
			// Shift and Caps Lock are allowed so that upper-case letters can be typed, since every
			// code is checked, not just those that produce characters.
			int[] ascii_control_scan_code_array = new int[7]
				{ 1 /*escape*/, 14 /*bksp*/, 15 /*tab*/, 28 /*ret*/ , 42 /*left shift*/, 54 /*right shift*/, 58 /*caps*/ };
			int[] extended_control_scan_code_array = new int [4]
				{ 69 /*num lock*/, 75 /*left arrow*/, 77 /*right arrow*/, 83 /*del*/};

			bool b_control_char = false;
			foreach(int i in ascii_control_scan_code_array)
			{
				if (i == scan_code)
				{
					b_control_char = true;
					break;
				}

			}
			// The navigation codes count only with the extended flag; without it 75, 77 and 83 are
			// keypad digits and stay rejected.
			if(is_extended)
			{
				foreach(int j in extended_control_scan_code_array)
				{
					if (j == scan_code)
					{
						b_control_char = true;
						break;
					}
				}
			}
			return b_control_char;
		}

		/// <summary>
		/// Filters by physical key position, not by the resulting character, so the rule holds
		/// under any keyboard layout: top-row digits and punctuation, the three letter rows and the
		/// space bar (0x39) pass, everything else fails.
		/// </summary>
		private bool ValidScanCode(int scan_code, bool is_extended)
		{
			// Check for control characters
			if (IsControlCharacter(scan_code, is_extended))
				return true;

			// Assume that extended control character scan codes were dealt with above...
			// at this point any extended flag indicates invalid ascii char
			if (is_extended)
				return false;

			// The following ranges correspond to the 0-9, A-Z, a-z ... no others are accepted
			// This also excludes numpad scan codes
			if ((scan_code < 0x02 ||
				scan_code > 0x0D) &&
				(scan_code < 0x10 ||
				scan_code > 0x1B) &&
				(scan_code < 0x1E ||
				scan_code > 0x29) &&
				(scan_code < 0x2B ||
				scan_code > 0x35) && 
				(scan_code != 0x39))
			{
				return false;
			}
			return true;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
