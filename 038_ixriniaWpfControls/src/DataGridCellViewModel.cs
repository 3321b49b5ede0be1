using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// View model of one cell of a data grid row: its text, colours, place (column, host column
    /// and length) and selection. Text rejected by the cell is not thrown at the view: the
    /// cell keeps its old text and Error tells why.
    /// </summary>
    public class DataGridCellViewModel : ObservableObject, IWeakEventListener
    {
        private bool m_IsSelected;
        private string m_Error;

        public DataGridCellViewModel(DataGridRowViewModel row, IDataGridCell model)
        {
            Row = row;
            Model = model;

            if (model is INotifyPropertyChanged notify)
            {
                PropertyChangedEventManager.AddListener(notify, this, string.Empty);
            }
        }

        /// <summary>
        /// The row the cell belongs to.
        /// </summary>
        public DataGridRowViewModel Row { get; }

        /// <summary>
        /// The cell of the field; null for a placeholder cell.
        /// </summary>
        public IDataGridCell Model { get; }

        public virtual string Text
        {
            get { return Model?.Text; }
            set
            {
                if (Model == null || ReadOnly)
                {
                    return;
                }

                try
                {
                    Model.Text = value;
                    Error = null;
                }
                catch (Exception exception)
                {
                    Error = exception.Message;
                }

                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Why the last text given was rejected; null when it was taken.
        /// </summary>
        public string Error
        {
            get { return m_Error; }
            private set { SetProperty(ref m_Error, value); }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { SetProperty(ref m_IsSelected, value); }
        }

        /// <summary>
        /// True for a cell still waiting for its data.
        /// </summary>
        public virtual bool IsLoading => false;

        public virtual bool ReadOnly => Model == null || Model.ReadOnly || !Model.Enabled || (Row?.Owner?.ReadOnly ?? false);

        public bool Enabled => Model != null && Model.Enabled;

        public int Length => Model?.Length ?? 0;

        /// <summary>
        /// The index of the cell's column in the grid.
        /// </summary>
        public int GridColumn => Model?.ColumnPtr?.Index ?? Model?.CellIndex ?? 0;

        /// <summary>
        /// The host screen column the cell starts in, for grids laid out like the host screen.
        /// </summary>
        public int HostColumn => Model?.HostColumn ?? 0;

        public DataGridCellType Type => Model?.Type ?? DataGridCellType.Unknown;

        public bool? IsChecked
        {
            get { return Model?.IsChecked; }
            set
            {
                if (Model != null && !ReadOnly && Model.IsChecked != value)
                {
                    Model.IsChecked = value;
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        public bool TriStateCheckBox => Model != null && Model.TriStateCheckBox;

        public string[] ComboBoxValues => Model?.ComboBoxValues;

        public int ImageIndex => Model?.ImageIndex ?? -1;

        public CharacterCasing CharacterCasing => Model != null && Model.UpperCase ? CharacterCasing.Upper : CharacterCasing.Normal;

        public TextAlignment TextAlignment
        {
            get
            {
                switch (Model?.Alignment ?? DataGridAlignment.AlignDefault)
                {
                    case DataGridAlignment.AlignCenter:
                        return TextAlignment.Center;
                    case DataGridAlignment.AlignRight:
                        return TextAlignment.Right;
                    default:
                        return Model != null && Model.IsRightToLeft ? TextAlignment.Right : TextAlignment.Left;
                }
            }
        }

        public virtual Brush BackColor => Model?.ResolveBackColor(true)?.ToSolidColorBrush();

        public virtual Brush ForeColor => Model?.ResolveForeColor(true)?.ToSolidColorBrush();

        public virtual Visibility Visible => Model == null || Model.Visible ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Raises the cell's property changes again, with the values made from them.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            string name = (e as PropertyChangedEventArgs)?.PropertyName ?? string.Empty;
            OnPropertyChanged(name);
            switch (name)
            {
                case nameof(IDataGridCell.Alignment):
                    OnPropertyChanged(nameof(TextAlignment));
                    break;
                case nameof(IDataGridCell.UpperCase):
                    OnPropertyChanged(nameof(CharacterCasing));
                    break;
                case nameof(IDataGridCell.Enabled):
                    OnPropertyChanged(nameof(ReadOnly));
                    break;
            }

            return true;
        }
    }

    /// <summary>
    /// The cell a loading row shows while its data is on the way.
    /// </summary>
    public class DataGridLoadingCellViewModel : DataGridCellViewModel
    {
        public DataGridLoadingCellViewModel(DataGridRowViewModel row)
            : base(row, null)
        {
        }

        public override string Text
        {
            get { return UIStrings.Loading; }
            set { }
        }

        public override bool IsLoading => true;

        public override bool ReadOnly => true;

        public override Brush BackColor => Brushes.Transparent;
    }
}
