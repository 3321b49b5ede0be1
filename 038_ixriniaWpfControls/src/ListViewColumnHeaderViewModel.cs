/*
 * Wraps one list view column header for WPF binding: it exposes the header's text, its alignment
 * and its scaled width, and builds the cell DataTemplate for that column. A PropertyObserver set
 * up in the constructor turns changes to the header's Alignment, Text and Width into change
 * notifications for the matching properties here. The width is the header width times a scale
 * factor, which is set at construction and later through ScaleColumn. The cell template is parsed
 * from a XAML string on the first request, chosen by column index and filled in with that index,
 * and then cached.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    public class ListViewColumnHeaderViewModel : ObservableObject
    {
        /// <summary>
        /// 1 leaves the header width unchanged; the constructor and ScaleColumn replace it.
        /// </summary>
        private double m_Scale = 1; // Scalefactor

        /// <summary>
        /// Null until CellTemplate first builds it, and never reset afterwards.
        /// </summary>
        private System.Windows.DataTemplate m_CellTemplate = null;

        internal IListViewColumnHeader ColumnHeader { get; }

        private PropertyObserver<IListViewColumnHeader> ColumnPropertyObserver { get; }

        public System.Windows.HorizontalAlignment Alignment
        {
            get
            {
                // Left and Right map directly; any other value gives Center.
                switch (ColumnHeader.Alignment)
                {
                    case ListViewColumnAlignment.Left:
                        return System.Windows.HorizontalAlignment.Left;
                    case ListViewColumnAlignment.Right:
                        return System.Windows.HorizontalAlignment.Right;
                    default:
                        return System.Windows.HorizontalAlignment.Center;
                }
            }
        }

        public System.Windows.DataTemplate CellTemplate
        {
            get
            {
                if (m_CellTemplate != null)
                    return m_CellTemplate;

                // Column 0 gets the template with check box and icon; other columns get the
                // text-only one. string.Format puts the index in place of {0} and turns the
                // doubled braces into the single braces that XAML markup extensions need. For
                // index 2, the text binds to [2].Text and the alignment to
                // Owner.ColumnHeaders[2].Alignment.
                string template = (ColumnHeader.Index == 0) ? ItemDataTemplateString : SubItemDataTemplateString;
                using (System.IO.StringReader stringReader = new System.IO.StringReader(string.Format(template, ColumnHeader.Index)))
                {
                    System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader);
                    // Once cached, the template keeps the index it was built with, even if
                    // ColumnHeader.Index changes later. A null result from the as cast is not
                    // cached, so the next read parses again.
                    m_CellTemplate = System.Windows.Markup.XamlReader.Load(xmlReader) as System.Windows.DataTemplate;
                    return m_CellTemplate;
                }
            }
        }

        public string HeaderText
        {
            get
            {
                return ColumnHeader.Text;
            }
        }

        public double Width
        {
            get
            {
                // The header width is converted with the invariant culture and then scaled: a
                // width of 120 with scale 1.25 gives 150.
                return Convert.ToDouble(ColumnHeader.Width, System.Globalization.CultureInfo.InvariantCulture) * m_Scale;
            }
        }

        /// <summary>
        /// Only the width depends on the scale, so only Width is announced; a cached cell template
        /// is left as it is.
        /// </summary>
        public void ScaleColumn(double scale)
        {
            m_Scale = scale;
            OnPropertyChanged("Width");
        }

        /// <summary>
        /// Item template for column 0. It holds a three-column grid with a check box bound to
        /// Checked and shown through Owner.CheckBoxes, an icon image, and the column's text. A
        /// TextBox over the text cell edits the same [{0}].Text, writes back on lost focus and is
        /// shown through EditModeVisibility. A trigger sets a hand cursor while the row is under
        /// the mouse and Owner.HotTracking is true.
        /// </summary>
        private string ItemDataTemplateString { get; } = @"<DataTemplate DataType=""{{x:Type local:ListViewItemViewModel}}"" 
xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' 
xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' 
xmlns:local='clr-namespace:ixrinia.WpfControls;assembly=ixrinia.WpfControls'> 
  <Grid>
      <Grid.ColumnDefinitions>
          <ColumnDefinition Width=""Auto""/>
          <ColumnDefinition Width=""Auto""/>
          <ColumnDefinition Width=""*""/>
      </Grid.ColumnDefinitions>

      <CheckBox Grid.Column=""0""
                Focusable=""False""
                IsChecked=""{{Binding Checked}}""
                local:SkinHelper.MaterialStyle=""{{DynamicResource lookMaterialCheckBoxStyle}}""
                VerticalAlignment=""Center""
                Visibility=""{{Binding Owner.CheckBoxes}}""
                Margin=""0,0,2,0""/>

      <local:LookImage Grid.Column=""1""
                       Width=""{{Binding IconWidth}}""
                       Height=""{{Binding IconHeight}}""
                       Picture=""{{Binding Icon}}""
                       PictureSize=""PicSizeZoom""
                       VerticalAlignment=""Center""
                       Visibility=""{{Binding IconVisibility}}""
                       RenderOptions.BitmapScalingMode=""NearestNeighbor""
                       Margin=""0,1,2,1""/>

      <TextBlock Grid.Column=""2""
                 x:Name=""TextBlock""
                 Text=""{{Binding [{0}].Text, Mode=OneWay}}""
                 TextDecorations=""{{Binding Owner.FontUnderline}}""
                 TextWrapping=""{{Binding Owner.LabelWrap}}""
                 HorizontalAlignment=""{{Binding Owner.ColumnHeaders[{0}].Alignment}}""
                 VerticalAlignment=""Center""/>

      <!-- Used for editing -->
      <TextBox Grid.Column=""2""
               x:Name=""TextBox""
               Text=""{{Binding [{0}].Text, UpdateSourceTrigger=LostFocus}}""
               VerticalAlignment=""Center""
               VerticalContentAlignment=""Center""
               Visibility=""{{Binding EditModeVisibility}}""/>

    </Grid>
    <DataTemplate.Triggers>

        <!-- HotTracking: Doesn't seem to work :( -->
        <MultiDataTrigger>
            <MultiDataTrigger.Conditions>
                <Condition Binding=""{{Binding IsMouseOver, RelativeSource={{RelativeSource AncestorType={{x:Type ListViewItem}}}}}}"" Value=""True""/>
                <Condition Binding=""{{Binding Owner.HotTracking}}"" Value=""True""/>
            </MultiDataTrigger.Conditions>
            <Setter Property=""Cursor"" Value=""Hand""/>
        </MultiDataTrigger>

    </DataTemplate.Triggers>
</DataTemplate>
";

        /// <summary>
        /// Sub-item template for every other column: the same text, edit box and cursor trigger as
        /// the item template, without the check box and icon.
        /// </summary>
        private string SubItemDataTemplateString { get; } = @"<DataTemplate DataType=""{{x:Type local:ListViewItemViewModel}}"" 
xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' 
xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' 
xmlns:local='clr-namespace:ixrinia.WpfControls;assembly=ixrinia.WpfControls'> 
  <Grid>
      <TextBlock x:Name=""TextBlock""
                 Text=""{{Binding [{0}].Text, Mode=OneWay}}""
                 TextDecorations=""{{Binding Owner.FontUnderline}}""
                 TextWrapping=""{{Binding Owner.LabelWrap}}""
                 HorizontalAlignment=""{{Binding Owner.ColumnHeaders[{0}].Alignment}}""
                 VerticalAlignment=""Center""/>

      <!-- Used for editing -->
      <TextBox x:Name=""TextBox""
               Text=""{{Binding [{0}].Text, UpdateSourceTrigger=LostFocus}}""
               VerticalAlignment=""Center""
               VerticalContentAlignment=""Center""
               Visibility=""{{Binding EditModeVisibility}}""/>

    </Grid>
    <DataTemplate.Triggers>

        <!-- HotTracking: Doesn't seem to work :( -->
        <MultiDataTrigger>
            <MultiDataTrigger.Conditions>
                <Condition Binding=""{{Binding IsMouseOver, RelativeSource={{RelativeSource AncestorType={{x:Type ListViewItem}}}}}}"" Value=""True""/>
                <Condition Binding=""{{Binding Owner.HotTracking}}"" Value=""True""/>
            </MultiDataTrigger.Conditions>
            <Setter Property=""Cursor"" Value=""Hand""/>
        </MultiDataTrigger>

    </DataTemplate.Triggers>
</DataTemplate>
";

        /// <summary>
        /// scale defaults to 1, so a header built without it shows its raw width.
        /// </summary>
        public ListViewColumnHeaderViewModel(IListViewColumnHeader columnHeader, double scale = 1)
        {
            m_Scale = scale;
            ColumnHeader = columnHeader;

            // Each handler re-announces the matching property here, with Text mapping to
            // HeaderText. The observer is kept in a property for the life of this view model.
            ColumnPropertyObserver = new PropertyObserver<IListViewColumnHeader>(columnHeader)
                .RegisterHandler(
                    item => item.Alignment,
                    (item) =>
                    {
                        OnPropertyChanged("Alignment");
                    })
                .RegisterHandler(
                    item => item.Text,
                    (item) =>
                    {
                        OnPropertyChanged("HeaderText");
                    })
                .RegisterHandler(
                    item => item.Width,
                    (item) =>
                    {
                        OnPropertyChanged("Width");
                    });
        }
    }
}
