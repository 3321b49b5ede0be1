/*
 * Wraps one grid column model so WPF can bind to its alignment, heading colors, header image, sort
 * state and width. The constructor subscribes weakly to property changes on the grid, on the
 * grid's form and on the column. ReceiveWeakEvent routes each change by sender to a handler, which
 * raises the matching view-model property names again. Width is stored unscaled and multiplied by
 * the form's ScaleX when read, so a scale change only needs a Width notification.
 * ColumnManuallyResized writes a user's resize back into the column's WidthChars and then asks the
 * grid to reposition its aligned controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    [DebuggerDisplay("DataGridColumnViewModel(\"{Text}\")")]
    public class DataGridColumnViewModel : ObservableObject, IWeakEventListener
    {
        private readonly DataGridViewModel m_Grid;

        private readonly IDataGridColumn m_Column;

        /// <summary>
        /// Width in unscaled units: the Width setter divides ScaleX out before storing here, and
        /// the getter multiplies it back in.
        /// </summary>
        public double m_Width;

        public DataGridColumnViewModel(DataGridViewModel grid, IDataGridColumn column)
        {
            m_Grid = grid;
            m_Column = column;

            // Weak listeners keep the grid, form and column from holding this view model alive,
            // and string.Empty subscribes to changes of every property name.
            PropertyChangedEventManager.AddListener(m_Grid, this, string.Empty);
            PropertyChangedEventManager.AddListener(m_Grid.Form, this, string.Empty);
            // The column must also implement INotifyPropertyChanged, or this cast throws
            // InvalidCastException.
            PropertyChangedEventManager.AddListener((INotifyPropertyChanged)m_Column, this, string.Empty);
        }

        public IDataGridColumn Model
        {
            [DebuggerStepThrough]
            get => m_Column;
        }

        /// <summary>
        /// Center and Right map directly, and any other value falls back to Left; TextAlignment
        /// below follows the same rule.
        /// </summary>
        public HorizontalAlignment Alignment => ((Alignment)m_Column.Alignment) switch
        {
            ixrinia.Fields.Alignment.Center => HorizontalAlignment.Center,
            ixrinia.Fields.Alignment.Right => HorizontalAlignment.Right,
            _ => HorizontalAlignment.Left,
        };

        public TextAlignment TextAlignment => ((Alignment)m_Column.Alignment) switch
        {
            ixrinia.Fields.Alignment.Center => TextAlignment.Center,
            ixrinia.Fields.Alignment.Right => TextAlignment.Right,
            _ => TextAlignment.Left,
        };

        public IReadOnlyList<ControlViewModel> AlignedControls { get; private set; }

        /// <summary>
        /// The list is created on the first add, so AlignedControls stays null until then, and a
        /// control already in the list is not added twice.
        /// </summary>
        public void AddAlignedControl(ControlViewModel control)
        {
            if (AlignedControls is null)
            {
                AlignedControls = new List<ControlViewModel>();
            }

            if (AlignedControls is List<ControlViewModel> controls && !controls.Contains(control))
            {
                controls.Add(control);
            }
        }

        public bool AllowSort => m_Column.AllowSort;

        public string Choices => m_Column.Choices;

        public TextDecorationCollection FontUnderline => Grid.FontUnderline;

        /// <summary>
        /// Looked up on each read, so the value follows the column's current place in the grid's
        /// Columns list.
        /// </summary>
        public int GridColumn => m_Grid.Columns.IndexOf(this);

        public DataGridViewModel Grid => m_Grid;

        public bool Enabled => m_Column.Enabled;

        /// <summary>
        /// The column's own LookColor is used only when UseColors is set; otherwise a grid-level
        /// brush wins, and the column's color is the last fallback.
        /// </summary>
        public Brush HeadingBackColor
        {
            get
            {
                if (m_Column.UseColors && m_Column.HeadingBackColor is LookColor color)
                {
                    return color.ToSolidColorBrush();
                }

                if (m_Grid.HeadingBackColor is Brush brush)
                {
                    return brush;
                }

                return m_Column.HeadingBackColor.ToSolidColorBrush();
            }
        }

        public Brush HeadingForeColor
        {
            get
            {
                if (m_Column.UseColors && m_Column.HeadingForeColor is LookColor color)
                {
                    return color.ToSolidColorBrush();
                }

                if (m_Grid.HeadingForeColor is Brush brush)
                {
                    return brush;
                }

                return m_Column.HeadingForeColor.ToSolidColorBrush();
            }
        }

        /// <summary>
        /// Returns null when the grid has no image list or ImageIndex falls outside it; for
        /// example, index 3 with three images gives null.
        /// </summary>
        public string HeaderImage
        {
            get
            {
                var imageList = Grid.ImageList;
                if (imageList == null)
                {
                    return null;
                }

                var images = imageList.ImageList;
                var index = m_Column.ImageIndex;
                return index < 0 || index >= images.Count ? null : images[index];
            }
        }

        public int HeaderImageWidth => Grid.ImageList?.ImageWidth ?? 0;

        public int HeaderImageHeight => Grid.ImageList?.ImageHeight ?? 0;

        /// <summary>
        /// Re-evaluates HeaderImage on each read, so a blank or whitespace-only entry collapses the
        /// image as well.
        /// </summary>
        public Visibility HeaderImageVisibility => !string.IsNullOrWhiteSpace(HeaderImage) ? Visibility.Visible : Visibility.Collapsed;

        public int Index => m_Column.Index;

        /// <summary>
        /// Follows the same precedence as HeadingForeColor, except that the column color is taken
        /// whenever UseColors is set, with no LookColor test.
        /// </summary>
        public Brush MaterialOnBrush => m_Column.UseColors ?
            m_Column.HeadingForeColor.ToSolidColorBrush() :
            Grid.HeadingForeColor ?? m_Column.HeadingForeColor.ToSolidColorBrush();

        public Brush MaterialBrush => m_Column.UseColors ?
            m_Column.HeadingBackColor.ToSolidColorBrush() :
            Grid.HeadingBackColor ?? m_Column.HeadingBackColor.ToSolidColorBrush();

        public Brush MaterialBorderLightBrush => Grid.MaterialBorderLightBrush;

        public Brush MaterialDividerBrush => Material.CreateBrush(
            null,
            Material.BorderColor,
            0.8);

        public Brush MaterialOnButtonBrush => Material.BorderBrush;

        public Brush MaterialButtonBrush => Material.CreateBrush(
            null,
            Material.BorderColor,
            0.8);

        public Brush MaterialHoverBrush => Material.HoverBackgroundBrush;

        public Brush MaterialPressedBrush => Material.CreateBrush(
            m_Column.UseColors ? m_Column.HeadingBackColor : null,
            Material.PrimaryColor,
            0.7);

        /// <summary>
        /// The measured height of one text line in the grid's font, doubled under the Material
        /// skin; for example, a 16-unit line gives 32.
        /// </summary>
        public double MinHeaderRowHeight
        {
            get
            {
                var height = CalculateTextHeight(1);
                if (SkinHelper.IsMaterial)
                {
                    height *= 2;
                }

                return height;
            }
        }

        public string Name => m_Column.Name;

        public string Skin => m_Grid.Skin;

        /// <summary>
        /// Null when sorting is not allowed or neither flag is set; if both flags are set,
        /// Ascending wins.
        /// </summary>
        public ListSortDirection? SortDirection => AllowSort ?
            m_Column.IsSortAscending ? ListSortDirection.Ascending :
            m_Column.IsSortDescending ? ListSortDirection.Descending :
            (ListSortDirection?)null :
            (ListSortDirection?)null;

        public string Text => m_Column.Text;

        public Visibility Visible => m_Column.Visible ? Visibility.Visible : Visibility.Collapsed;

        public double Width
        {
            get => m_Width * m_Grid.Form.ScaleX;
            set
            {
                // Values that MathHelper.IsNormal rejects leave the stored width unchanged.
                if (!MathHelper.IsNormal(value))
                {
                    return;
                }

                // Ignore the scale because it's already been accounted for.
                value /= m_Grid.Form.ScaleX;

                // With ScaleX 1.5, setting 150 stores 100 and reading returns 150 again. A changed
                // negative value is clamped to 0, and both Width and WidthUnscaled are raised.
                if (value != m_Width)
                {
                    m_Width = Math.Max(0, value);
                    OnPropertyChanged("Width");
                    OnPropertyChanged("WidthUnscaled");
                }
            }
        }

        public double WidthUnscaled => m_Width;

        /// <summary>
        /// Runs only for a classic field layout; for any other layout, the resize is not written
        /// back.
        /// </summary>
        public void ColumnManuallyResized(double actualWidth)
        {
            if (Grid.Field.Layout is not Fields.Interfaces.IClassicFieldLayout)
            {
                return;
            }
            
            // Auto-fit is turned off, and every other visible column keeps its current displayed
            // width, converted to chars, so only this column changes. AdjustingColumnSizes is held
            // true during this and reset in finally, even if a conversion throws.
            if (Grid.AutoFitColumns)
            {
                try
                {
                    Grid.AdjustingColumnSizes = true;
                    Grid.AutoFitColumns = false;
                    foreach (var column in Grid.Columns)
                    {
                        if (!Equals(column) && column.Model.Visible)
                        {
                            column.Model.WidthChars = Grid.WidthToWidthChars(column.Width);
                        }
                    }
                }
                finally
                {
                    Grid.AdjustingColumnSizes = false;
                }
            }

            // The actual width the user left is converted to chars and stored on the column model;
            // then the grid repositions its aligned controls.
            Model.WidthChars = Grid.WidthToWidthChars(actualWidth);
            m_Grid.RepositionAlignedControls();
        }

        /// <summary>
        /// A Width change first notifies the grid and then is raised here too. The sort flags are
        /// both mapped onto the single SortDirection property.
        /// </summary>
        private void OnColumnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Width")
            {
                m_Grid.OnColumnWidthChanged();
            }

            if (args.PropertyName == "Alignment"
                || args.PropertyName == "HeadingBackColor"
                || args.PropertyName == "HeadingForeColor"
                || args.PropertyName == "Text"
                || args.PropertyName == "Visible"
                || args.PropertyName == "Width")
            {
                OnPropertyChanged(args.PropertyName);
            }

            if (args.PropertyName == "IsSortAscending"
                || args.PropertyName == "IsSortDescending")
            {
                OnPropertyChanged(nameof(SortDirection));
            }
        }

        /// <summary>
        /// Width's getter depends on ScaleX, so a scale change must make bindings read Width again.
        /// </summary>
        private void OnFormPropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "ScaleX")
            {
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Font changes alter the measured header height, so they re-raise MinHeaderRowHeight.
        /// </summary>
        private void OnDataGridPropertyChanged(PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "HeadingBackColor":
                case "HeadingForeColor":
                    OnPropertyChanged(args.PropertyName);
                    break;

                case "FontSize":
                case "FontName":
                case "FontBold":
                    OnPropertyChanged(nameof(MinHeaderRowHeight));
                    break;

                case "FontUnderline":
                    OnPropertyChanged(nameof(FontUnderline));
                    break;
            }
        }

        /// <summary>
        /// Builds a TextBlock with the grid's font and rowCount lines of sample text, then measures
        /// it with unbounded space to get its natural height. A rowCount of 1 or less measures one
        /// line.
        /// </summary>
        private double CalculateTextHeight(int rowCount)
        {
            var textBlock = new TextBlock
            {
                FontFamily = m_Grid.FontName,
                FontWeight = m_Grid.FontBold,
                FontSize = m_Grid.FontSize,
                Text = "ABC123",
            };

            for (var i = 1; i < rowCount; i++)
            {
                textBlock.Text += "\nABC123";
            }

            textBlock.Measure(new Size(
                double.PositiveInfinity,
                double.PositiveInfinity));

            return textBlock.DesiredSize.Height;
        }

        /// <summary>
        /// Raises Width so that bindings read it again with the current ScaleX.
        /// </summary>
        public void ScaleColumn()
        {
            OnPropertyChanged(nameof(Width));
        }

        #region Implementation of IWeakEventListener

        /// <summary>
        /// Dispatches by sender reference, assumes the args are PropertyChangedEventArgs, and
        /// reports every event as handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
        {
            if (sender == m_Grid.Form)
            {
                OnFormPropertyChanged((PropertyChangedEventArgs)args);
            }

            if (sender == m_Grid)
            {
                OnDataGridPropertyChanged((PropertyChangedEventArgs)args);
            }

            if (sender == m_Column)
            {
                OnColumnPropertyChanged((PropertyChangedEventArgs)args);
            }

            return true;
        }

        #endregion
    }
}
