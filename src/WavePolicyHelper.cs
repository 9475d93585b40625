using System;
using Microsoft.Win32;

namespace Wave.Preboot
{
    static class WavePolicyHelper
    {
        /// <summary>
        /// Vista Provider and Filter CLSID's
        /// </summary>
        private const string sProvider = "WaveCredentialProvider";
        private const string sProviderFilter = "Wave Filter";


        private const string sProviderReg = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\Credential Providers\\{60D915E7-DEFE-4FB8-BCFF-D957259C4FDF}";
        private const string sProviderFilterReg = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\Credential Provider Filters\\{F0D48C2C-6014-4F70-AC0C-8676522E2C76}";

        private const string sWinLogonReg = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";

        const string sWaveCommonReg = @"SOFTWARE\Wave Systems Corp.\Common";

        const string sDisableCad = "DisableCAD";
        const string sGinaName = "GinaDLL";
        const string sGinaValue = "waveGina.dll";

        /// <summary>
        /// The Wave value counts outstanding requests, and Winlogon gets 1 while that count is
        /// above zero. If the Wave key is absent this returns false and writes nothing.
        /// </summary>
        public static bool SetVistaDisableCad(bool disable)
        {
            bool bRes = false;

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(sWaveCommonReg, true);
                if (key == null)
                {
                    return false;
                }

                // A missing value reads as null, which converts to 0.
                uint nDisableCad = Convert.ToUInt32(key.GetValue(sDisableCad));

                if (disable)
                {
                    nDisableCad++;
                }
                else
                {
                    // The count stays at zero instead of going below it, so extra off calls change
                    // nothing.
                    if (nDisableCad > 0)
                    {
                        nDisableCad--;
                    }
                }

                key.SetValue(sDisableCad, nDisableCad, RegistryValueKind.DWord);
                key.Close();
                
                //WinLogon reg
                key = Registry.LocalMachine.OpenSubKey(sWinLogonReg, true);
                // If this key cannot be opened, the updated count is already saved but Winlogon is
                // left as it was.
                if (key == null)
                {
                    return false;
                }

                key.SetValue(sDisableCad, nDisableCad > 0 ? 1 : 0);
                key.Close();

                bRes = true;
            }
            catch (Exception)
            {
                // Registry errors, such as lacking write rights, are reported as false.
                bRes = false;
            }

            return bRes;
        }

        /// <summary>
        /// Increments the DisableCAD request count and turns
        /// DisableCAD on in the Winlogon registry key
        /// </summary>
        public static bool TurnVistaDisableCADOn()
        {
            return SetVistaDisableCad(true);
        }


        /// <summary>
        /// Decrements the DisableCAD request count and turns
        /// DisableCAD off in the Winlogon registry key when it reaches zero
        /// </summary>
		public static bool TurnVistaDisableCADOff()
		{
            return SetVistaDisableCad(false);
		}

		/// <summary>
		/// The function checks if the User Operating System is VISTA or other
		/// </summary>
		public static bool IsVistaOS()
		{
			// Vista reports major version 6, and later releases report 6 or more, so they pass
			// too.
			int OSVersion = System.Environment.OSVersion.Version.Major;

            return (OSVersion >= 6);
		}
    }
}
