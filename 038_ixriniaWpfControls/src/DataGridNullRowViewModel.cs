/*
 * A placeholder row with no row model: it is transparent and borderless. Its first cell is a
 * loading cell, and the rest are null up to the grid's column count.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ixrinia.WpfControls
{
    public class DataGridNullRowViewModel : DataGridRowViewModel
    {
        public DataGridNullRowViewModel(DataGridViewModel grid)
            : base(grid, null)
        {
        }

        public override Brush BackColor => Brushes.Transparent;

        public override Thickness BorderThickness => new Thickness(0);

        /// <summary>
        /// A new list is built on each read.
        /// </summary>
        public override IList<DataGridCellViewModel> Cells => CreateCells();

        public override int GridRow => Owner?.Rows?.IndexOf(this) ?? 0;

        public override Visibility Visible { get; }

        private IList<DataGridCellViewModel> CreateCells()
        {
            var list = new List<DataGridCellViewModel>
            {
                new DataGridLoadingCellViewModel(this),
            };

            // With four columns, this gives the loading cell plus three nulls; with none, only the
            // loading cell remains.
            while (list.Count < Owner.Columns.Count)
            {
                list.Add(null);
            }

            return list;
        }
    }
}
