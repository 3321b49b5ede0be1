/*
 * Copies the family names of the fonts installed on this machine into the list when it is
 * constructed; fonts installed later appear only in a new instance.
 */
using System.Collections.Generic;
using System.Drawing.Text;

namespace ixrinia.RuntimeClient
{
    /*
     *  @description    Retrieves ALL the installed fonts
     */
    public class InstalledFonts : List<string>
    {
        public InstalledFonts()
        {
            InstalledFontCollection installedFonts = new InstalledFontCollection();

            foreach (System.Drawing.FontFamily fontFamily in installedFonts.Families)
            {
                this.Add(fontFamily.Name);
            }            
        }
    }
}
