/*
 * A macro editor list row that keeps a reference to its owning MacroEditorListView and reacts to
 * three bool dependency properties. When IsComment changes, the row recomputes its label margin so
 * the label can extend over empty condition and action columns. If the row's data is the list's
 * selected item, the same change switches it between Activate and Deactivate. Those two methods
 * look up named template parts by visual search and show, hide or move the single ActionComboBox
 * owned by the list view into this row's code cell.
 */
using System.Windows;
using System.Windows.Controls;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    public class MacroEditorListViewItem : ListViewItem
    {
        /// <summary>
        /// Supplies the GridView columns, selected item, read-only flag and shared ActionComboBox
        /// used by this row.
        /// </summary>
        private MacroEditorListView ListView { get; set; }

        public MacroEditorListViewItem(MacroEditorListView listView)
        {
            this.ListView = listView;
        }

        public bool IsComment
        {
            get { return (bool)GetValue(IsCommentProperty); }
            set { this.SetValue(IsCommentProperty, value); }
        }

        public static readonly DependencyProperty IsCommentProperty = DependencyProperty.RegisterAttached("IsComment",
            typeof(bool), typeof(MacroEditorListViewItem), new UIPropertyMetadata(false, OnIsCommentChanged));

        /// <summary>
        /// Only the selected row swaps its edit controls; other rows just update the label margin.
        /// </summary>
        private static void OnIsCommentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is MacroEditorListViewItem)
            {
                MacroEditorListViewItem item = sender as MacroEditorListViewItem;

                item.UpdateMargins();

                if (item.DataContext == item.ListView.SelectedItem)
                {
                    if (item.IsComment)
                    {
                        item.Deactivate();
                    }
                    else
                    {
                        item.Activate();
                    }
                }
            }
        }

        #region Interface

        public void UpdateMargins()
        {
            GridView view = ListView.View as GridView;
            GridViewColumnCollection columns = view.Columns;

            FrameworkElement txtLabel = VisualHelper.FindVisualChildByName(this, "txtLabel");
            if (txtLabel != null)
            {
                txtLabel.Margin = GetCommentLabelMargin(columns);
            }
        }

        /// <summary>
        /// Returns a right margin that turns negative for empty cells, letting the label run into
        /// them: with column 3 at 120 and column 4 at 200, an empty condition gives -120, an empty
        /// condition and action -320, and a set condition 2.
        /// </summary>
        public Thickness GetCommentLabelMargin(GridViewColumnCollection columns)
        {
            double lSide = 2;
            if (IsConditionEmpty)
            {
                lSide = -columns[3].ActualWidth;
                if (IsActionEmpty)
                {
                    lSide -= columns[4].ActualWidth;
                }
            }
            return new Thickness(2, 0, lSide, 0);
        }

        /// <summary>
        /// For a non-comment row in an editable list, the condition button is shown, the code text
        /// collapsed, and the shared combo box moved into the Grid holding txtCode; in a read-only
        /// list the code text stays visible and the button collapses. A comment row only has its
        /// condition made read-only.
        /// </summary>
        public void Activate()
        {
            if (!IsComment)
            {
                FrameworkElement conditionButton = VisualHelper.FindVisualChildByName(this, "btnCondition");
                if (conditionButton != null)
                {
                    conditionButton.Visibility = ListView.IsReadOnly ? Visibility.Collapsed : Visibility.Visible;
                }

                FrameworkElement codePresenter = VisualHelper.FindVisualChildByName(this, "txtCode");
                if (codePresenter != null)
                {
                    codePresenter.Visibility = ListView.IsReadOnly ? Visibility.Visible : Visibility.Collapsed;
                }

                if (!ListView.IsReadOnly)
                {
                    // The combo box is removed from its previous Grid first, since an element can
                    // be a child of only one panel at a time.
                    Grid backPanel = (Grid)ListView.ActionComboBox.Parent;
                    if (backPanel != null)
                    {
                        backPanel.Children.Remove(ListView.ActionComboBox);
                    }

                    if (codePresenter != null)
                    {
                        Grid codePanel = (Grid)codePresenter.Parent;
                        if (codePanel != null)
                        {
                            codePanel.Children.Add(ListView.ActionComboBox);
                        }
                    }

                    ListView.ActionComboBox.Visibility = Visibility.Visible;
                    TextBox txtCondition = VisualHelper.FindVisualChildByName(this, "txtCondition") as TextBox;
                    if (txtCondition != null)
                    {
                        txtCondition.IsReadOnly = false;
                    }
                }
            }
            else
            {
                TextBox txtCondition = VisualHelper.FindVisualChildByName(this, "txtCondition") as TextBox;
                if (txtCondition != null)
                {
                    txtCondition.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the button's and combo box's layout space while the
        /// row shows its code text.
        /// </summary>
        public void Deactivate()
        {
            FrameworkElement conditionButton = VisualHelper.FindVisualChildByName(this, "btnCondition");
            if (conditionButton != null)
            {
                conditionButton.Visibility = Visibility.Hidden;
            }

            FrameworkElement codePresenter = VisualHelper.FindVisualChildByName(this, "txtCode");
            if (codePresenter != null)
            {
                codePresenter.Visibility = Visibility.Visible;
            }

            ListView.ActionComboBox.Visibility = Visibility.Hidden;
        }

        public bool IsConditionEmpty
        {
            get { return (bool)GetValue(IsConditionEmptyProperty); }
            set { SetValue(IsConditionEmptyProperty, value); }
        }

        public bool IsActionEmpty
        {
            get { return (bool) GetValue(IsActionEmptyProperty); }
            set { SetValue(IsActionEmptyProperty, value); }
        }


        /// <summary>
        /// Read by GetCommentLabelMargin; both default to false, which keeps the label's right
        /// margin at 2.
        /// </summary>
        public static readonly DependencyProperty IsConditionEmptyProperty =
            DependencyProperty.RegisterAttached("IsConditionEmpty", typeof(bool), typeof(MacroEditorListViewItem),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsActionEmptyProperty =
            DependencyProperty.RegisterAttached("IsActionEmpty", typeof(bool), typeof(MacroEditorListViewItem),
                new UIPropertyMetadata(false));

        #endregion
    }
}
