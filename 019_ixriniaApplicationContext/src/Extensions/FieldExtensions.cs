/*
 * Decides whether a field is monocase: CCSID 930 always counts as monocase, otherwise the field's
 * FFW flag decides.
 */
using ixrinia.Fields;

namespace ixrinia.ApplicationContext.Extensions
{
    public static class FieldExtensions
    {
        public static bool IsMonoCase( this IField @field )
        {
            if ( @field.CCSID == 930 )
            {
                return true;
            }
            return @field.FFW.IsMonocase;
        }
    }
}
