/*
 * Declares the managed layouts and COM interfaces for calling the Windows directory object picker.
 * A caller fills a DSOP_INIT_INFO that points at an unmanaged array of DSOP_SCOPE_INIT_INFO,
 * passes it to IDsObjectPicker.Initialize, and then calls InvokeDialog to get an IDataObject.
 * Calling GetData on that object with a FORMATETC yields a STGMEDIUM. Its global memory holds a
 * DS_SELECTION_LIST followed by the selection entries.
 */
using System;
using System.Runtime.InteropServices;

namespace Wave.DsObjectPickerDialog
{
#pragma warning disable 1591

#region Structures

/// <summary>
/// The uplevel flags are embedded by value, so their three UInt32 fields come before flDownlevel in
/// memory.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
public struct DSOP_FILTER_FLAGS
{
	public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
	public UInt32                    flDownlevel;
}

/// <summary>
/// The caller sets cbSize to the marshalled size of this struct, for example from Marshal.SizeOf.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
public struct DSOP_INIT_INFO
{
	public UInt32          cbSize;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string          pwzTargetComputer;
	public UInt32          cDsScopeInfos;
	/// <summary>
	/// These are raw pointers, not arrays. The caller allocates the cDsScopeInfos scope blocks and
	/// the cAttributesToFetch name pointers in unmanaged memory and frees them after use.
	/// </summary>
	public IntPtr          aDsScopeInfos;
	public UInt32          flOptions;
	public UInt32          cAttributesToFetch;
	public IntPtr          apwzAttributeNames;
}

[Serializable, StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
public struct DSOP_SCOPE_INIT_INFO
{
	public UInt32                    cbSize;
	public UInt32                    flType;
	public UInt32                    flScope;
	[MarshalAs(UnmanagedType.Struct)]
	public DSOP_FILTER_FLAGS         FilterFlags;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string                    pwzDcName;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string                    pwzADsPath;
	public UInt32                    hr;
}

[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
public struct DSOP_UPLEVEL_FILTER_FLAGS
{
	public UInt32                    flBothModes;
	public UInt32                    flMixedModeOnly;
	public UInt32                    flNativeModeOnly;
}

[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
public struct DS_SELECTION
{
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzName;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzADsPath;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzClass;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzUPN;
	public IntPtr pvarFetchedAttributes;
	public UInt32 flScopeType;
}

/// <summary>
/// Entries are read from this field's address onward, found with Marshal.OffsetOf. Entry i lies i
/// times Marshal.SizeOf of DS_SELECTION past that address, and cItems gives the count.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
public struct DS_SELECTION_LIST
{
	public UInt32 cItems;
	public UInt32 cFetchedAttributes;
	public IntPtr aDsSelection;
}

/// <summary>
/// Has the same field layout as DS_SELECTION, so either can be used with Marshal.PtrToStructure on
/// the same entry.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
public struct ADObject 
{
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzName;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzADsPath;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzClass;
	[MarshalAs(UnmanagedType.LPWStr)]
	public string pwzUPN;
	public IntPtr pvarFetchedAttributes;
	public UInt32 flScopeType;
}

#endregion

#region Interfaces

/// <summary>
/// COM dispatches by vtable slot, so the method order here matches the native interface. With
/// InterfaceIsIUnknown the slots follow the three IUnknown methods.
/// </summary>
[ComImport]
[Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDsObjectPicker
{
	void Initialize(ref DSOP_INIT_INFO pInitInfo);
	/// <summary>
	/// Without PreserveSig a failing HRESULT becomes an exception, while success codes return
	/// normally.
	/// </summary>
	void InvokeDialog(IntPtr HWND, out IDataObject lpDataObject);
}

/// <summary>
/// Methods that take IntPtr keep their slot positions without typed marshalling.
/// </summary>
[ComImport]
[Guid("0000010e-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IDataObject
{
	/// <summary>
	/// PreserveSig returns GetData's HRESULT as an int instead of throwing. Zero means success.
	/// </summary>
	[PreserveSig]
	int GetData( [In] ref FORMATETC pFormatEtc, [Out] out STGMEDIUM b);
	void GetDataHere(ref FORMATETC pFormatEtc, ref STGMEDIUM b);
	[PreserveSig] int QueryGetData(IntPtr a);
	[PreserveSig] int GetCanonicalFormatEtc(IntPtr a, IntPtr b);
	[PreserveSig] int SetData(IntPtr a, IntPtr b, [In,MarshalAs(UnmanagedType.Bool)]int c);
	[PreserveSig] int EnumFormatEtc( [In,MarshalAs(UnmanagedType.U4)]uint a, IntPtr b);
	[PreserveSig] int DAdvise(IntPtr a, [In,MarshalAs(UnmanagedType.U4)] uint b, IntPtr c, [Out][MarshalAs(UnmanagedType.U4)] out uint d);
	[PreserveSig] int DUnadvise([In,MarshalAs(UnmanagedType.U4)] uint a);
	[PreserveSig] int EnumDAdvise(IntPtr a);
}

#endregion

#region Enums
public enum DVASPECT : int
{
	DVASPECT_CONTENT   = 1,
	DVASPECT_THUMBNAIL = 2,
	DVASPECT_ICON      = 4,
	DVASPECT_DOCPRINT  = 8
}

/// <summary>
/// Each value is a single bit, so one FORMATETC can accept several media at once. TYMED_NULL means
/// no medium.
/// </summary>
public enum TYMED : int
{
	TYMED_HGLOBAL   = 1,
	TYMED_FILE      = 2,
	TYMED_ISTREAM   = 4,
	TYMED_ISTORAGE  = 8,
	TYMED_GDI       = 16,
	TYMED_MFPICT    = 32,
	TYMED_ENHMF     = 64,
	TYMED_NULL      = 0
}
#endregion

#region Structures
public struct FORMATETC
{
	public int cfFormat;
	public IntPtr ptd;
	public UInt32 dwAspect;
	public int lindex;
	public UInt32 tymed;
}

/// <summary>
/// After a successful GetData the medium belongs to the caller, who releases it, for example with
/// ReleaseStgMedium.
/// </summary>
public struct STGMEDIUM
{
	public uint tymed;
	public IntPtr hGlobal;
	public object pUnkForRelease;
}
#endregion
#pragma warning restore 1591
}
