/*
 * Signature for a factory that builds a DbConnection from a connection string.
 */
namespace ixrinia.Database
{
    public delegate DbConnection CreateDbConnectionDelegate(string connectionString);
}
