/*
 * Tests a CIndex database file: one test inserts and walks records under two index numbers in a
 * single writable open; another locks a record through a second, read-only open of the same file;
 * a third checks that a file that is not a CIndex file is refused. Each test gets a fresh
 * temporary file path, which Dispose deletes afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ixrinia.CIndex;
using Xunit;

namespace ixrinia.Tests
{
    public class CIndexTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own path, and tests
        /// never share a database file.
        /// </summary>
        private readonly string m_File = Path.Combine(Path.GetTempPath(), "cindex-" + Guid.NewGuid().ToString("N") + ".sid");

        public void Dispose()
        {
            File.Delete(m_File);
        }

        private static byte[] Bytes(string text) => Encoding.UTF8.GetBytes(text);

        [Fact]
        public void RecordsUnderTwoIndexesAreFoundWalkedKeyedAndDeleted()
        {
            CIndexDatabase.Create(m_File);
            // The file must exist first, so Create comes before this open; OpenFileAsWritable is
            // needed because this test inserts and deletes.
            using (var db = new CIndexDatabase(m_File, CIndexDatabase.LockFileOptions.DontLockFile, CIndexDatabase.FileOptions.OpenFileAsWritable))
            {
                db.Insert(2, "b", Bytes("B"));
                db.Insert(2, "a", Bytes("A"));
                db.Insert(2, "c", Bytes("C"));
                // Key "b" also exists under index 2, but index 5 keeps separate keys, so this
                // insert does not collide.
                db.Insert(5, "b", Bytes("other"));
                // A duplicate key under the same index is refused with an exception, and the first
                // value "A" is kept.
                Assert.Throws<CIndexException>(() => db.Insert(2, "a", Bytes("again")));

                Assert.True(db.Find(2, "b"));
                Assert.Equal("B", Encoding.UTF8.GetString(db.Read(2)));
                Assert.False(db.Find(2, "bb"));
                // "bb" is not a key; FindNearest reports KEY_GREATER and leaves the position on
                // the next larger key, "c".
                Assert.Equal(CIndexDatabase.FindNearestResult.KEY_GREATER, db.FindNearest(2, "bb"));
                Assert.Equal("c", db.CurrentKey(2));
                Assert.Equal(CIndexDatabase.FindNearestResult.KEY_MATCH, db.FindNearest(2, "a"));
                // No key sorts after "d" under index 2, so there is nothing to land on.
                Assert.Equal(CIndexDatabase.FindNearestResult.KEY_NOTFOUND, db.FindNearest(2, "d"));

                Assert.True(db.FindFirst(2));
                Assert.Equal("a", db.CurrentKey(2));
                Assert.True(db.FindNext(2));
                Assert.Equal("b", db.CurrentKey(2));
                Assert.True(db.FindLast(2));
                Assert.Equal("c", db.CurrentKey(2));
                // Stepping past the last key fails, but the position stays on "c", so the
                // FindPrevious below lands on "b".
                Assert.False(db.FindNext(2));
                Assert.True(db.FindPrevious(2));
                Assert.Equal("b", db.CurrentKey(2));
                Assert.Equal("other", Encoding.UTF8.GetString(db.ReadRecord(5, "b")));

                // CreateKey(2, "a") gives a key that sorts between "a" and "b", and a null
                // argument gives one that sorts before "a", as the ordinal sort below shows.
                string between = db.CreateKey(2, "a");
                string first = db.CreateKey(2, null);
                db.Insert(2, between, Bytes("AB"));
                db.Insert(2, first, Bytes("0"));
                // ReadRecords returns key/value pairs with no promised order, so the keys are
                // sorted ordinally before they are compared.
                Assert.Equal(new[] { first, "a", between, "b", "c" }, db.ReadRecords(2).Keys.OrderBy(k => k, StringComparer.Ordinal).ToArray());
                Assert.Equal(new[] { "0", "A", "AB", "B", "C" }, db.ReadRecords(2).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => Encoding.UTF8.GetString(p.Value)).ToArray());

                db.Delete(2, "b");
                Assert.False(db.Find(2, "b"));
                // Deleting "b" under index 2 leaves index 5's record with the same key in place.
                Assert.Single(db.ReadRecords(5));
                // The left operand is evaluated first, so the second call returns one more than
                // the first: each call advances the number.
                Assert.Equal(db.UniqueNum() + 1, db.UniqueNum());
            }
        }

        [Fact]
        public void RecordLockedByOneOpenIsLockedForTheOther()
        {
            CIndexDatabase.Create(m_File);
            using (var writer = new CIndexDatabase(m_File, CIndexDatabase.LockFileOptions.DontLockFile, CIndexDatabase.FileOptions.OpenFileAsWritable))
            using (var reader = new CIndexDatabase(m_File, CIndexDatabase.LockFileOptions.DontLockFile))
            {
                writer.Insert(0, "screen", Bytes("x"));
                Assert.False(reader.IsRecordLocked(0, "screen"));

                // The read-only open escalates to lock the record and drops back to read-only once it is unlocked.
                reader.WriteEscalationEnabled = true;
                reader.LockRecord(0, "screen");
                Assert.True(reader.IsRecordLockedByUs(0, "screen"));
                Assert.True(writer.IsRecordLocked(0, "screen"));

                reader.UnlockRecord(0, "screen");
                Assert.True(reader.IsReadOnly);
                Assert.False(writer.IsRecordLocked(0, "screen"));
            }
        }

        [Fact]
        public void FileThatIsNotACIndexFileDoesNotOpen()
        {
            // The text is an INI-style file with no CIndex structure, so it cannot be opened as a
            // database.
            File.WriteAllText(m_File, "[General]\nSharedRepository=x.sid\n");

            Assert.False(CIndexDatabase.IsCIndexDatabase(m_File));
            var ex = Assert.Throws<CIndexException>(() => new CIndexDatabase(m_File, CIndexDatabase.LockFileOptions.DontLockFile));
            Assert.Equal(CIndexDatabase.NLCDE_OPENFAILED, ex.ErrorCode);
            Assert.False(string.IsNullOrEmpty(ex.Message));
        }
    }
}
