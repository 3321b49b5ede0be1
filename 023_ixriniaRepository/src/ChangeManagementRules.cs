/*
 * Holds one on/off setting for change history, stored as a single record under the key
 * "ChangeManagement" in the Info table. Its value can be read and written as XML
 * (`<ChangeManagement><Enabled>true</Enabled></ChangeManagement>`) or as raw bytes for the
 * database. Import sets the value and then saves it through the dispatcher. Each Save also records
 * the key in the shared SyncRecord. When the SyncRecord reports a remote change to this same table
 * and key, the setting is reloaded, so separate instances end up agreeing on one stored value.
 */
using System;
using System.Xml.Linq;
using System.Xml;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using System.Runtime.CompilerServices;

namespace ixrinia.Repository
{
    public class ChangeManagementRules : ObservableDbItem, IChangeManagementRules
    {
        /// <summary>
        /// Used both as the record key in the Info table and as the XML element name, so exported
        /// XML and stored keys share the same text.
        /// </summary>
        public const string KEY_CHANGEMANAGEMENT = "ChangeManagement";

        private bool m_IsChangeHistoryEnabled;

        private readonly SyncRecord m_SyncRecord;
        private readonly IDispatcher m_Dispatcher;

        public ChangeManagementRules(SyncRecord syncRecord, IDispatcher dispatcher)
        {
            Key = KEY_CHANGEMANAGEMENT;
            m_SyncRecord = syncRecord;
            // Subscribed for the lifetime of the object; no code here ever detaches this handler
            // from the SyncRecord.
            m_SyncRecord.SyncRecordRemotelyChanged += OnSyncRecordChanged;
            m_Dispatcher = dispatcher;
        }

        public ixrinia.CIndex.CIndexDatabase Database
        {
            get
            {
                if (DbTable == null)
                {
                    return null;
                }
                else
                {
                    return DbTable.Database;
                }
            }
            set
            {
                // The DbTable is created on first assignment and is always bound to the Info
                // table; later assignments only retarget the existing table to another database.
                if (DbTable == null)
                {
                    DbTable = new DbTable(value, DbTableID.Info);
                }
                else
                {
                    DbTable.Database = value;
                }
            }
        }

        public virtual bool IsChangeHistoryEnabled
        {
            get { return m_IsChangeHistoryEnabled; }
            // Going through SetPropertyAndIsChanged rather than the field marks the item as
            // changed, which Import relies on before calling Save.
            set { this.SetPropertyAndIsChanged(ref m_IsChangeHistoryEnabled, value, "IsChangeHistoryEnabled"); }
        }

        public XElement ToXElement()
        {
            return new XElement(KEY_CHANGEMANAGEMENT,
                new XElement("Enabled", m_IsChangeHistoryEnabled));
        }

        public void Import(XElement element)
        {
            // A null element leaves the current setting untouched and saves nothing.
            if (element == null)
            {
                return;
            }

            if (element.Name != KEY_CHANGEMANAGEMENT)
            {
                throw new XmlException("Expecting <ChanageManagement> XML tag");
            }

            // Throws if the Enabled child is missing or its text is not "true"/"false" in any
            // casing; in that case nothing has been changed or saved yet.
            IsChangeHistoryEnabled = bool.Parse(element.Element("Enabled").Value);
            m_Dispatcher.Invoke(Save);
        }

        private void OnSyncRecordChanged(object sender, SyncRecordChangedArgs args)
        {
            // Both checks are needed because the Info table can hold other records; only a change
            // to this table and this exact key triggers a reload.
            if (MatchsTableID(args.TableID) && Key == args.Key)
            {
                Load();
            }
        }

        protected override void InternalDeserialize(byte[] bytes)
        {
            Deserializing = true;
            // Reads only the first byte, matching the one byte that BitConverter.GetBytes(bool)
            // produces in Serialize.
            m_IsChangeHistoryEnabled = BitConverter.ToBoolean(bytes, 0);
            Deserializing = false;
            // Cleared after loading so freshly read values do not count as unsaved edits.
            IsChanged = false;
        }

        public override byte[] Serialize()
        {
            return BitConverter.GetBytes(m_IsChangeHistoryEnabled);
        }

        public override void Save()
        {
            base.Save();
            // Runs after the base save, so the sync record is only updated once the value itself
            // has been written.
            m_SyncRecord.UpdateInfoAndSave(Key);
        }

        public override string ToString()
        {
            return "Change Management Rules";
        }
    }
}
