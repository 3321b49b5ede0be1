/*
 * Factory delegate creating an SCS writer for a type and a connection.
 */
namespace ixrinia.Communications
{
    public delegate ISCSWriter CreateSCSWriterDelegate(SCSType type, Connection connection);
}
