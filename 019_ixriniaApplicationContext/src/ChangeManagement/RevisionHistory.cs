/*
 * Keeps the ordered revisions for one key and stores them in a CIndexDatabase. The constructor
 * loads every record whose key starts with "key_" from group 14, sorts them by Index and marks
 * them SAVED. New revisions are added as NOT_SAVED, and save() later writes only those. Each is
 * stored under "key_N", where N comes from a single counter record in group 1 that is shared
 * across every key in the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ixrinia.CIndex;

namespace ixrinia.ApplicationContext.ChangeManagement
{
	public class RevisionHistory
	{
		public static string KEY_NEXTREVISION = "NextRevision";

		private ObservableCollection<Revision> m_Revisions;
		private CIndexDatabase m_Database;
		private string m_Key;

		public ObservableCollection<Revision> AllRevisions
		{
			get
			{
				return m_Revisions;
			}
		}

		public const short REVISION_HISTORY_GROUP = 244;

		private static int OrderByRevisionIndex(Revision revision)
		{
			return revision.Index;
		}

		public RevisionHistory(CIndexDatabase database, string key)
		{
			m_Database = database;
			m_Key = key;
			m_Revisions = new ObservableCollection<Revision>();

			// Load up from the database
			string groupKey = key + "_";
			// Revisions are saved under "key_N", so the bare prefix is never an exact match: the
			// search lands on the first key after it.
			if (m_Database.FindNearest(14, groupKey) == CIndexDatabase.FindNearestResult.found_approx_greater)
			{
				List<Revision> list = new List<Revision>();
				do
				{
					string currentKey = m_Database.CurrentKey(14);
					// Checking the length first keeps Substring from throwing on a key shorter
					// than the prefix; the first key that fails the prefix test ends the scan.
					if ((groupKey.Length > currentKey.Length) || ((string.Compare(currentKey.Substring(0, groupKey.Length), groupKey) != 0)))
					{
						// group doesn't match, we are finished
						break;
					}

					using (MemoryStream oStream = new MemoryStream(m_Database.Read(14)))
					{
						int revisionNumber;
						// The text after the prefix must be an integer; for example, "orders_12"
						// gives 12, which is passed to Revision.load.
						if (!int.TryParse(currentKey.Substring(groupKey.Length), out revisionNumber))
						{
							throw new InvalidOperationException("Revision number is invalid.");
						}

						Revision revision = Revision.load(revisionNumber, oStream);
						list.Add(revision);
					}
				}
				while (m_Database.FindNext(14));

				// Records come back in key order, which is text order, so "k_10" comes before
				// "k_2"; sorting by Index puts them back in revision order.
				foreach (Revision revision in list.OrderBy(OrderByRevisionIndex))
				{
					revision.SaveState = RevisionState.SAVED;
					m_Revisions.Add(revision);
				}
			}
		}

		public void add(Revision revision)
		{
			revision.SaveState = RevisionState.NOT_SAVED;
			m_Revisions.Add(revision);
		}

		public Revision revision(int revisionNumber)
		{
			// The argument is a position in the list, not a stored revision number.
			if (revisionNumber >= m_Revisions.Count)
			{
				throw new InvalidOperationException("Revision number is invalid.");
			}
			return m_Revisions[revisionNumber];
		}

		public int size()
		{
			return m_Revisions.Count;
		}

		/// <summary>
		/// Writes every unsaved revision under a freshly drawn number and marks it as saved.
		/// </summary>
		public void save()
		{
			foreach (Revision revision in m_Revisions)
			{
				if (revision.SaveState != RevisionState.SAVED)
				{
					// save to database
					using (MemoryStream memStream = new MemoryStream())
					{
						revision.save(memStream);

						// A new number is drawn for each unsaved revision, so two unsaved
						// revisions consume two numbers.
						m_Database.Insert(14, string.Format("{0}_{1}", m_Key, nextRevisionNumber()), memStream.ToArray());
						revision.SaveState = RevisionState.SAVED;
					}
				}
			}
		}

		/// <summary>
		/// Takes the next number from the shared counter record. On the first call the record does
		/// not exist, so 0 is stored and returned. On later calls the stored value is read,
		/// increased by one, written back and returned: 0 becomes 1, then 1 becomes 2.
		/// </summary>
		private int nextRevisionNumber()
		{
			int revisionNumber = 0;
			byte[] data = m_Database.ReadRecord(1, KEY_NEXTREVISION);
			if (data != null)
			{
				using (MemoryStream iStream = new MemoryStream(data))
				{
					using (MemoryStream oStream = new MemoryStream())
					{
						revisionNumber = new BinaryReader(iStream).ReadInt32();
						int nextRevisionNumber = revisionNumber + 1;
						new BinaryWriter(oStream).Write(nextRevisionNumber);
						m_Database.UpdateRecord(1, KEY_NEXTREVISION, oStream.ToArray());

						return nextRevisionNumber;
					}
				}
			}
			else
			{
				using (MemoryStream oStream = new MemoryStream())
				{
					new BinaryWriter(oStream).Write(revisionNumber);
					m_Database.Insert(1, KEY_NEXTREVISION, oStream.ToArray());
				}
			}

			return revisionNumber;
		}
	}
}
