/*
 * Yields the arguments whose Type is not "output", compared case-insensitively so "OUTPUT" is
 * excluded too; filtering is deferred until enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ixrinia.Repository.Interfaces;

namespace obderio.Web.Extensions
{
    public static class WebServiceExtensions
    {
        public static IEnumerable<IArgument> NonOutputArguments(this IWebService webService)
        {
            return webService.Arguments.Where(
                arg => !arg.Type.Equals("output", StringComparison.OrdinalIgnoreCase));
        }
    }
}
