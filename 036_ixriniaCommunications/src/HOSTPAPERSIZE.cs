/*
 * Paper width, length and source, column and line counts with their per-inch densities, plus two
 * flags.
 */
using System;

namespace ixrinia.Communications
{
    public struct HOSTPAPERSIZE
    {
        public Int16 sPaperWidth;
        public Int16 sPaperLength;
        public int iColCnt;
        public int iColsPerInch;
        public int iLineCnt;
        public int iLinesPerInch;
        public Int16 sPaperSource;
        public bool bComplete;
        public bool bSpecial;
    }
}
