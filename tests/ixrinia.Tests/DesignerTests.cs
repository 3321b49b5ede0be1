using ixrinia.Designer;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// ixrinia.Designer is WPF (it cannot run here). The connection string of the DDM data link
    /// dialog (the property editor's "..." for a DDM connection string) loads without WPF: the
    /// dialog parses the property value into a DataLink and writes its ConnectionString back on OK.
    /// </summary>
    public class DesignerTests
    {
        [Fact]
        public void DataLinkReadsAndRewritesTheDdmParameters()
        {
            var link = new DataLink("Connection=PROD;User ID=JOE;Mode=ReadWrite|ShareExclusive;Isolation Level=RepeatableRead;Process Binary as Character=True");

            Assert.True(link.UseDefinedConnection);
            Assert.Equal("PROD", link.Connection);
            Assert.Equal(DataLinkOpenType.ReadWrite, link.OpenType);
            Assert.Equal(DataLinkLockType.ShareExclusive, link.LockType);
            Assert.Equal(DataLinkIsolationLevel.RepeatableRead, link.IsolationLevel);
            Assert.True(link.BinaryAsCharacter);

            // what the dialog stores on OK reads back to the same settings
            var again = new DataLink(link.ConnectionString);
            Assert.Equal(link.ConnectionString, again.ConnectionString);
            Assert.Equal(DataLinkOpenType.ReadWrite, again.OpenType);
            Assert.Equal(DataLinkLockType.ShareExclusive, again.LockType);
            Assert.Equal(DataLinkIsolationLevel.RepeatableRead, again.IsolationLevel);
            Assert.True(again.BinaryAsCharacter);
        }

        [Fact]
        public void DataLinkLeavesOutDefaultsAndFallsBackOnUnknownValues()
        {
            var link = new DataLink("Network Address=host;Mode=Read|ShareDenyNone;Isolation Level=ReadCommitted;Process Binary as Character=true");
            Assert.Equal("Network Address=host;", link.ConnectionString);
            Assert.False(link.BinaryAsCharacter);

            var partial = new DataLink("Mode=Write;Isolation Level=Serializable");
            Assert.Equal(DataLinkOpenType.Read, partial.OpenType);
            Assert.Equal(DataLinkIsolationLevel.ReadCommitted, partial.IsolationLevel);
            Assert.Equal("", partial.ConnectionString);
        }
    }
}
