namespace as400recio
{
	/// <summary>
	/// The block of records last read from a file opened for reading with a blocking factor,
	/// in file order, with the position of the current record (-1 before the first).
	/// </summary>
	public class DDMRecordCache : Object
	{
		public const int FORWARD = 0;
		public const int BACKWARD = 1;

		private readonly CArray<Record> records_ = new CArray<Record>();
		private int position_ = -1;

		public bool isEmpty()
		{
			return records_.GetSize() == 0;
		}

		public void setIsEmpty()
		{
			records_.RemoveAll();
			position_ = -1;
		}

		/// <summary>
		/// Takes a block read in direction: a block read backwards arrives last record first and
		/// is stored in file order. The current record is the first one read. Whether the block
		/// holds the first or last record of the file is not kept: reading past it asks the host.
		/// </summary>
		public void refresh(CArray<Record> records, int direction, bool containsFirstRecord, bool containsLastRecord)
		{
			setIsEmpty();
			if (records == null)
			{
				return;
			}
			for (int i = 0; i < records.GetSize(); i++)
			{
				records_.Add(records[direction == BACKWARD ? records.GetSize() - 1 - i : i]);
			}
			position_ = direction == BACKWARD ? records_.GetSize() - 1 : 0;
		}

		/// <summary>
		/// Adds a record after the others, or before them when atBeginning is set.
		/// </summary>
		public void add(Record record, bool atBeginning)
		{
			if (atBeginning)
			{
				records_.InsertAt(0, record);
				position_++;
			}
			else
			{
				records_.Add(record);
			}
		}

		public Record getCurrent()
		{
			return position_ >= 0 && position_ < records_.GetSize() ? records_[position_] : null;
		}

		public Record getNext()
		{
			if (position_ >= records_.GetSize() - 1)
			{
				return null;
			}
			return records_[++position_];
		}

		public Record getPrevious()
		{
			if (position_ <= 0)
			{
				return null;
			}
			return records_[--position_];
		}

		/// <summary>
		/// The record with recordNumber, which becomes current; null when it is not held.
		/// </summary>
		public Record getRecord(int recordNumber)
		{
			return setPosition(recordNumber) ? records_[position_] : null;
		}

		public bool isBeginningOfCache()
		{
			return position_ <= 0;
		}

		public bool isEndOfCache()
		{
			return position_ >= records_.GetSize() - 1;
		}

		public bool setPosition(int recordNumber)
		{
			for (int i = 0; i < records_.GetSize(); i++)
			{
				if (records_[i].getRecordNumber() == recordNumber)
				{
					position_ = i;
					return true;
				}
			}
			return false;
		}

		public void setPositionFirst()
		{
			position_ = isEmpty() ? -1 : 0;
		}

		public void setPositionPrevious()
		{
			if (position_ >= 0)
			{
				position_--;
			}
		}
	}
}
