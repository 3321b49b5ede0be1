using System.Collections.ObjectModel;
using System.Linq;

namespace ixrinia.Utilities
{
    /// <summary>
    /// Contains the codepages installed on your system that you can convert between.
    /// https://www.microsoft.com/en-us/download/details.aspx?id=8899
    /// </summary>
    public class CodePageList
    {
        private static ObservableCollection<Codepage> m_Codepages;

        /// <summary>
        /// Gets the available EBCDIC codepages installed on your system.
        /// </summary>
        public static ObservableCollection<Codepage> CodePages
        {
            get
            {
                if (m_Codepages != null)
                    return m_Codepages;

                // Filled once with the installed CCSIDs in ECPDesc order, without 13488. Later
                // calls return the same shared instance, so a change made by one caller is seen by
                // all.
                m_Codepages = new ObservableCollection<Codepage>(CodePage.InstalledEBCDICCodePages().Select(codePageId => new Codepage(CodePage.GetECPDesc(codePageId), codePageId)));
                return m_Codepages;
            }
        }
    }
}
