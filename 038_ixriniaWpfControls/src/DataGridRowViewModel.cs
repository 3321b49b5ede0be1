using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// View model of one row of a data grid (subfile): its colours and one cell view model per
    /// column, in column order. The cells are made once, when first read; a null cell of the
    /// model gives a null entry.
    /// </summary>
    public class DataGridRowViewModel : ObservableObject, IWeakEventListener
    {
        private IList<DataGridCellViewModel> m_Cells;

        public DataGridRowViewModel(DataGridViewModel grid, IDataGridRow model)
        {
            Owner = grid;
            Model = model;

            if (model is INotifyPropertyChanged notify)
            {
                PropertyChangedEventManager.AddListener(notify, this, string.Empty);
            }
        }

        /// <summary>
        /// The grid the row belongs to.
        /// </summary>
        public DataGridViewModel Owner { get; }

        /// <summary>
        /// The row of the field; null for a placeholder row.
        /// </summary>
        public IDataGridRow Model { get; }

        public virtual Brush BackColor => Model?.ResolveBackColor(true)?.ToSolidColorBrush();

        public virtual Brush ForeColor => Model?.ResolveForeColor(true)?.ToSolidColorBrush();

        public virtual Thickness BorderThickness => new Thickness(0);

        public virtual IList<DataGridCellViewModel> Cells => m_Cells ?? (m_Cells = CreateCells());

        /// <summary>
        /// The row's index among the rows of the grid.
        /// </summary>
        public virtual int GridRow => Model?.Index ?? Owner?.Rows?.IndexOf(this) ?? 0;

        public bool Enabled => Model == null || Model.Enabled;

        public bool IsAlternate => Model != null && Model.IsAlternate;

        public virtual Visibility Visible => Model == null || Model.Visible ? Visibility.Visible : Visibility.Collapsed;

        private IList<DataGridCellViewModel> CreateCells()
        {
            var cells = new List<DataGridCellViewModel>();
            if (Model == null)
            {
                return cells;
            }

            for (int index = 0; index < Model.Count; index++)
            {
                IDataGridCell cell = Model[index];
                cells.Add(cell == null ? null : new DataGridCellViewModel(this, cell));
            }

            return cells;
        }

        /// <summary>
        /// Raises the row's property changes again; a change of the colours or of the visibility
        /// also raises the values made from them.
        /// </summary>
        public bool ReceiveWeakEvent(System.Type managerType, object sender, System.EventArgs e)
        {
            string name = (e as PropertyChangedEventArgs)?.PropertyName ?? string.Empty;
            OnPropertyChanged(name);
            switch (name)
            {
                case nameof(IDataGridRow.Visible):
                    OnPropertyChanged(nameof(Visible));
                    break;
            }

            return true;
        }
    }

    /// <summary>
    /// The row shown in place of a row of the field that is not loaded yet: one loading cell in
    /// the first column.
    /// </summary>
    public class DataGridLoadingRowViewModel : DataGridRowViewModel
    {
        private IList<DataGridCellViewModel> m_Cells;

        public DataGridLoadingRowViewModel(DataGridViewModel grid)
            : base(grid, null)
        {
        }

        public override IList<DataGridCellViewModel> Cells => m_Cells ?? (m_Cells = CreateCells());

        public override int GridRow => Owner?.Rows?.IndexOf(this) ?? 0;

        private IList<DataGridCellViewModel> CreateCells()
        {
            var list = new List<DataGridCellViewModel> { new DataGridLoadingCellViewModel(this) };
            while (list.Count < (Owner?.Columns?.Count ?? 0))
            {
                list.Add(null);
            }

            return list;
        }
    }

    /// <summary>
    /// The one empty row of a grid (in column mode) that has no rows, so the headers and the
    /// layout still show.
    /// </summary>
    public class DataGridDummyRowViewModel : DataGridRowViewModel
    {
        public DataGridDummyRowViewModel(DataGridViewModel grid)
            : base(grid, null)
        {
        }

        public override Brush BackColor => Brushes.Transparent;

        public override IList<DataGridCellViewModel> Cells
        {
            get
            {
                var list = new List<DataGridCellViewModel>();
                while (list.Count < (Owner?.Columns?.Count ?? 0))
                {
                    list.Add(null);
                }

                return list;
            }
        }

        public override int GridRow => 0;
    }
}
