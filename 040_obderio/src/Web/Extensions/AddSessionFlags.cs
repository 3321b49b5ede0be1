using System;

namespace obderio.Web.Extensions
{
    /// <summary>
    /// Specifies optional flags for the AddSession / IQueryResultProvider.AddQueryStream methods.
    /// </summary>
    [Flags]
    public enum AddSessionFlags
    {
        /// <summary>
        /// Don't do anything special.
        /// </summary>
        None = 0,
        /// <summary>
        /// Let looks scale normal size screens according to provided query string values.
        /// </summary>
        ScaleScreenInContentProvider = 1,
    }
}
