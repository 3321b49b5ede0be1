/*
 * Gives a Script the same repository persistence that DbMacro gives a Macro, by forwarding
 * identity, lock, change and deletion state to an AggregatedDbItem made for this instance.
 * Serialization goes through the Script base, and the Deserializing flag is raised only for calls
 * made through IBinarySerializable. Equality is by reference first, then by the wrapped item and
 * IsLocal.
 */
using ixrinia.Repository.CIndex;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	public sealed class DbScript : Script, IDbRunnable
	{
		#region Private properties
		/// <summary>
		/// Created with this instance as its owner. It holds the Key and all persistence state that
		/// the members below read and write.
		/// </summary>
		private readonly DbItem m_DbItem;
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DbScript() : base(string.Empty, string.Empty, "JScript")
		{
			// Unlike DbMacro this needs no ActionManager, so any code can create an empty DbScript
			// and fill it later.
			m_DbItem = new AggregatedDbItem(this);
		}

		public override object Clone()
		{
			// Built with the same fixed base arguments as any new DbScript, then Copy brings over
			// the content of this instance.
			DbScript clone = new DbScript();
			clone.Copy(this);
			return clone;
		}
		#endregion

		#region IDbItem interface
		public DbItem InternalDbItem => m_DbItem;

		bool IPairedDbItem.IsLocal
		{
			get => IsLocal;
			set => IsLocal = value;
		}
		public bool Deserializing
		{
			get => m_DbItem.Deserializing;
			internal set => m_DbItem.Deserializing = value;
		}

		public bool IsInvalid
		{
			get => m_DbItem.IsInvalid;
			set => m_DbItem.IsInvalid = value;
		}
		public bool Lock()
		{
			return m_DbItem.Lock();
		}

		public bool Unlock()
		{
			return m_DbItem.Unlock();
		}

		void IDbItem.Load()
		{
			m_DbItem.Load();
		}

		byte[] IBinarySerializable.Serialize()
		{
			return Serialize();
		}

		void IBinarySerializable.Deserialize(byte[] data)
		{
			try
			{
				// A direct call to the public Deserialize skips this flag. Only the interface path
				// marks the item as deserializing.
				Deserializing = true;
				Deserialize(data);
			}
			finally
			{
				Deserializing = false;
			}
		}
		#endregion

		#region IClonable interface
		void ICopyable.CopyFrom(ICopyable item)
		{
			CopyFrom(item as IDbRunnable);
		}
		#endregion

		#region IRunnable interface
		public void CopyFrom(IDbRunnable runnable)
		{
			Copy(runnable);
		}
		#endregion

		#region ICotext interface
		public bool IsPersistent => m_DbItem.IsPersistent;

		bool IChangeState.IsChanged
		{
			get => IsChanged;
			set => IsChanged = value;
		}

		public bool IsChanged
		{
			// Returns false until m_DbItem is assigned. The setter below ignores writes for the
			// same span.
			get => m_DbItem?.IsChanged ?? false;
			set
			{
				if(null != m_DbItem)
					m_DbItem.IsChanged = value;
			}
		}

		public bool IsDeleted
		{
			get => m_DbItem.IsDeleted;
			set => m_DbItem.IsDeleted = value;
		}

		public override string Key
		{
			get => m_DbItem.Key;
			set => m_DbItem.Key = value;
		}

		public bool IsLockedByUs => m_DbItem.IsLockedByUs;

		public DbTable DbTable
		{
			get => m_DbItem.DbTable;
			set => m_DbItem.DbTable = value;
		}
		#endregion

		#region ILockState interface
		public LockStates LockState
		{
			get => m_DbItem.LockState;
			set => m_DbItem.LockState = value;
		}
		#endregion

		#region System.IComparable interface
		public int CompareTo(object obj)
		{
			if(obj is IDbRunnable item)
			{
				return m_DbItem.CompareTo(item.InternalDbItem);
			}

			// Ordering is defined only against other IDbRunnable items, whose InternalDbItem is
			// compared.
			throw new System.InvalidOperationException();
		}

		public override bool Equals(Runnable obj)
		{
			// A DbMacro never equals a DbScript, even with an equal DbItem, because only this type
			// passes the check.
			if(obj is DbScript log)
			{
				//as long as we use persistence, we should test against references first and then internal Ids.
				if(this == log)
					return true;

				//in offline mode - Ids may be equal and references not.
				return m_DbItem.Equals(log.m_DbItem) && IsLocal == log.IsLocal;
			}

			return false;
		}

		public override bool Equals(object obj)
		{
			return (obj is Runnable log) && Equals(log);
		}

		public override int GetHashCode()
		{
			// The hash uses only m_DbItem, so it stays stable when IsLocal changes.
			return null == m_DbItem ? base.GetHashCode() : m_DbItem.GetHashCode();
		}
		#endregion
	}
}
