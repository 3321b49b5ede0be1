/*
 * Creates connections by provider type through injected delegates and keeps a
 * per-connection-string pool for SERVER connections when the UseManagedDdm feature is on. Pooled
 * connections are handed out wrapped in PooledDbConnectionProxy together with AddToPool, which the
 * proxy uses to give the connection back. A connection is removed from the pool while it is lent
 * out, and AddToPool decides whether a returned one is kept or disposed. A process-wide instance
 * is reached through the static Instance property.
 */
using System;
using System.Collections.Generic;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

using static ixrinia.Fields.DBServerType;

namespace ixrinia.Database
{
    public class DbConnectionFactory : IDbConnectionFactory, IDisposable
    {
        public static IDbConnectionFactory m_CurrentInstance;

        public static IDbConnectionFactory Instance
        {
            // Reading Instance before anything has assigned it throws NODDMSERVER instead of
            // returning null.
            get => m_CurrentInstance ?? throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NODDMSERVER);
            set => m_CurrentInstance = value;
        }

        public DbConnectionFactory(ILoggerFactory loggerFactory, IDictionary<DBServerType, CreateDbConnectionDelegate> connectionFactories)
        {
            Logger = loggerFactory.CreateLogger<LogCategory>(LogCategory.Provider);
            ConnectionFactories = connectionFactories;
        }

        private ILogger Logger { get; }

        public IDbConnection Create(DBServerType providerType, string connectionString)
        {
            if (!ConnectionFactories.TryGetValue(providerType, out var factory))
            {
                // The provider type is reported as its integer value, for example 3 for an enum
                // member whose value is 3.
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.INVALIDPROVIDERNAME, $"{(int)providerType}");
            }

            // Pooling applies only to SERVER with the feature enabled; every other case takes the
            // plain factory path at the end.
            if (providerType == SERVER && Features.UseManagedDdm.IsEnabled)
            {
                if (PooledConnections.TryGetValue(connectionString, out var existingConnection))
                {
                    // The entry is removed before the connection is checked, so one pooled
                    // connection is never lent to two callers at once.
                    PooledConnections.Remove(connectionString);
                    // A pooled connection that is no longer open is not reused, and a fresh one is
                    // built from the delegate below.
                    if (existingConnection.IsConnectedRemotely)
                    {
                        if (Logger.IsEnabled(LogLevel.Trace))
                        {
                            Logger.Info($"Returning connection from pool: {new ConnectionParameters(connectionString).ToString("Password")}");
                        }

                        return new PooledDbConnectionProxy(existingConnection, AddToPool);
                    }
                    
                }
                if (Logger.IsEnabled(LogLevel.Trace))
                {
                    Logger.Info($"Returning unpooled connection for: {new ConnectionParameters(connectionString).ToString("Password")}");
                }
                // New connections are still wrapped with AddToPool, so they can enter the pool
                // when they are returned.
                return new PooledDbConnectionProxy(factory(connectionString), AddToPool);
            }

            if (Logger.IsEnabled(LogLevel.Trace))
            {
                Logger.Info($"Returning connection for: {new ConnectionParameters(connectionString).ToString("Password")}");
            }
            // Connections created here are not proxied and never reach the pool.
            return factory(connectionString);
        }

        public void Dispose()
        {
            // Setting the flag first makes any AddToPool call after this point dispose the
            // returned connection instead of re-pooling it.
            m_Disposed = true;

            foreach (var existingConnection in PooledConnections.Values)
            {
                existingConnection.Dispose();
            }
            PooledConnections.Clear();
        }

        /// <summary>
        /// Holds at most one idle connection per exact connection string; strings that differ in
        /// any character count as separate entries.
        /// </summary>
        private IDictionary<string, DbConnection> PooledConnections { get; } = new SortedDictionary<string, DbConnection>();

        private bool m_Disposed;

        private void AddToPool(DbConnection dbConnection)
        {
            // A connection is kept only if the factory is live, the connection is still open, and
            // no idle one already exists for that string. Otherwise it is disposed, for example
            // the second of two connections returned for the same string.
            if (!m_Disposed && dbConnection.IsConnectedRemotely && !PooledConnections.ContainsKey(dbConnection.ConnectionString))
            {
                if (Logger.IsEnabled(LogLevel.Trace))
                {
                    Logger.Info($"Adding connection to pool: {new ConnectionParameters(dbConnection.ConnectionString).ToString("Password")}");
                }
                PooledConnections.Add(dbConnection.ConnectionString, dbConnection);
            }
            else
            {
                dbConnection.Dispose();
            }
        }

        private IDictionary<DBServerType, CreateDbConnectionDelegate> ConnectionFactories { get; }
    }
}
