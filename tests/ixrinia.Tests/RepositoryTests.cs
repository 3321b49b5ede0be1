/*
 * Tests SidRepository against real files kept in a temporary folder per test instance. The
 * constructor creates the folder and Dispose deletes it. Helpers build screens, save them as forms
 * the way the designer does, and add macros and connections. Each test opens, closes and reopens
 * the same file, or opens it twice at once, to check what is persisted, shared or locked. SaveForm
 * and Identify both build a HostScreen over the same repository, so a stored screen ID is matched
 * against a freshly built screen.
 */
using System;
using System.IO;
using System.Linq;
using ixrinia.Communications;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Xunit;

namespace ixrinia.Tests
{
    public class RepositoryTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without hyphens, so repeated or parallel runs
        /// never share a folder.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "sid-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One ActionManager serves every repository a test opens and also parses AddMacro's action
        /// lines, so actions built by the helper and those loaded from a file use the same manager.
        /// </summary>
        private readonly ActionManager m_Actions = new ActionManager();

        public RepositoryTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            // Deletes recursively, including export folders and every repository file a test
            // wrote; every test closes its repositories in using blocks before this runs.
            Directory.Delete(m_Folder, true);
        }

        private string FileName(string name) => Path.Combine(m_Folder, name);

        /// <summary>
        /// Opens a repository file as the solutions do (a new file is created first).
        /// </summary>
        private SidRepository Open(string fileName, bool create = false)
        {
            // Create only writes the empty file; loading always goes through the SharedFileName
            // setter below, exactly as for an existing file.
            if (create)
                SidRepository.Create(fileName);
            // The SharedFileName setter loads the file, and it throws SidException for a file that
            // is no repository, as the last test shows.
            return new SidRepository(m_Actions, NullDispatcher.Instance, null) { SharedFileName = fileName };
        }

        /// <summary>
        /// The customer value only fills the entry field, so the first test can check that a screen
        /// with a different field value is still recognised as this form.
        /// </summary>
        private static HostScreenData OrderEntry(string customer = "")
        {
            var builder = new HostScreenData.Builder();
            builder.AddTitle(0, 30, "ORDER ENTRY");
            builder.AddStaticField(3, 2, "Customer . . . .");
            builder.AddEntryField(3, 20, 10, customer, DbcsType.Neither);
            builder.AddStaticField(22, 1, "F3=Exit");
            return builder.Build();
        }

        /// <summary>
        /// Same layout as OrderEntry, with only the title and label text different, so recognising
        /// it as "Orders" would mean the stored ID ignores text.
        /// </summary>
        private static HostScreenData CustomerList()
        {
            var builder = new HostScreenData.Builder();
            builder.AddTitle(0, 30, "CUSTOMER LIST");
            builder.AddStaticField(3, 2, "Position to . . .");
            builder.AddEntryField(3, 20, 10, "", DbcsType.Neither);
            builder.AddStaticField(22, 1, "F3=Exit");
            return builder.Build();
        }

        /// <summary>
        /// Saves a form the way the designer does: the best screen ID is marked on the screen,
        /// taken into a new screen ID and stored with the screen.
        /// </summary>
        private static ScreenID SaveForm(SidRepository repository, string name, HostScreenData data, int? position = null)
        {
            var screen = new HostScreen(new RecognitionConfiguration(), repository, data);
            // ExtractScreenID copies the conditions marked by ApplyBestScreenID into screenID and
            // returns false if it cannot; the assert stops the test there.
            SidFind.ApplyBestScreenID(screen);
            var screenID = new ScreenID { Name = name, Locale = LocalesHelper.LOCALE_ALL };
            Assert.True(screen.ExtractScreenID(screenID));
            // Reusing the record already stored for this screen ID means saving a form twice
            // updates it instead of adding a second record.
            var record = repository.FindByScreenID(screenID) ?? repository.CreateEmpty(screenID);
            // Serialize returns the screen data and its buffer as one tuple; both must be set
            // before AddOrUpdate stores the record.
            var (screenData, buffer) = screen.Serialize();
            record.HostScreenData = screenData;
            record.ScreenBuffer = buffer;
            repository.AddOrUpdate(record, position);
            return screenID;
        }

        private static IScreenID Identify(SidRepository repository, HostScreenData data)
        {
            var screen = new HostScreen(new RecognitionConfiguration(), repository, data);
            // After Recognise, screen.ScreenID holds the matched ID, or null when nothing stored
            // matches, which the null-conditional Name below relies on.
            new RecognitionEngine(repository, new HostScreenHistory()).Recognise(screen, RecognitionFlags.SearchForScreenID, RecognitionLevel.Graphical);
            return screen.ScreenID;
        }

        [Fact]
        public void AStoredScreenIDIdentifiesItsScreenAndNoOther()
        {
            using (var repository = Open(FileName("shared.sid"), create: true))
            {
                SaveForm(repository, "Orders", OrderEntry());

                // The entry field now holds "C1000" but "Orders" still matches, so the field's
                // value is not part of the stored ID.
                Assert.Equal("Orders", Identify(repository, OrderEntry("C1000"))?.Name);
                Assert.Null(Identify(repository, CustomerList()));
            }
        }

        private Macro AddMacro(SidRepository repository, string name, params string[] lines)
        {
            // Each line is one comma-separated quoted action text parsed by BuildAction; the macro
            // reaches the repository only through Save.
            var macro = repository.RunnableManager.CreateMacro(name);
            foreach (var line in lines)
                macro.Add(m_Actions.BuildAction(line));
            repository.RunnableManager.Save(macro);
            return macro;
        }

        private static Connection AddConnection(SidRepository repository, string name, string address)
        {
            // The address is set before Save, so it is written with the new connection.
            var connection = repository.ConnectionManager.NewConnection(name);
            connection.InternetAddress = address;
            repository.ConnectionManager.Save(connection);
            return connection;
        }

        [Fact]
        public void ANewRepositoryKeepsItsItemsOrderAndDeletionsAcrossOpens()
        {
            string file = FileName("new.sid");
            using (var repository = Open(file, create: true))
            {
                SaveForm(repository, "Orders", OrderEntry());
                // A single action line, which the reopened repository must return as exactly one
                // action.
                AddMacro(repository, "Main", "\"\",\"\",\"SetValue\",\"x\",\"1+2\"");
                AddConnection(repository, "Host1", "host1.example");
            }

            // Opened without create, so everything below is read back from what the first block
            // wrote.
            using (var repository = Open(file))
            {
                var orders = repository.ScreenIDs.Single();
                Assert.Equal("Orders", orders.Name);
                // 11 is the length of "ORDER ENTRY"; the 13 further down is that of "CUSTOMER
                // LIST".
                Assert.Equal("ORDER ENTRY", repository.FindByScreenID(orders).HostScreenData.PS.GetText(31, 0, 11));
                // Find returns the runnable as a base type, so it is cast to Macro to reach its
                // actions.
                Assert.Single(((Macro)repository.RunnableManager.Find("Main")).Actions);
                Assert.Equal("host1.example", repository.ConnectionManager.Find("Host1").InternetAddress);

                // A second form is moved in front of the first: it gets a key created before it.
                SaveForm(repository, "Customers", CustomerList());
                // Index 1 is "Customers", saved after "Orders"; moving it to 0 must survive the
                // next open, both in list order and in ordinal key order.
                repository.ScreenIDs.MoveItem(1, 0);
            }

            using (var repository = Open(file))
            {
                Assert.Equal(new[] { "Customers", "Orders" }, repository.ScreenIDs.Select(id => id.Name));
                Assert.True(string.CompareOrdinal(repository.ScreenIDs[0].Key, repository.ScreenIDs[1].Key) < 0);
                // The lookup uses "customers" in lower case for a form saved as "Customers", so
                // FindByName matches regardless of case.
                Assert.Equal("CUSTOMER LIST", repository.FindByName("customers").HostScreenData.PS.GetText(31, 0, 13));

                repository.ScreenIDs.DeleteItem(repository.ScreenIDs.FindByName("Orders"));
            }

            using (var repository = Open(file))
            {
                Assert.Equal("Customers", repository.ScreenIDs.Single().Name);
                Assert.Null(repository.FindByName("Orders"));
                // The screen records must also be down to one, so deleting the ID in the previous
                // open removed its record as well.
                Assert.Equal("Customers", repository.ScreenRecords.Single().ScreenID.Name);
            }
        }

        [Fact]
        public void DeletingAFormDeletesItsRevisionsOnly()
        {
            using (var repository = Open(FileName("revisions.sid"), create: true))
            {
                string key = SaveForm(repository, "Orders", OrderEntry()).Key;
                // Revisions are stored under the form's key and a number; the second one belongs
                // to a form whose key starts with the same characters.
                repository.SharedDatabase.Insert((int)DbTableID.ScreenRevisions, key + "_1", new byte[] { 1 });
                repository.SharedDatabase.Insert((int)DbTableID.ScreenRevisions, key + "_2", new byte[] { 2 });
                repository.SharedDatabase.Insert((int)DbTableID.ScreenRevisions, key + "A_1", new byte[] { 3 });

                // Deleting by screen ID removes the revisions keyed as the form's key plus "_" and
                // a number; the assert shows key + "A_1" is kept.
                repository.ScreenRecords.Delete(repository.ScreenIDs.Single());

                Assert.Empty(repository.ScreenIDs);
                Assert.Equal(new[] { key + "A_1" }, repository.SharedDatabase.ReadRecords((int)DbTableID.ScreenRevisions).Keys);
            }
        }

        [Fact]
        public void AnExportedRepositoryImportsIntoANewOneWithEqualItems()
        {
            // Lies inside the test folder, so Dispose removes the export too.
            string folder = FileName("export");
            using (var repository = Open(FileName("source.sid"), create: true))
            {
                SaveForm(repository, "Orders", OrderEntry());
                SaveForm(repository, "Customers", CustomerList());
                AddMacro(repository, "Main", "\"\",\"\",\"SetValue\",\"x\",\"1+2\"", "\"\",\"\",\"StopMacro\"");
                AddConnection(repository, "Host1", "host1.example");

                // Filter limited to rows 2 to 20 with an entire replacement; the target's filters
                // must compare equal after the round trip.
                repository.Filters.Filters.AddItem(new Filter { SearchString = "Total", ReplaceString = "Sum", ReplaceType = ReplaceTypeOptions.Entire, StartRow = 2, EndRow = 20 });
                repository.Filters.Save();

                var transaction = new Transaction { Name = "NewOrder", WebServiceName = "PlaceOrder" };
                // The step names the form "Orders" by name, so the transaction refers to a form
                // that is exported with it.
                transaction.AddStep().Form = "Orders";
                repository.Transactions.Add(transaction);
                repository.Transactions.Save();

                repository.General.Description = "Order system";
                repository.General.Save();
                repository.Policies.MaxSessions = 3;
                repository.Policies.Save();

                // One export of every item kind, read by a single ImportAll into an empty target
                // file below.
                new RepositoryExporter(repository, folder).ExportAll(null);
            }

            // The source is reopened next to the target so both can be compared through the same
            // API.
            using (var source = Open(FileName("source.sid")))
            using (var target = Open(FileName("target.sid"), create: true))
            {
                new RepositoryImporter(target, folder).ImportAll(null);

                Assert.Equal(source.ScreenIDs.ToArray(), target.ScreenIDs.ToArray(), new ScreenIDComparer());
                // Buffers are compared in screen ID order, so the import must keep that order as
                // well as the bytes.
                Assert.Equal(source.ScreenIDs.Select(id => source.FindByScreenID(id).ScreenBuffer),
                             target.ScreenIDs.Select(id => target.FindByScreenID(id).ScreenBuffer));
                // Macros are compared only through their "Actions" XML element, not their whole
                // XML.
                Assert.Equal(((Macro)source.RunnableManager.Find("Main")).ToXElement().Element("Actions").ToString(),
                             ((Macro)target.RunnableManager.Find("Main")).ToXElement().Element("Actions").ToString());
                // Connections and filters are compared with their own Equals.
                Assert.Equal(source.ConnectionManager.Find("Host1"), target.ConnectionManager.Find("Host1"));
                Assert.Equal(source.Filters.Filters.ToArray(), target.Filters.Filters.ToArray());
                Assert.Equal(source.Transactions.Find("NewOrder").ToXElement().ToString(), target.Transactions.Find("NewOrder").ToXElement().ToString());
                Assert.Equal("Order system", target.General.Description);
                Assert.Equal(3, target.Policies.MaxSessions);
            }
        }

        [Fact]
        public void ARecordLockedThroughOneOpenIsReportedLockedToAnother()
        {
            string file = FileName("team.sid");
            using (var repository = Open(file, create: true))
                AddConnection(repository, "Host1", "host1.example");

            using (var first = Open(file))
            using (var second = Open(file))
            {
                // Each open gets its own paired view over its shared and local connection views,
                // acting as two users of one file.
                var firstView = new RepositoryPairedItemView<Connection>(first.SharedConnectionsView, first.LocalConnectionsView);
                var secondView = new RepositoryPairedItemView<Connection>(second.SharedConnectionsView, second.LocalConnectionsView);
                var firstItem = firstView.GetAll().Single();
                var secondItem = secondView.GetAll().Single();
                // Before any lock, the second open sees the record as free.
                Assert.False(secondView.IsLocked(secondItem));

                // Lock and Unlock return the resulting state, Locked and then None.
                Assert.Equal(LockStates.Locked, firstView.Lock(firstItem));
                Assert.True(secondView.IsLocked(secondItem));

                Assert.Equal(LockStates.None, firstView.Unlock(firstItem));
                Assert.False(secondView.IsLocked(secondItem));
            }
        }

        [Fact]
        public void ARecordSavedWhileLockedIsFreeForAnotherOpenAfterOneUnlock()
        {
            string file = FileName("locks.sid");
            using (var repository = Open(file, create: true))
            {
                SaveForm(repository, "Orders", OrderEntry());
                repository.Filters.Filters.AddItem(new Filter { SearchString = "Total" });
                repository.Filters.Save();
            }

            using (var first = Open(file))
            using (var second = Open(file))
            {
                var screenID = first.ScreenIDs.Single();
                // Lock returns true once the lock is taken; only one Unlock follows the save, and
                // the asserts below expect nothing left locked.
                Assert.True(screenID.Lock());
                first.AddOrUpdate(first.FindByScreenID(screenID));
                screenID.Unlock();

                var filter = first.Filters.Filters.Single();
                Assert.True(filter.Lock());
                first.Filters.Filters.SaveItem(filter);
                // Filters are released through their collection's UnlockItems rather than one by
                // one.
                first.Filters.Filters.UnlockItems();

                // Screen IDs are checked through a semaphore lock on their key, filters through a
                // record lock on their table and key.
                Assert.False(second.SharedDatabase.IsSemLocked(screenID.Key));
                Assert.False(second.SharedDatabase.IsRecordLocked((int)filter.DbTable.TableID, filter.Key));
            }
        }

        [Fact]
        public void ARulesChangeSavedAfterAnotherOpenSavedReachesThatOpen()
        {
            string file = FileName("sync.sid");
            // The empty block only creates the file and closes it again.
            using (Open(file, create: true)) { }

            using (var first = Open(file))
            using (var second = Open(file))
            {
                var firstSync = SyncRecord.CreateFrom(first.SharedDatabase);
                var secondSync = SyncRecord.CreateFrom(second.SharedDatabase);
                var changedKeys = new System.Collections.Generic.List<string>();
                // Collects every key the second open is told was changed by another open.
                secondSync.SyncRecordRemotelyChanged += (sender, args) => changedKeys.Add(args.Key);

                // Order matters: the second open saves first, then the first open saves "General",
                // and only then does the second resynchronise, which must still report "General".
                secondSync.UpdateAndSave(DbTableID.Macros);
                firstSync.UpdateInfoAndSave("General");
                secondSync.Resynchronise();

                Assert.Contains("General", changedKeys);
            }
        }

        [Fact]
        public void OpeningAFileThatIsNoRepositoryGivesASidException()
        {
            string file = FileName("notes.sid");
            File.WriteAllText(file, "These are not screens.");
            // Built without the initializer so the failing setter can run inside Assert.Throws.
            using (var repository = new SidRepository(m_Actions, NullDispatcher.Instance, null))
            {
                var exception = Assert.Throws<SidException>(() => repository.SharedFileName = file);

                Assert.Equal((int)Errors.SIDRNOTVALID, exception.ErrorCode);
                // After the failure the repository is left unloaded, with an empty file name and
                // no screen IDs.
                Assert.False(repository.IsLoaded);
                Assert.Equal(string.Empty, repository.SharedFileName);
                Assert.Empty(repository.ScreenIDs);
            }
        }

        /// <summary>
        /// Screen IDs of two repositories are equal when all but their keys are.
        /// </summary>
        private class ScreenIDComparer : System.Collections.Generic.IEqualityComparer<ScreenID>
        {
            public bool Equals(ScreenID x, ScreenID y) => x.ToXElement().ToString() == y.ToXElement().ToString();

            /// <summary>
            /// Hashes only Name, so IDs that differ only in their keys hash alike.
            /// </summary>
            public int GetHashCode(ScreenID obj) => obj.Name.GetHashCode();
        }
    }
}
