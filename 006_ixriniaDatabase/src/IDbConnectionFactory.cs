/*
 * Builds an IDbConnection from a server type and a connection string.
 */
using ixrinia.Fields;

using System.Data;
using System.Data.Common;

namespace ixrinia.Database
{
    public interface IDbConnectionFactory
    {
        IDbConnection Create(DBServerType providerType, string connectionString);
    }
}
