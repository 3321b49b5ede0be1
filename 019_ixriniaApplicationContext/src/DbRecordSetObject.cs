/*
 * Wraps an IDbRecordSet so scripts can navigate, edit and inspect a record set through property
 * codes and methods. Each navigation method, and each Try method that succeeds apart from
 * TryDelete, ends in RememberOriginalValues, which copies the current record's field values into
 * each DbFieldObject as its original value, or clears them at BOF or EOF. Fields lazily builds and
 * caches one DbFieldObject per record-set field. ObjectMetaInfo then adds one dynamic property per
 * cached field, numbered from CUSTOM_CODE, whose getter and setter map that code back to the
 * field's index. The Try methods run the same operations but turn any exception into a false
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Autofac;
using ixrinia.Database;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
	/// <summary>
	/// The wrapped record set is fixed at construction; a connection is held only when the
	/// two-argument constructor is used, and ActiveConnection returns null otherwise.
	/// </summary>
	[ObjectClass(ObjectClass.DbRecordSet)]
	[DisplayName("DB RecordSet")]
	[DefaultProperty("Fields")]
	public class DbRecordSetObject : IDisposable, IObjectMetaInfoAccessor
	{
		/// <summary>
		/// Shared metadata reflected once from this type; each instance's custom metadata copies
		/// its properties and methods.
		/// </summary>
		private static readonly ObjectMetaInfo DbRecordSetMetaInfo = new ObjectMetaInfo(typeof(DbRecordSetObject));

		public virtual ObjectMetaInfo ObjectMetaInfo
		{
			get
			{
				// Built once per instance and cached, so fields added to the record set afterwards
				// never appear; reading Fields here can throw if the record set is closed.
				if (m_CustomMetaInfo == null)
				{
					// Seeding usedNames with the static property names means a field named like an
					// existing property gets a different name from UniqueNameGenerator, using the
					// " ({0})" pattern, instead of colliding.
					List<string> usedNames = new List<string>();
					foreach (PropertyMetaInfo propertyMetaInfo in DbRecordSetMetaInfo.Properties)
					{
						usedNames.Add(propertyMetaInfo.Name);
					}

					List<PropertyMetaInfo> propertyMetaInfos =
						new List<PropertyMetaInfo>(DbRecordSetMetaInfo.Properties.Count() + Fields.Count);
					propertyMetaInfos.AddRange(DbRecordSetMetaInfo.Properties);

					// Codes rise by one per field in collection order, so the third field gets
					// 10002; GetDynamicPropertyValue subtracts CUSTOM_CODE to recover index 2, so
					// this order must match Fields.
					int iCurrentCode = CUSTOM_CODE;

					foreach (DbFieldObject field in Fields)
					{
						string sUniqueName = field.Name;
						if (usedNames.Contains(field.Name))
							sUniqueName = UniqueNameGenerator.NextUniqueName(usedNames, field.Name, " ({0})");
						usedNames.Add(sUniqueName);

						var attributes = new List<Attribute>();
						attributes.Add(new PropertyCodeAttribute(iCurrentCode));
						attributes.Add(new PropertyTypeCodeAttribute(PropertyTypeCode.Undefined));
						// Each dynamic property is typed as object with an undefined type code,
						// and its reads and writes go through this instance's
						// Get/SetDynamicPropertyValue callbacks.
						propertyMetaInfos.Add(
							new PropertyMetaInfo(sUniqueName, typeof(System.Object),
							attributes.ToArray(),
							GetDynamicPropertyValue, SetDynamicPropertyValue));

						++iCurrentCode;
					}

					// The custom metadata is declared against the Database DbRecordSet type rather
					// than this wrapper; the static methods are copied in afterwards.
					m_CustomMetaInfo = new ObjectMetaInfo(typeof(ixrinia.Database.DbRecordSet), propertyMetaInfos);

					foreach (var method in DbRecordSetMetaInfo.Methods)
					{
						m_CustomMetaInfo.Methods.Add(method);
					}
				}
				return m_CustomMetaInfo;
			}
		}

		public virtual string ObjectName => Name;

		/// <summary>
		/// The new field is wrapped but not added to the cached Fields collection.
		/// </summary>
		public DbFieldObject CreateField(int iIndex)
		{
			return new DbFieldObject(m_DbRecordSet.CreateField(iIndex));
		}

		public IReadOnlyDictionary<DbRecordSetProperty, Value> Properties
		{
			get { return m_DbRecordSet.Properties; }
		}
		
		/// <summary>
		/// Any exception from the move or the snapshot yields false, so true means both steps
		/// completed.
		/// </summary>
		public virtual bool TryMove(DBMoveOption moveOption)
		{
			try
			{
				m_DbRecordSet.Move(moveOption);
				RememberOriginalValues();
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
		
		[NewlookMethod]
		public void Move(/* MoveOption */ int moveOption)
		{
			// Script values 1 to 4 map to first, last, next and previous; any other value throws
			// an invalid move option error before the record set is touched.
			switch (moveOption)
			{
				case 1: m_DbRecordSet.Move(DBMoveOption.DB_FIRST);   break;
				case 2: m_DbRecordSet.Move(DBMoveOption.DB_LAST);    break;
				case 3: m_DbRecordSet.Move(DBMoveOption.DB_NEXT);    break;
				case 4: m_DbRecordSet.Move(DBMoveOption.DB_PREVIOUS);break;
				default:
					throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.E_INVALID_MOVE_OPTION);
			}
			RememberOriginalValues();
		}

		public void Move(DBMoveOption moveOption)
		{
			m_DbRecordSet.Move(moveOption);
			RememberOriginalValues();
		}

		[NewlookMethod]
		public int Seek(string strKey, /* SeekOption */ int seekOption)
		{
			// The integer option is cast straight to DBSeekOption, the snapshot is taken whatever
			// the result, and the record set's result is returned unchanged.
			var res = m_DbRecordSet.Seek(strKey, (DBSeekOption)seekOption);
			RememberOriginalValues();
			return res;
		}

		[NewlookMethod]
		public int Find(string strCriteria, /* FindOption */int findOption)
		{
			var res = m_DbRecordSet.Find(strCriteria, (DBFindOption)findOption);
			RememberOriginalValues();
			return res;
		}
		
		[NewlookMethod]
		public void AddNew()
		{
			// After adding, the cursor moves to the last record; no snapshot is taken here,
			// TryAddNew takes it.
			m_DbRecordSet.AddNew();
			m_DbRecordSet.Move(DBMoveOption.DB_LAST);
		}

		public virtual bool TryAddNew()
		{
			try
			{
				AddNew();
				RememberOriginalValues();
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
		
		[NewlookMethod]
		public void Delete()
		{
			// Delete, Update and CancelUpdate take no snapshot themselves; TryUpdate and
			// TryCancelUpdate add one, TryDelete does not.
			m_DbRecordSet.Delete();
		}

		public virtual bool TryDelete()
		{
			try
			{
				Delete();
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
		
		[NewlookMethod]
		public void Update()
		{
			m_DbRecordSet.Update();
		}

		public virtual bool TryUpdate()
		{
			try
			{
				Update();
				RememberOriginalValues();
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
		
		[NewlookMethod]
		public void CancelUpdate()
		{
			m_DbRecordSet.CancelUpdate();
		}

		public virtual bool TryCancelUpdate()
		{
			try
			{
				CancelUpdate();
				RememberOriginalValues();
				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}
		
		public void Close()
		{
			// Order matters: the object is dropped from the connection's globals first, then the
			// snapshot is refreshed while the record set is still reachable, then it is disposed.
			// m_Connection is not set by the single-argument constructor, so the globals step is skipped then.
			m_Connection?.Globals.Remove(this);
			RememberOriginalValues();
			Dispose();
		}
		
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		
		[PropertyCode(PropertyCodes.RP_ACTIVECONNECTION)]
		public DbConnectionObject ActiveConnection
		{
			get { return m_Connection; }
		}
		
		[PropertyCode(PropertyCodes.RP_BOF)]
		public bool BOF
		{
			get { return m_DbRecordSet.BOF; }
		}

		[PropertyCode(PropertyCodes.RP_CURSORLOCATION)]
		public DBCursorLocationConstants CursorLocation
		{
			get { return m_DbRecordSet.CursorLocation; }
		}

		[PropertyCode(PropertyCodes.RP_CURSORTYPE)]
		public DBCursorTypeConstants CursorType
		{
			get { return m_DbRecordSet.CursorType; }
		}

		[PropertyCode(PropertyCodes.RP_COMMANDTYPE)]
		public DBCommandTypeConstants CommandType
		{
			get { return m_DbRecordSet.CommandType; }
		}

		[PropertyCode(PropertyCodes.RP_EDITMODE)]
		public DBEditModeConstants EditMode
		{
			get { return m_DbRecordSet.EditMode; }
		}

		[PropertyCode(PropertyCodes.RP_EOF)]
		public bool EOF
		{
			get { return m_DbRecordSet.EOF; }
		}

		public int RecordCount
		{
			get { return m_DbRecordSet.RecordCount; }
		}

		[PropertyCode(PropertyCodes.RP_FIELDS)]
		public Collection Fields
		{
			get
			{
				if (m_Fields != null)
					return m_Fields;

				// A negative count is treated as a closed record set and raises an error naming
				// Source; a count of zero caches an empty collection.
				int i = m_DbRecordSet.Fields.Count;
				if (i < 0)
					throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.E_RECORDSET_IS_CLOSED, Source);

				m_Fields = new Collection(i);

				foreach (var field in m_DbRecordSet.Fields)
				{
					DbFieldObject fieldObject = new DbFieldObject(field);
					m_Fields.Add(fieldObject);
				}
				return m_Fields;
			}
		}

		[PropertyCode(PropertyCodes.RP_FILTER)]
		public string Filter
		{
			get { return m_DbRecordSet.Filter; }
		}

		[PropertyCode(PropertyCodes.RP_INDEX)]
		public string Index
		{
			get { return m_DbRecordSet.Index; }
		}

		[PropertyCode(PropertyCodes.RP_LOCKTYPE)]
		public DBLockTypeConstants LockType
		{
			get { return m_DbRecordSet.LockType; }
		}

		[PropertyCode(PropertyCodes.RP_SOURCE)]
		public string Source
		{
			get { return m_DbRecordSet.Source; }
		}

		public DbRecordSetObject(IDbRecordSet recordSet)
		{
			m_DbRecordSet = recordSet;
		}

		public DbRecordSetObject(DbConnectionObject connection, IDbRecordSet dbRecordSet)
		{
			m_Connection = connection;
			m_DbRecordSet = dbRecordSet;
		}

		~DbRecordSetObject()
		{
			Dispose(false);
			m_Connection = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool dispose)
		{
		}

		internal void ClearResponses()
		{
			// Needs a connection; with the single-argument constructor ActiveConnection is null.
			ActiveConnection.ClearResponses();
		}

		internal void RememberOriginalValues()
		{
			// At BOF or EOF there is no current record, so every original value is cleared to null
			// instead of read.
			if (BOF || EOF)
			{
				foreach (var field in Fields)
				{
					((DbFieldObject)field).SetOriginalValue(null);
				}
			}
			else
			{
				foreach (var field in Fields)
				{
					DbFieldObject dbField = (DbFieldObject)field;
					dbField.SetOriginalValue(dbField.Value);
				}
			}
		}

		internal object GetDynamicPropertyValue(PropertyMetaInfo propertyMetaInfo, object instance)
		{
			return ((DbFieldObject)Fields[propertyMetaInfo.PropertyCode - CUSTOM_CODE]).Value;
		}

		/// <summary>
		/// The property code minus CUSTOM_CODE indexes Fields, and the incoming object is converted
		/// with Value.FromObject before assignment.
		/// </summary>
		internal void SetDynamicPropertyValue(PropertyMetaInfo propertyMetaInfo, object instance, object value)
		{
			((DbFieldObject)Fields[propertyMetaInfo.PropertyCode - CUSTOM_CODE]).Value = Objects.Value.FromObject(value);
		}

		/// <summary>
		/// Dynamic codes start here, well above the fixed codes 10 to 21; the builder and both
		/// accessors read it, so it must not change once metadata has been built.
		/// </summary>
		public static int CUSTOM_CODE = 10000;

		enum PropertyCodes
		{
			RP_ACTIVECONNECTION = 10,
			RP_BOF = 11,
			RP_CURSORLOCATION = 12,
			RP_CURSORTYPE = 13,
			RP_LOCKTYPE = 14,
			RP_COMMANDTYPE = 15,
			RP_INDEX = 16,
			RP_FILTER = 17,
			RP_EDITMODE = 18,
			RP_EOF = 19,
			RP_FIELDS = 20,
			RP_SOURCE = 21,
		}

		private IDbRecordSet m_DbRecordSet = null;
		private DbConnectionObject m_Connection = null;
		private Collection m_Fields = null;

		private string m_Name = null;
		private ObjectMetaInfo m_CustomMetaInfo;
	}
}
