namespace ixrinia.Fields
{
    public static class FieldConstants
    {
        /// <summary>
        /// Row and column of a field that has no place on the host screen; such a field is known
        /// by its resource id only.
        /// </summary>
        public const int RESID_MIN_ID = 99;
    }
}
