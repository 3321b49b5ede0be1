namespace ixrinia.Utilities
{
    /// <summary>
    /// This class exposes a set of methods that are commonly operated on within the Newlook software.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Returns whether the permitted value is a normal value.<br/>
        /// Determines whether [is normal] [the specified value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// 	<c>true</c> if [is normal] [the specified value]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNormal(double value)
        {
            // True only for finite values: NaN, positive and negative infinity give false. Zero
            // and very small values count as normal here.
            return (!double.IsNaN(value)) &&
                (!double.IsInfinity(value)) &&
                (!double.IsNegativeInfinity(value)) &&
                (!double.IsPositiveInfinity(value));
        }
    }
}
