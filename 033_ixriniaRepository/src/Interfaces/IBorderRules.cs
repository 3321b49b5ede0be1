/*
 * Exposes the repository's pop-up border definitions, each of eight framing characters.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface IBorderRules
    {
        IEnumerable<IBorder> Borders { get; }
    }
}
