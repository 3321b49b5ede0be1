using System;
using System.Xml.Serialization;
using ixrinia.Repository.CIndex;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    /// <summary>
    /// A connection repository item.
    /// </summary>
    public sealed class DbConnection : Communications.Connection, IPairedDbItem, IDbItem, IChangeState, IBinarySerializable, ICIndexDbItem, ILockState, ICloneable, ICopyable
    {
        private readonly DbItem m_DbItem;

        /// <summary>
        /// Validate names.
        /// </summary>
        public event EventHandler<NameValidationArgs> NameValidation;
        /// <summary>
        /// Order matters: an empty or null name reports "mandatory", a whitespace-only name reports
        /// "invalid", and only a non-blank name goes on to the uniqueness check.
        /// </summary>
        private void ValidateName()
        {
            if (string.IsNullOrEmpty(Name))
            {
                Errors["Name"] = UIStrings.NameIsMandatory;
                return;
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                Errors["Name"] = UIStrings.NameIsInvalid;
                return;
            }

            var args = new NameValidationArgs(Name);
            // With no handler subscribed, uniqueness is not checked at all and any non-blank name
            // passes.
            if (NameValidation != null)
            {
                NameValidation.Invoke(this, args);
                // Any handler can reject the name, which is reported as already used.
                if (!args.Accepted)
                    Errors["Name"] = UIStrings.NameIsAlreadyUsed;
            }
        }

        /// <summary>
        /// Part of constructor.
        /// </summary>
        /// <remarks><see cref="DbItem" /> requires a possibly not-fully-constructed outer object to pass on.</remarks>
        public DbConnection()
        {
            // This hands over the outer object before its constructor has finished, so the
            // aggregated item must not rely on derived state here.
            m_DbItem = new AggregatedDbItem(this);
        }

        /// <summary>
        /// Part of constructor.
        /// </summary>
        /// <remarks><see cref="DbItem" /> requires a possibly not-fully-constructed outer object to pass on.</remarks>
        public DbConnection(DbTable table)
        {
            // Same as the parameterless constructor, but the item is tied to the given table.
            m_DbItem = new AggregatedDbItem(table, this);
        }

        /// <summary>
        /// Construct from another connection.
        /// </summary>
        public static DbConnection Create(Communications.Connection connection)
        {
            // Built with the table-less constructor, and only the base connection fields are
            // copied, so Local keeps its default.
            var dbc = new DbConnection();
            dbc.Copy(connection);
            return dbc;
        }

        /// <summary>
        /// The interface flag and the public property are the same value.
        /// </summary>
        bool IPairedDbItem.IsLocal { get => Local; set => Local = value; }

        /// <summary>
        /// Local databases store this.
        /// </summary>
        [XmlIgnore]
        public bool Local { get; internal set; }

        /// <summary>
        /// Set while the item is being deserialized.
        /// </summary>
        public bool Deserializing
        {
            get => m_DbItem.Deserializing;
            internal set => m_DbItem.Deserializing = value;
        }

        /// <summary>
        /// Is this item invalid.
        /// </summary>
        public bool IsInvalid { get => m_DbItem.IsInvalid; set => m_DbItem.IsInvalid = value; }

        #region LockEtc... Ignore

        /// <summary>
        /// Lock ourself.
        /// </summary>
        /// <returns>True if was previously unlocked or we locked it, calling has to unlock it.</returns>
        public bool Lock() => m_DbItem.Lock();
        /// <summary>
        /// Unlock ourself.
        /// </summary>
        /// <returns>False if we didn't own the lock in question.</returns>
        public bool Unlock() => m_DbItem.Unlock();

        /// <summary>
        /// Loading contained items is not supported for connections.
        /// </summary>
        void IDbItem.Load() => throw new NotSupportedException();
        #endregion

        #region Serialization
        /// <summary>
        /// Serializes through the base connection only, so Local and the item state are not
        /// written.
        /// </summary>
        byte[] IBinarySerializable.Serialize() => base.Serialize();

        void IBinarySerializable.Deserialize(byte[] data) => Deserialize(data);

        /// <summary>
        /// Deserialize, flagging <see cref="Deserializing" /> meanwhile.
        /// </summary>
        /// <param name="data">Serialized data.</param>
        /// <returns>The base deserialization result.</returns>
        public override int Deserialize(byte[] data)
        {
            // Set around the base call so code reacting to changes during loading can tell a load
            // from an edit.
            Deserializing = true;
            var result = base.Deserialize(data);
            Deserializing = false;
            return result;
        }

        /// <summary>
        /// ICopyable implementation.
        /// </summary>
        /// <remarks>Do not set <see cref="Local" />. It is not copyable.</remarks>
        void ICopyable.CopyFrom(ICopyable item) => CopyFrom((DbConnection)item);

        /// <summary>
        /// Copy from another item.
        /// </summary>
        /// <param name="connection">Source item.</param>
        /// <remarks>Do not set <see cref="Local" />. It is not copyable.</remarks>
        public void CopyFrom(DbConnection connection) => base.Copy(connection);

        #endregion

        #region ICIndexDbHeader...
        /// <summary>
        /// Only persistent connections are synchronized.
        /// </summary>
        public bool IsPersistent => m_DbItem.IsPersistent;

        /// <summary>
        /// Has this item been changed since it was loaded or since the last time <see cref="IsChanged" /> was changed.
        /// </summary>
        public new bool IsChanged { get => m_DbItem.IsChanged; set => m_DbItem.IsChanged = value; }

        /// <summary>
        /// Is this item deleted.
        /// </summary>
        public bool IsDeleted { get => m_DbItem.IsDeleted; set => m_DbItem.IsDeleted = value; }

        /// <summary>
        /// Return the CIndex record key.
        /// </summary>
        public string Key { get => m_DbItem.Key; set => m_DbItem.Key = value; }

        /// <summary>
        /// Return true when inside a lock.
        /// </summary>
        public bool IsLockedByUs => m_DbItem.IsLockedByUs;
        #endregion

        #region DbItem Ignore...
        /// <summary>
        /// Return the <see cref="DbTable" /> to which the object belongs, or <c>null</c>.
        /// </summary>
        public DbTable DbTable { get => m_DbItem.DbTable; set => m_DbItem.DbTable = value; }

        /// <summary>
        /// Return the lock state.
        /// </summary>
        /// <returns>See enum, values track CIndex.</returns>
        public LockStates LockState { get => m_DbItem.LockState; set => m_DbItem.LockState = value; }
        #endregion

        /// <summary>
        /// Compare to another entity.
        /// </summary>
        /// <param name="obj">Source entity.</param>
        /// <returns>Standard IComparable result.</returns>
        public override int CompareTo(object obj)
        {
            // The cast throws for a non-DbConnection argument, and a null argument fails when its
            // m_DbItem is read.
            var that = (DbConnection)obj;
            // Ordering is decided by the aggregated item, not by the connection fields.
            return m_DbItem.CompareTo(that.m_DbItem);
        }

        #region Correctness Ignore...
        /// <summary>
        /// Clone ourself.
        /// </summary>
        /// <returns>The new clone.</returns>
        object ICloneable.Clone() => Create(this);

        /// <summary>
        /// Compare ourself to another object.
        /// </summary>
        /// <param name="obj">Object to compare.</param>
        /// <returns>True if the items are equal and share the same <see cref="Local" /> flag.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as DbConnection;
            if (that != null)
            {
                // Equality is decided first by the aggregated item, not by the connection fields.
                if (!m_DbItem.Equals(that.m_DbItem))
                    return false;

                // Local also takes part, so a local item and its shared copy are never equal.
                return Local == that.Local;
            }
            return false;
        }

        /// <summary>
        /// Local is left out of the hash. This still holds together because equal items always have
        /// equal aggregated items.
        /// </summary>
        public override int GetHashCode() => m_DbItem.GetHashCode();
        #endregion

        /// <summary>
        /// Validate.
        /// </summary>
        protected override void InnerValidate()
        {
            // Base rules run first; the name and lock checks then add their own entries to Errors.
            base.InnerValidate();
            ValidateName();
            // A failed lock attempt is shown as a validation error, so the item cannot pass
            // validation until it has been locked.
            if (LockState == LockStates.ERROR_LOCKING_ITEM)
                Errors["LockState"] = "Unable to lock connection. Please try again soon.";
        }
    }
}
