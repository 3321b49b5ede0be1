/*
 * Exposes all web service entries as one sequence, without lookup.
 */
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    public interface IWebServiceRules
    {
        IEnumerable<IWebService> WebServices { get; }
    }
}
