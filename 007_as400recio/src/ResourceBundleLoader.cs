using ixrinia.Utilities;
using Com.Ibm.S400.Data;
using Com.Ibm.S400.Util;
using Com.Ibm.S400.Util.Com.Ibm.Uti;
using InputStream = ixrinia.Utilities.InputStream;
using OutputStream = ixrinia.Utilities.OutputStream;
using CString = Com.Ibm.S400.Data.CString;
using CObject = Com.Ibm.S400.Data.CObject;

namespace as400recio
{
    /*
     Class ResourceBundleLoader

     Description
     -----------
         This class looks up text by ID.  Every lookup currently
         returns empty text.
     */
    public class ResourceBundleLoader
    {
        /* default constructor */
        public ResourceBundleLoader()
        // @superConstruct begin
        // @superConstruct end
        {
            // @construct begin
            // @construct end
        }

        /*
        * Get given bundle string given an int ID.
        * @param nID The ID to get
        */
        public CString getText(int nID)
        // @Parms begin 
        // @Parms end
        {
            // Every ID returns a new empty string.
            return new CString("");
        }
    }
}
