/*
 * Lists the CLSIDs that are registered under the component category GUID given below, using the
 * standard component categories manager. The list is cached in a static field, so only the first
 * call queries the system, and later calls return the same list instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities.COM
{
    public class ComRegistryHelper
    {
        static List<Guid> s_InstalledActiveXControls;
        public static List<Guid> QueryInstalledActiveXControls()
        {
            if (s_InstalledActiveXControls == null)
            {
                List<Guid> result = new List<Guid>();

                uint hResult = 0;

                IntPtr pUnk = IntPtr.Zero;


                // A failure here throws a COMException that carries the HRESULT.
                hResult = ComHelper.CoCreateInstance(ref ComHelper.CLSID_StdComponentCategoriesMgr, IntPtr.Zero, CLSCTX.CLSCTX_INPROC_SERVER, ref ComHelper.IID_ICatInformation, ref pUnk);

                if (hResult != 0)
                    throw new COMException("Error creating instance of ICatInformation", (Int32)hResult);

                ICatInformation catInfo = (ICatInformation)Marshal.GetObjectForIUnknown(pUnk);

                Guid CLSIDCategoryID = new Guid("{40FC6ED4-2438-11cf-A3DB-080036F12502}"); // the CLSID of the ActiveX control id
                Guid[] guidComponentCategory = { CLSIDCategoryID };
                // Passes one category in the implemented list and no required categories.
                IEnumGUID guidComponentIDs = catInfo.RemoteEnumClassesOfCategories(1, guidComponentCategory,0, null);
                

                guidComponentIDs.Reset();
                while (true)
                {
                    Guid[] guidComponents = new Guid[1];

                    // Fetches one GUID at a time. The loop stops as soon as Next returns anything
                    // other than 1.
                    if (1 != guidComponentIDs.Next(1, guidComponents))
                        break;

                    Guid componentGuid = guidComponents[0];
                    result.Add(componentGuid);
                }
                // Releases the raw reference from CoCreateInstance. The runtime callable wrapper
                // in catInfo holds its own reference.
                Marshal.Release(pUnk);

                s_InstalledActiveXControls = result;
            }

            return s_InstalledActiveXControls;
        }
    }
}
