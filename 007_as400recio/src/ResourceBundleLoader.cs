using ixrinia.Utilities;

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
