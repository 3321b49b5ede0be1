/*
 * Holds one field's description as FieldFormatTable's indexer builds it: Length is end minus
 * start, and FcwDBCS is the field's first DBCS control word, or null if it has none.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class FieldInfo
    {
        public int Start { get; set; }
        public int Length { get; set; }
        public int InputLength { get; set; }
        public Int16 CCSID { get; set; }
        public FieldFormatWord Ffw { get; set; }
        public FieldControlWord FcwDBCS { get; set; }
        public bool IsRightToLeft { get; set; }

        public DbcsType DBCSType
        {
            get
            {
                if (FcwDBCS == null)
                {
                    return DbcsType.None;
                }
                // Sequence 0xc0 is folded into Open; any other value is cast straight to DbcsType.
                if ((byte)FcwDBCS.Sequence == 0xc0)
                {
                    return DbcsType.Open;
                }
                return (DbcsType)FcwDBCS.Sequence;
            }
        }
    }
}
