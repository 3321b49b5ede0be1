/*
 * Groups a last row-and-column address, a length byte and attribute type bytes.
 */
namespace ixrinia.Communications
{
    public struct EAParmStruct
    {
        public RowAndColumn LastAddress;
        public byte Length;
        public byte[] AttrTypes;
    }
}
