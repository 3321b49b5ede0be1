/*
 * Builds an observable collection of ScreenRecordViewModel wrappers from ScreenRecord items. After
 * every collection change it renumbers the rows, so each wrapper's LineNumber equals its
 * zero-based index. Each row reuses ScreenIDViewModel behaviour for the record's ScreenID and adds
 * the record and line number as notifying properties.
 */
using System.Collections;
using ixrinia.Utilities;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.Utilities.UI;
using System.Windows;

namespace ixrinia.IDE
{
	public class ScreenRecordsViewModel : MvvmObservableCollection<ScreenRecord, ScreenRecordViewModel>
	{
		public ScreenRecordsViewModel(IEnumerable collection)
			: base(
						collection,
						item => new ScreenRecordViewModel(item))
		{
		}

		protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			base.OnCollectionChanged(e);
			// Runs after the base raises the change, so the numbering follows it; for example,
			// inserting at index 0 of three rows gives the rows 0, 1, 2 and 3.
			RenumberLines();
		}

		private void RenumberLines()
		{
			for (int i = 0; i < this.Count; ++i)
			{
				this[i].LineNumber = i;
			}
		}
	}

	public class ScreenRecordViewModel : ScreenIDViewModel
	{
		private ScreenRecord m_ScreenRecord;
		private int m_LineNumber;

		public ScreenRecordViewModel(ScreenRecord screenRecord)
			: base(screenRecord.ScreenID)
		{
			ScreenRecord = screenRecord;
		}

		public ScreenRecord ScreenRecord
		{
			get
			{
				return m_ScreenRecord;
			}
			set
			{
				SetProperty(ref m_ScreenRecord, value, "ScreenRecord");
			}
		}

		public int LineNumber
		{
			get
			{
				return m_LineNumber;
			}
			set
			{
				SetProperty(ref m_LineNumber, value, "LineNumber");
			}
		}
	}
}
