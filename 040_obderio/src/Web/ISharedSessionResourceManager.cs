/*
 * Hands out shared resources keyed by settings and session ID, and takes them back through
 * ReleaseResources.
 */
using System;
using obderio.Web.Configuration;

namespace obderio.Web
{
    public interface ISharedSessionResourceManager : IDisposable
    {
        ISharedSessionResources GetResources(IHttpSettings settings, string sessionID);

        void ReleaseResources(ISharedSessionResources resources, string sessionID);
    }
}
