using System;
using System.Runtime.InteropServices;

namespace Wave.Preboot
{
    /// <summary>
    /// Queries the smart-card plugin by late binding, so this assembly needs no reference to its
    /// type library; every failure reads as false.
    /// </summary>
    internal static class TdmHelper
    {
        /// <summary>
        /// Returns true if TDM supports primary authentication at boot time.
        /// </summary>
        /// <returns>True if the current version of TDM provides primary authentication at boot.</returns>
        public static bool TdmLockOnStartEnabled()
        {
            bool result = false;

            try
            {
                Object pluginSupportObject = Utils.COMCreateObject("TdmUserInterface.CPluginInfo");

                // The object is used if it is a COM object, whose members are reached by late
                // binding, or if it exposes IPbmPluginHelper, which carries the member invoked below.
                if (pluginSupportObject != null && (Marshal.IsComObject(pluginSupportObject) || pluginSupportObject.GetType().GetInterface("IPbmPluginHelper") != null))
                {
                    Type type = pluginSupportObject.GetType();
                    Object resultObj = type.InvokeMember("IsPrimarySecurityEnabled", System.Reflection.BindingFlags.InvokeMethod,
                        null, pluginSupportObject, null);
                    // Throws if the member does not return a bool; the catch below turns that into
                    // false too.
                    result = (bool)resultObj;
                }
            }
            catch
            { // If the object is not supported, return false.
            }

            return result;
        }

        /// <summary>
        /// Returns true if TDM has been fully initialized via BIOS.
        /// </summary>
        /// <returns>True if the current version of TDM is fully initialized via BIOS.</returns>
        public static bool TdmInitialized()
        {
            bool result = false;

            try
            {
                Object pluginSupportObject = Utils.COMCreateObject("TdmUserInterface.CPluginInfo");

                if (pluginSupportObject != null && (Marshal.IsComObject(pluginSupportObject) || pluginSupportObject.GetType().GetInterface("IPbmPluginHelper") != null))
                {
                    Type type = pluginSupportObject.GetType();
                    Object resultObj = type.InvokeMember("IsPrimaryInitialized", System.Reflection.BindingFlags.InvokeMethod,
                        null, pluginSupportObject, null);
                    result = (bool)resultObj;
                }
            }
            catch
            { // If the object is not supported, return false.
            }

            return result;
        }
    }
}
