/*
 * Shares one resources object among every session whose settings name the same shared and local
 * repository files. GetResources creates the object on first request and records each session ID
 * against it. ReleaseResources drops a session and, once none remain, removes and disposes the
 * object. Both maps change only under m_Lock, and disposal runs after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using obderio.Web.Configuration;

namespace obderio.Web
{
    /// <summary>
    /// Hands out one <see cref="SharedSessionResources"/> per repository (shared and local .sid
    /// file) to the sessions, and disposes it when the last session using it releases it.
    /// </summary>
    public class SharedSessionResourceManager : ISharedSessionResourceManager
    {
        private readonly object m_Lock = new object();
        private readonly Dictionary<string, SharedSessionResources> m_Resources = new Dictionary<string, SharedSessionResources>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<SharedSessionResources, HashSet<string>> m_Users = new Dictionary<SharedSessionResources, HashSet<string>>();

        public ISharedSessionResources GetResources(IHttpSettings settings, string sessionID)
        {
            // Example key "a.sid|b.sid"; the dictionary ignores case, so "A.SID|b.sid" gets the
            // same object.
            var key = settings.General.RepositoryShared + "|" + settings.General.RepositoryUser;
            lock (m_Lock)
            {
                if (!m_Resources.TryGetValue(key, out var resources))
                {
                    resources = new SharedSessionResources(settings);
                    m_Resources.Add(key, resources);
                    m_Users.Add(resources, new HashSet<string>());
                }

                // A set, so asking twice with one session ID counts that session once and one
                // release frees it.
                m_Users[resources].Add(sessionID);
                return resources;
            }
        }

        public void ReleaseResources(ISharedSessionResources resources, string sessionID)
        {
            var shared = resources as SharedSessionResources;
            lock (m_Lock)
            {
                // Objects this manager did not hand out, or has already disposed, are ignored.
                if (shared == null || !m_Users.TryGetValue(shared, out var users))
                {
                    return;
                }

                users.Remove(sessionID);
                if (users.Count > 0)
                {
                    return;
                }

                m_Users.Remove(shared);
                // Reverse lookup by value, since the key is not kept with the object.
                m_Resources.Remove(m_Resources.First(entry => entry.Value == shared).Key);
            }

            shared.Dispose();
        }

        public void Dispose()
        {
            List<SharedSessionResources> all;
            lock (m_Lock)
            {
                all = m_Resources.Values.ToList();
                m_Resources.Clear();
                m_Users.Clear();
            }

            // Disposes every object regardless of how many sessions still hold it.
            all.ForEach(resources => resources.Dispose());
        }
    }
}
