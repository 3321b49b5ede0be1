/*
 * Runs the database layer against a live ODBC data source and a local DDM host. Plain
 * OdbcConnection helpers rebuild and read back small tables outside the code under test. The
 * factory-built ADO connection moves, edits, deletes, seeks and rolls back over those same tables,
 * so each assertion compares what the record set did with what a fresh query sees. The tests that
 * use a table drop and recreate it first, so a rerun starts from the same rows. The DDM tests
 * build a keyed record set by reflection on a file opened at the test host, and the last tests
 * cover connection string keys and the error a failed connect reports.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ixrinia.Communications;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities.Logging;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// The ADO path under Mono: OLE DB is not there, so AdoDbConnection.Create falls back to ODBC,
    /// which reaches the local PostgreSQL through the DSN ixrinia_test that .ci/run makes.
    /// </summary>
    public class DatabaseTests
    {
        private const string ConnectionString = "DSN=ixrinia_test;UID=ixrinia;Password=ixrinia;";

        /// <summary>The factory as 019 ApplicationModule builds it.</summary>
        private static DbConnectionFactory CreateFactory() =>
            new DbConnectionFactory(NullLoggerFactory.Instance, new Dictionary<DBServerType, CreateDbConnectionDelegate>
            {
                { DBServerType.ADO, connectionString => AdoDbConnection.Create(connectionString, NullLoggerFactory.Instance) }
            });

        /// <summary>
        /// Opens its own connection apart from the one under test, so setup and read-backs never
        /// share its session or transaction. The caller owns the connection and disposes it.
        /// </summary>
        private static OdbcConnection OpenDirect()
        {
            var connection = new OdbcConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs one statement and ignores its row count. Values bind by position to the ? markers
        /// of the SQL, in the order they are passed.
        /// </summary>
        private static void Execute(OdbcConnection connection, string sql, params object[] values)
        {
            using (var command = new OdbcCommand(sql, connection))
            {
                foreach (var value in values)
                {
                    // ODBC parameters are positional, so these unnamed parameters must be added in
                    // the same order as the markers.
                    command.Parameters.Add(new OdbcParameter { Value = value });
                }
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The rows of the table read back with a fresh query, as "id name qty".</summary>
        private static List<string> Rows(string table)
        {
            var rows = new List<string>();
            using (var connection = OpenDirect())
            using (var command = new OdbcCommand("SELECT id, name, qty FROM " + table + " ORDER BY id", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Builds lines such as "4 delta -". A NULL qty is written as "-" instead of
                    // reading it with GetInt32, which cannot read a DBNull. That is how a row
                    // added without a quantity shows.
                    rows.Add(string.Join(" ", reader.GetInt32(0), reader.GetString(1), reader.IsDBNull(2) ? "-" : reader.GetInt32(2).ToString()));
                }
            }
            return rows;
        }

        private static void CreateTable(string table)
        {
            using (var connection = OpenDirect())
            {
                // Dropping first lets a rerun start from the same three rows, whatever an earlier
                // run left.
                Execute(connection, "DROP TABLE IF EXISTS " + table);
                // The serial id numbers the inserted rows 1, 2 and 3 in insert order, and the
                // expected "id name qty" lines rely on that.
                Execute(connection, "CREATE TABLE " + table + " (id serial PRIMARY KEY, name varchar(20), qty integer)");
                // Six values fill three (name, qty) pairs in order: alpha 10, beta 20, gamma 30.
                Execute(connection, "INSERT INTO " + table + " (name, qty) VALUES (?, ?), (?, ?), (?, ?)",
                    "alpha", 10, "beta", 20, "gamma", 30);
            }
        }

        /// <summary>
        /// Field 1 is the name column in every SELECT these tests open, so this reads the current
        /// row's name.
        /// </summary>
        private static string Name(IDbRecordSet recordSet) => (string)recordSet.Fields[1].Value;

        [Fact]
        public void AdoRecordSetMovesEditsDeletesAndRollsBack()
        {
            CreateTable("ixr_items");
            using (var connection = CreateFactory().Create(DBServerType.ADO, ConnectionString))
            {
                connection.Connect();
                // Shows that the ADO factory entry gave the ODBC-backed connection on this
                // platform.
                Assert.IsType<AdoOdbcDbConnection>(connection);

                var recordSet = connection.Open("items", "SELECT id, name, qty FROM ixr_items", 0, 0, 0, 0);
                recordSet.Move(DBMoveOption.FIRST);
                Assert.Equal("alpha", Name(recordSet));
                recordSet.Move(DBMoveOption.NEXT);
                Assert.Equal("beta", Name(recordSet));
                Assert.Equal(20, (int)recordSet.Fields[2].Value);
                // LAST lands on gamma, and RecordCount is then 3. One more NEXT steps past the
                // last row and sets EOF.
                recordSet.Move(DBMoveOption.LAST);
                Assert.Equal("gamma", Name(recordSet));
                Assert.Equal(3, recordSet.RecordCount);
                recordSet.Move(DBMoveOption.NEXT);
                Assert.True(recordSet.EOF);

                // AddNew appends a blank row that LAST then reaches, so the name set next belongs
                // to the new row.
                recordSet.AddNew();
                recordSet.Move(DBMoveOption.LAST);
                recordSet.Fields[1].Value = new Value("delta");
                recordSet.Move(DBMoveOption.FIRST);
                // FIRST then NEXT returns to beta. Its qty is changed while the added row is still
                // unsaved, and the single Update below writes both, as the read-back shows.
                recordSet.Move(DBMoveOption.NEXT);
                recordSet.Fields[2].Value = new Value(25);
                recordSet.Update();
                Assert.Equal(4, recordSet.RecordCount);
                // After Update the record set still stands on beta with its new value.
                Assert.Equal(25, (int)recordSet.Fields[2].Value);

                // The added row takes the table's next id; the changed row keeps its own.
                Assert.Equal(new[] { "1 alpha 10", "2 beta 25", "3 gamma 30", "4 delta -" }, Rows("ixr_items"));

                // A delete in a transaction that is rolled back leaves the table as it was.
                connection.BeginTransaction();
                // The first row here is alpha. Its delete runs inside the transaction, so the
                // rollback undoes it in the table.
                recordSet.Move(DBMoveOption.FIRST);
                recordSet.Delete();
                connection.RollbackTransaction();
                // The count comes from a separate connection, so it shows what the table holds
                // after the rollback.
                Assert.Equal(4, Rows("ixr_items").Count);

                // A delete outside a transaction removes that one row from the table.
                recordSet.Move(DBMoveOption.FIRST);
                // FIRST is now beta, not alpha. The rolled-back delete left alpha in the table but
                // not in the record set, so this delete removes beta and the table keeps alpha.
                Assert.Equal("beta", Name(recordSet));
                recordSet.Delete();
                Assert.Equal(new[] { "1 alpha 10", "3 gamma 30", "4 delta -" }, Rows("ixr_items"));
            }
        }

        [Fact]
        public void ARecordSetOpenedInATransactionBegunAfterAReconnectRollsBack()
        {
            CreateTable("ixr_reconnect");
            using (var connection = CreateFactory().Create(DBServerType.ADO, ConnectionString))
            {
                connection.Connect();
                // This record set is opened with a bare table name instead of a SELECT.
                connection.Open("first", "ixr_reconnect", 0, 0, 0, 0);
                connection.BeginTransaction();
                // Disconnecting while a transaction is open must not stop a new Connect and
                // BeginTransaction from working.
                connection.Disconnect();
                connection.Connect();
                connection.BeginTransaction();
                var recordSet = connection.Open("items", "SELECT id, name, qty FROM ixr_reconnect", 0, 0, 0, 0);
                recordSet.Move(DBMoveOption.FIRST);
                recordSet.Delete();
                connection.RollbackTransaction();
                // All three rows remain, so the delete ran inside the transaction begun after the
                // reconnect, and the rollback covered it.
                Assert.Equal(3, Rows("ixr_reconnect").Count);
            }
        }

        [Fact]
        public void AdoRecordSetSeeksFirstAndLastEqualKey()
        {
            using (var connection = OpenDirect())
            {
                Execute(connection, "DROP TABLE IF EXISTS ixr_keyed");
                // This table has no primary key, and key value 2 appears on two rows (beta and
                // gamma) so equal-key seeks have a first and a last match.
                Execute(connection, "CREATE TABLE ixr_keyed (id integer, name varchar(20), key integer)");
                Execute(connection, "INSERT INTO ixr_keyed VALUES (?, ?, ?), (?, ?, ?), (?, ?, ?)",
                    1, "alpha", 1, 2, "beta", 2, 3, "gamma", 2);
            }
            using (var connection = CreateFactory().Create(DBServerType.ADO, ConnectionString))
            {
                connection.Connect();
                var recordSet = connection.Open("keyed", "SELECT id, name, key FROM ixr_keyed ORDER BY id", 0, 0, 0, 0);
                // The key is passed as text. FIRSTEQ stops at the first row with key 2 in id order
                // (beta), and LASTEQ at the last one (gamma).
                recordSet.Seek("2", DBSeekOption.FIRSTEQ);
                Assert.Equal("beta", Name(recordSet));
                recordSet.Seek("2", DBSeekOption.LASTEQ);
                Assert.Equal("gamma", Name(recordSet));
            }
        }

        [Fact]
        public void DdmCommitWithoutBeginReportsNoTransaction()
        {
            // The DDM host from the record I/O tests answers on a local port. The connection
            // string points the DDM connection at that port.
            using (var host = new As400RecioTests.DdmHost())
            using (var connection = new DdmDatabaseConnectionV2($"Network Address=127.0.0.1;Network Port={host.Port};User ID=tester;Password=secret;",
                NullLoggerFactory.Instance, null, null, () => new TelnetTcpClient(NullLoggerFactory.Instance)))
            {
                connection.Connect();
                // Assert.Throws needs exactly DatabaseException, and its DbError must name the
                // missing transaction.
                Assert.Equal(DbErrorCode.NOTRANSINPROGRESS, Assert.Throws<DatabaseException>(() => connection.CommitTransaction()).DbError);
            }
        }

        [Fact]
        public void DdmLastEqualSeekStepsBackToTheKeyAndLeavesTheRecordSetUsable()
        {
            using (var host = new As400RecioTests.DdmHost())
            using (var connection = new DdmDatabaseConnectionV2($"Network Address=127.0.0.1;Network Port={host.Port};User ID=tester;Password=secret;",
                NullLoggerFactory.Instance, null, null, () => new TelnetTcpClient(NullLoggerFactory.Instance)))
            {
                // Builds the three-field CUSTOMER format with CUSTNO as its one key, then opens
                // the keyed file read-only on the test host.
                var system = As400RecioTests.NewSystem(host.Port);
                var format = new as400recio.RecordFormat("CUSTREC");
                format.addFieldDescription(new as400recio.ZonedDecimalFieldDescription(new as400recio.AS400ZonedDecimal(5, 0), "CUSTNO"));
                format.addFieldDescription(new as400recio.CharacterFieldDescription(new as400recio.AS400Text(20, 37, 'A'), new as400recio.CString("NAME")));
                format.addFieldDescription(new as400recio.PackedDecimalFieldDescription(new as400recio.AS400PackedDecimal(7, 2), "BALANCE"));
                format.addKeyFieldDescription(new as400recio.CString("CUSTNO"));
                var file = new as400recio.KeyedFile(system, new as400recio.CString("/QSYS.LIB/SHOP.LIB/CUSTOMER.FILE"));
                file.setRecordFormat(format);
                file.open(as400recio.AS400File.READ_ONLY, 1, as400recio.AS400File.COMMIT_LOCK_LEVEL_NONE);

                // The file state as DdmDatabaseConnectionV2.InnerOpen fills it for this file.
                var infoType = typeof(DdmDatabaseRecordSetV2).Assembly.GetType("ixrinia.Database.AS400FileInfo");
                // AS400FileInfo is not public, so it is made and filled by reflection. Its field
                // count and key count match the format built above.
                object info = Activator.CreateInstance(infoType);
                infoType.GetField("pFile").SetValue(info, file);
                infoType.GetField("numberOfFields").SetValue(info, 3);
                infoType.GetField("numberOfKeyFields").SetValue(info, 1);
                infoType.GetField("pFieldInfo").SetValue(info, new[]
                {
                    new DDMFieldInfo { pszName = "CUSTNO", cType = 'S', iLen = 5, bKeyField = true },
                    new DDMFieldInfo { pszName = "NAME", cType = 'A', iLen = 20 },
                    new DDMFieldInfo { pszName = "BALANCE", cType = 'P', iLen = 4, iScale = 2 },
                });
                // The record set's constructor is non-public and takes the connection, a file name
                // and the file info, in that order.
                var recordSet = (DdmDatabaseRecordSetV2)typeof(DdmDatabaseRecordSetV2)
                    .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(DdmDatabaseConnectionV2), typeof(string), infoType }, null)
                    .Invoke(new object[] { connection, "SHOP/CUSTOMER", info });

                // No record has key 1; the step back from the first greater record runs off the
                // front of the file, and the seek ends at EOF.
                recordSet.Seek("1", DBSeekOption.LASTEQ);
                // The failed LASTEQ leaves the record set at EOF. The seeks below show it can
                // still be positioned afterwards.
                Assert.True(recordSet.EOF);
                recordSet.Seek("42", DBSeekOption.FIRSTEQ);
                // Key 42 is the first record of the file: stepping back from it runs off the front
                // and sets BOF.
                recordSet.Move(DBMoveOption.PREVIOUS);
                Assert.True(recordSet.BOF);

                // LASTEQ on an existing key lands on that record and not at EOF.
                recordSet.Seek("42", DBSeekOption.LASTEQ);
                Assert.False(recordSet.EOF);
                // NAME is a fixed 20-character field, so the stored name is padded with blanks and
                // is trimmed before comparing.
                Assert.Equal("ACME", Name(recordSet).TrimEnd());
                // The file and system are not in a using block, so they are closed here before the
                // connection and host are disposed.
                file.close();
                system.Dispose();
            }
        }

        [Fact]
        public void AConnectionStringWithoutAClosingSemicolonKeepsItsLastValue()
        {
            // The string ends without a semicolon, yet its last pair, the password, must still be
            // read for the connection to open.
            using (var connection = CreateFactory().Create(DBServerType.ADO, "DSN=ixrinia_test;UID=ixrinia;Password=ixrinia"))
            {
                connection.Connect();
                Assert.Equal(System.Data.ConnectionState.Open, connection.State);
            }
        }

        [Fact]
        public void APasswordGivenUnderTheOdbcKeyPwdIsUsed()
        {
            // PWD is accepted as the password key, as well as the Password key used elsewhere.
            using (var connection = CreateFactory().Create(DBServerType.ADO, "DSN=ixrinia_test;UID=ixrinia;PWD=ixrinia;"))
            {
                connection.Connect();
                Assert.Equal(System.Data.ConnectionState.Open, connection.State);
            }
        }

        [Fact]
        public void BadConnectionStringGivesDatabaseException()
        {
            // The DSN does not exist, so Connect fails. Assert.Throws requires exactly
            // DatabaseException, with the general error code.
            using (var connection = CreateFactory().Create(DBServerType.ADO, "DSN=no_such_dsn;UID=nobody;Password=none;"))
            {
                var exception = Assert.Throws<DatabaseException>(() => connection.Connect());
                Assert.Equal(DbErrorCode._ERROR, exception.DbError);
            }
        }

        [Fact]
        public async Task BadConnectionStringGivesDatabaseExceptionOnAsyncConnect()
        {
            using (var connection = CreateFactory().Create(DBServerType.ADO, "DSN=no_such_dsn;UID=nobody;Password=none;"))
            {
                // The async connect must report the same failure in the same way as the
                // synchronous one.
                var exception = await Assert.ThrowsAsync<DatabaseException>(() => connection.ConnectAsync(CancellationToken.None));
                Assert.Equal(DbErrorCode._ERROR, exception.DbError);
            }
        }
    }
}
