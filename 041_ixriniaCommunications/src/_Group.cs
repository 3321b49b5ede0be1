/*
 * Holds a list of connection strings; in a default instance the list is null.
 */
using System.Collections.Generic;

namespace ixrinia.Communications
{
    internal struct _Group
    {
        public List<string> Connections;
    }
}
