/*
 * Exposes the repository's recognition filters, in the order they are enumerated.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface IFilterRules
    {
        IEnumerable<IFilter> Filters { get; }
    }
}
