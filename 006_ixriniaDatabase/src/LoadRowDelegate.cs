/*
 * Callback type that receives a row index and that row's name-value pairs.
 */
using System.Collections.Generic;
using ixrinia.Objects;

namespace ixrinia.Database
{
    public delegate void LoadRowDelegate(int rowIndex, IList<KeyValuePair<string, Value>> rowData);
}
