/*
 * Wraps the Windows directory object picker (IDsObjectPicker) as a modal dialog that yields a
 * domain and a user name. DoModal calls Initialize to build one scope description in unmanaged
 * memory and hand it to the picker, then shows the dialog. ProcessSelections reads the returned
 * selection list into ADObject entries, and ExtractDataValues derives Domain and User from the
 * first entry only. The flag classes hold the bit values that Initialize combines, and PInvoke
 * supplies the global-memory lock used to read the selection list. Domain and User stay null until
 * DoModal runs and are empty strings when the picker returns no data or no items.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Wave.DsObjectPickerDialog
{
    public class PInvoke
    {
        /// <summary>
        /// Returns a pointer to the contents of a global memory handle; ProcessSelections uses it
        /// on the handle returned by GetData.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        /// <summary>
        /// Releases the lock taken by GlobalLock; ProcessSelections calls it in a finally block so
        /// the handle is unlocked even if reading fails.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool GlobalUnlock(IntPtr hMem);
    }

    public class DSOP_SCOPE_TYPE_FLAGS
    {
        public const uint DSOP_SCOPE_TYPE_TARGET_COMPUTER = 0x00000001;
        public const uint DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN = 0x00000002;
        public const uint DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN = 0x00000004;
        public const uint DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN = 0x00000008;
        public const uint DSOP_SCOPE_TYPE_GLOBAL_CATALOG = 0x00000010;
        public const uint DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN = 0x00000020;
        public const uint DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN = 0x00000040;
        public const uint DSOP_SCOPE_TYPE_WORKGROUP = 0x00000080;
        public const uint DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE = 0x00000100;
        public const uint DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200;
    };

    public class DSOP_INIT_INFO_FLAGS
    {
        public const uint DSOP_FLAG_MULTISELECT = 0x00000001;
        public const uint DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002;
    };

    public class DSOP_SCOPE_INIT_INFO_FLAGS
    {
        public const uint DSOP_SCOPE_FLAG_STARTING_SCOPE = 0x00000001;
        public const uint DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT = 0x00000002;
        public const uint DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP = 0x00000004;
        public const uint DSOP_SCOPE_FLAG_WANT_PROVIDER_GC = 0x00000008;
        public const uint DSOP_SCOPE_FLAG_WANT_SID_PATH = 0x00000010;
        public const uint DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH = 0x00000020;
        public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS = 0x00000040;
        public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS = 0x00000080;
        public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS = 0x00000100;
        public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS = 0x00000200;
    }

    public class DSOP_FILTER_FLAGS_FLAGS
    {
        public const uint DSOP_FILTER_INCLUDE_ADVANCED_VIEW = 0x00000001;
        public const uint DSOP_FILTER_USERS = 0x00000002;
        public const uint DSOP_FILTER_BUILTIN_GROUPS = 0x00000004;
        public const uint DSOP_FILTER_WELL_KNOWN_PRINCIPALS = 0x00000008;
        public const uint DSOP_FILTER_UNIVERSAL_GROUPS_DL = 0x00000010;
        public const uint DSOP_FILTER_UNIVERSAL_GROUPS_SE = 0x00000020;
        public const uint DSOP_FILTER_GLOBAL_GROUPS_DL = 0x00000040;
        public const uint DSOP_FILTER_GLOBAL_GROUPS_SE = 0x00000080;
        public const uint DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL = 0x00000100;
        public const uint DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE = 0x00000200;
        public const uint DSOP_FILTER_CONTACTS = 0x00000400;
        public const uint DSOP_FILTER_COMPUTERS = 0x00000800;
    }

    public class DSOP_DOWNLEVEL_FLAGS
    {
        /// <summary>
        /// Each downlevel value ORs the high bit 0x80000000 with one distinct low bit, so USERS is
        /// 0x80000001 and GLOBAL_GROUPS is 0x80000004.
        /// </summary>
        public const uint DSOP_DOWNLEVEL_FILTER_USERS = (0x80000000 | 0x00000001);
        public const uint DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS = (0x80000000 | 0x00000002);
        public const uint DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS = (0x80000000 | 0x00000004);
        public const uint DSOP_DOWNLEVEL_FILTER_COMPUTERS = (0x80000000 | 0x00000008);
        public const uint DSOP_DOWNLEVEL_FILTER_WORLD = (0x80000000 | 0x00000010);
        public const uint DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER = (0x80000000 | 0x00000020);
        public const uint DSOP_DOWNLEVEL_FILTER_ANONYMOUS = (0x80000000 | 0x00000040);
        public const uint DSOP_DOWNLEVEL_FILTER_BATCH = (0x80000000 | 0x00000080);
        public const uint DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER = (0x80000000 | 0x00000100);
        public const uint DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP = (0x80000000 | 0x00000200);
        public const uint DSOP_DOWNLEVEL_FILTER_DIALUP = (0x80000000 | 0x00000400);
        public const uint DSOP_DOWNLEVEL_FILTER_INTERACTIVE = (0x80000000 | 0x00000800);
        public const uint DSOP_DOWNLEVEL_FILTER_NETWORK = (0x80000000 | 0x00001000);
        public const uint DSOP_DOWNLEVEL_FILTER_SERVICE = (0x80000000 | 0x00002000);
        public const uint DSOP_DOWNLEVEL_FILTER_SYSTEM = (0x80000000 | 0x00004000);
        public const uint DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS = (0x80000000 | 0x00008000);
        public const uint DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER = (0x80000000 | 0x00010000);
        public const uint DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS = (0x80000000 | 0x00020000);
        public const uint DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE = (0x80000000 | 0x00040000);
        public const uint DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE = (0x80000000 | 0x00080000);
        public const uint DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON = (0x80000000 | 0x00100000);
    }

    public class CLIPBOARD_FORMAT
    {
        /// <summary>
        /// ProcessSelections passes this name to DataFormats.GetFormat to get the clipboard format
        /// Id it requests from the data object.
        /// </summary>
        public const string CFSTR_DSOP_DS_SELECTION_LIST = "CFSTR_DSOP_DS_SELECTION_LIST";
    }

    public class DsObjectPickerDialog
    {
        public string Domain
        {
            get
            {
                return _sDomain;
            }
        }

        public string User
        {
            get
            {
                return _sUser;
            }
        }

        protected string _sDomain;
        protected string _sUser;
        /// <summary>
        /// Holds one entry per selected object after DoModal, or null when nothing came back; only
        /// element 0 is read by ExtractDataValues.
        /// </summary>
        protected ADObject[] _ADObject;

        public DsObjectPickerDialog()
        {
        }

        ~DsObjectPickerDialog()
        {
        }

        public void DoModal(IntPtr parentHandle)
        {
            IDataObject iDataObj = null;
            IDsObjectPicker iDsop = Initialize();
            // Blocks until the picker closes; iDataObj receives the selection data.
            iDsop.InvokeDialog(parentHandle, out iDataObj);
            // A null iDataObj makes ProcessSelections return null, which ExtractDataValues turns
            // into empty Domain and User.
            _ADObject = ProcessSelections(iDataObj);

            // no return value from function so we don't know
            // how the invoke dialog completed.
            // but if _ADObject is set then CANCEL wasn't pressed...

            // Extract user and domain name from the UPN, or else from the ADsPath.
            // ADsPath is typically WinNT://domain/user.
            ExtractDataValues();
        }

        private IDsObjectPicker Initialize()
        {
            DSObjectPicker obj = new DSObjectPicker();
            IDsObjectPicker iDsop = (IDsObjectPicker)obj;

            // Create an array of the flags each scope will support.

            DSOP_SCOPE_INIT_INFO[] scopeInfos = new DSOP_SCOPE_INIT_INFO[1];
            // cbSize tells the picker the size of the structure it is reading.
            scopeInfos[0].cbSize = (uint)Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
            // All scope types except WORKGROUP are combined, giving 0x7F | 0x100 | 0x200 = 0x37F.
            scopeInfos[0].flType = (DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_TARGET_COMPUTER | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_GLOBAL_CATALOG | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE | DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE);
            scopeInfos[0].flScope = (DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_STARTING_SCOPE | DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT | DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS | DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS);

            // Uplevel scopes offer users and global distribution groups: 0x2 | 0x40 = 0x42.
            scopeInfos[0].FilterFlags.Uplevel.flBothModes = (DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_USERS | DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_GLOBAL_GROUPS_DL);
            // Downlevel scopes offer users and global groups: 0x80000001 | 0x80000004 =
            // 0x80000005.
            scopeInfos[0].FilterFlags.flDownlevel = (DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_USERS | DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS);

            scopeInfos[0].pwzADsPath = null; // use default
            scopeInfos[0].pwzDcName = null; // use default
            scopeInfos[0].hr = HRESULT.S_OK;

            // now move it to an unmanaged area of memory
            IntPtr pScopeInfos = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)));
            // The single scope is copied into the unmanaged block that aDsScopeInfos points to,
            // because the picker reads the scope array through a raw pointer.
            Marshal.StructureToPtr(scopeInfos[0], pScopeInfos, false);

            // set up the init info
            DSOP_INIT_INFO initInfo = new DSOP_INIT_INFO();
            initInfo.cbSize = (uint)Marshal.SizeOf(initInfo);
            initInfo.pwzTargetComputer = null; // NULL = local
            // This count must match the number of structures in the block at pScopeInfos, which
            // holds exactly one.
            initInfo.cDsScopeInfos = 1; // Just the one in this scopeInitInfo 
            initInfo.aDsScopeInfos = pScopeInfos;
            // MULTISELECT (0x1) and SKIP_TARGET_COMPUTER_DC_CHECK (0x2) give 0x3; although several
            // objects can be picked, only the first one sets Domain and User.
            initInfo.flOptions = (DSOP_INIT_INFO_FLAGS.DSOP_FLAG_MULTISELECT | DSOP_INIT_INFO_FLAGS.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK);
            // No extra attributes are requested, so the attribute name pointer stays zero.
            initInfo.cAttributesToFetch = 0;
            initInfo.apwzAttributeNames = System.IntPtr.Zero;

            // Initialize the dialog.
            iDsop.Initialize(ref initInfo);
            // Initialize has taken its copy of the scope.
            Marshal.FreeHGlobal(pScopeInfos);

            // The returned picker has already received its init info and is ready for
            // InvokeDialog.
            return iDsop;
        }

        private ADObject[] ProcessSelections(IDataObject dataObj)
        {
            if (dataObj == null)
            {
                // A null data object means no selection data came back, and the caller then leaves
                // Domain and User empty.
                return null;
            }

            ADObject[] adObject = null;

            STGMEDIUM medium = new STGMEDIUM();
            medium.tymed = (uint)System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;
            medium.hGlobal = IntPtr.Zero;
            medium.pUnkForRelease = null;

            FORMATETC formatetc = new FORMATETC();
            // The selection list is requested in the registered CFSTR_DSOP_DS_SELECTION_LIST
            // format, delivered as an HGLOBAL.
            formatetc.cfFormat = DataFormats.GetFormat(CLIPBOARD_FORMAT.CFSTR_DSOP_DS_SELECTION_LIST).Id;
            formatetc.ptd = IntPtr.Zero;
            formatetc.dwAspect = (uint)System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
            // -1 asks for all of the data rather than one part of it.
            formatetc.lindex = -1;
            formatetc.tymed = (uint)System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;

            dataObj.GetData(ref formatetc, out medium);
            {
                IntPtr pDsObjList = PInvoke.GlobalLock(medium.hGlobal);
                try
                {
                    IntPtr pdsos = pDsObjList;

                    // The first 32-bit value of the list is the item count; when it is zero or
                    // less, adObject stays null.
                    int cItems = Marshal.ReadInt32(pdsos);

                    if (cItems > 0)
                    {
                        adObject = new ADObject[cItems];
                        // The count is followed by one more 32-bit field, so the selection array
                        // starts at byte offset 4 * 2 = 8.
                        pdsos = (IntPtr)((long)pdsos + (Marshal.SizeOf(typeof(uint)) * 2)); // aDsSelection is at the third position. So we skip the first 2 positions.

                        for (int i = 0; i < cItems; i++)
                        {
                            //Specifies a DS_SELECTION structure that contains information about the selected object
                            var dso = (DS_SELECTION)Marshal.PtrToStructure(pdsos, typeof(DS_SELECTION));
                            // Each step advances by the marshalled size of DS_SELECTION, so item i
                            // is read at 8 + i * SizeOf(DS_SELECTION) bytes from the start.
                            pdsos =(IntPtr)((long)pdsos + Marshal.SizeOf(typeof(DS_SELECTION)));

                            adObject[i] = new ADObject();
                            adObject[i].pwzName = dso.pwzName;
                            adObject[i].pwzADsPath = dso.pwzADsPath;
                            // The class name is stored in lower case.
                            adObject[i].pwzClass = dso.pwzClass.ToLower();
                            adObject[i].pwzUPN = dso.pwzUPN;
                        }
                    }
                }
                finally
                {
                    PInvoke.GlobalUnlock(pDsObjList);
                }
            }

            return adObject;
        }

        private void ExtractDataValues()
        {
            // Both values are reset first, so a run with no selection leaves them empty instead of
            // keeping earlier results.
            _sDomain = "";
            _sUser = "";

            if (_ADObject == null)
            {
                return;
            }

            // Only the first selected object is used, even when several were picked.
            string sUPNName = _ADObject[0].pwzUPN;

            if (string.Empty != sUPNName)
            {
                char[] atSplitter = { '@' };
                char[] dotSplitter = { '.' };
                string[] sToken = sUPNName.Split(atSplitter, 2);
                _sUser = sToken[0];
                _sDomain = sToken[1];
                string[] sDomainToken = _sDomain.Split(dotSplitter, 3);
                _sDomain = sDomainToken[0];
            }
            else
            {
                // Now extract the domain/User name from the ADsPath
                string pwzADsPath = _ADObject[0].pwzADsPath;

                int iIndex = pwzADsPath.IndexOf("WinNT://", 0, pwzADsPath.Length);
                if (iIndex == -1)
                {
                    throw new Exception("\n Unexpected Result -- bad DsObjectPicker results");
                }
                // Cut out the WinNT:// part
                string ADsNoWinNT = pwzADsPath.Substring(iIndex + 8);

                char[] splitter = { '/' };
                // The split is capped at 3 parts, so any further slashes stay in the last token.
                string[] ADsTokens = ADsNoWinNT.Split(splitter, 3);

                // if we have a DC/Domain
                if (ADsTokens.Length == 3)
                {
                    // With three parts, the first is skipped; for example "A/B/C" gives Domain "B"
                    // and User "C".
                    _sDomain = ADsTokens[1];
                    _sUser = ADsTokens[2];
                }
                // If we have a Domain...
                else if (ADsTokens.Length == 2)
                {
                    // With two parts, "DOM/usr" gives Domain "DOM" and User "usr".
                    _sDomain = ADsTokens[0];
                    _sUser = ADsTokens[1];
                }
                else
                {
                    // If we're here it shouldn't be...
                    throw new Exception("\n Unexpected Result -- bad DsObjectPicker results");
                }
            }

            // This check applies to both the UPN and ADsPath paths, so a domain longer than 15
            // characters fails with an exception after Domain and User have already been set.
            if (_sDomain.Length > /*_MAX_DOMAIN_NAME_SIZE*/ 15)
            {
                throw new Exception("\n Domain: " + _sDomain + " is too long\n");
            }
        }
    }
}
