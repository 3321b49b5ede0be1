/*
 * Exception whose resource message IDS_VERSIONFORMAT is formatted with the given version number as
 * text.
 */
using System;

using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class SidConversionException : NewlookRuntimeEnumException<Strings>
    {
        public SidConversionException(double fVersion)
            : base(Strings.IDS_VERSIONFORMAT, Convert.ToString(fVersion)) { }
    }
}
