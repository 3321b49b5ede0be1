/*
 * Bundles one display default entry: a name and a font, each paired with a Strings resource id,
 * plus a uint index array, a DisplayCategory link and DisplayAttributeFlag flags, all filled in by
 * the constructor.
 */
using ixrinia.Resources;

namespace ixrinia.Configuration
{
    internal struct DSPDEFAULT
    {
        public string Name;
        public Strings NameId;
        public string Font;
        public Strings FontId;
        public uint[] dwIndex;
        public DisplayCategory iLink;
        public DisplayAttributeFlag wFlags;

        public DSPDEFAULT(string name, Strings nameId, string font, Strings fontId, uint[] index, DisplayCategory link, DisplayAttributeFlag flag)
        {
            Name = name;
            NameId = nameId;
            Font = font;
            FontId = fontId;
            dwIndex = index;
            iLink = link;
            wFlags = flag;
        }
    }
}
