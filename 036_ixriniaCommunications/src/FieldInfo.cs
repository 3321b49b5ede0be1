/*
 * Describes one field's position, lengths, CCSID, format word and optional DBCS control word.
 */
using ixrinia.Utilities;

namespace ixrinia.Communications
{
    public class FieldInfo
    {
        public int Start { get; set; }
        public int Length { get; set; }
        public int InputLength { get; set; }
        public short CCSID { get; set; }
        public FieldFormatWord Ffw { get; set; }
        public FieldControlWord? FcwDBCS { get; set; }
        public bool IsRightToLeft { get; set; }

        /// <summary>
        /// Without a DBCS control word this returns 0xFF cast to DbcsType. A sequence equal to
        /// DbcsType.Open2 is reported as Open, and any other sequence is returned as is.
        /// </summary>
        public DbcsType DBCSType
        {
            get
            {
                if (FcwDBCS == null)
                    return (DbcsType)0xFF;
                return FcwDBCS.Value.Sequence == (int)DbcsType.Open2
                    ? DbcsType.Open
                    : (DbcsType) FcwDBCS.Value.Sequence;
            }
        }
    }
}
