using System;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities.COM
{
    /// <summary>
    /// The OLE embedding interface of an ActiveX control, declared up to DoVerb (the designer shows a
    /// control's property pages with OLEIVERB_PROPERTIES). The slots before it keep the vtable order;
    /// their interface arguments are passed as raw pointers.
    /// </summary>
    [ComImport]
    [Guid("00000112-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleObject
    {
        [PreserveSig]
        int SetClientSite(IntPtr pClientSite);

        [PreserveSig]
        int GetClientSite(out IntPtr ppClientSite);

        [PreserveSig]
        int SetHostNames([MarshalAs(UnmanagedType.LPWStr)] string szContainerApp, [MarshalAs(UnmanagedType.LPWStr)] string szContainerObj);

        [PreserveSig]
        int Close(int dwSaveOption);

        [PreserveSig]
        int SetMoniker(int dwWhichMoniker, IntPtr pmk);

        [PreserveSig]
        int GetMoniker(int dwAssign, int dwWhichMoniker, out IntPtr ppmk);

        [PreserveSig]
        int InitFromData(IntPtr pDataObject, [MarshalAs(UnmanagedType.Bool)] bool fCreation, int dwReserved);

        [PreserveSig]
        int GetClipboardData(int dwReserved, out IntPtr ppDataObject);

        [PreserveSig]
        int DoVerb(int iVerb, IntPtr lpmsg, [MarshalAs(UnmanagedType.Interface)] object pActiveSite, int lindex, IntPtr hwndParent, IntPtr lprcPosRect);
    }
}
