/*
 * Provides an items control whose item containers hide themselves by header status. A control
 * flagged as the header control shows only header items, and any other control shows only
 * non-header items. Each container keeps a reference to the control that created it. It recomputes
 * its Visibility when it is constructed and whenever its own IsHeader value changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls.Controls
{
  public class SubfileListViewItem : ContentControl
  {
    public static readonly DependencyProperty IsHeaderProperty =
      DependencyProperty.Register("IsHeader", typeof(bool), typeof(SubfileListViewItem), new UIPropertyMetadata(false, OnIsHeaderChanged));

    /// <summary>
    /// Runs on each IsHeader change; the as-cast and null check make it do nothing for any other
    /// object.
    /// </summary>
    static void OnIsHeaderChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      var listViewItem = dependencyObject as SubfileListViewItem;
      listViewItem?.UpdateVisibility();
    }

    public bool IsHeader
    {
      get
      {
        return (bool)GetValue(IsHeaderProperty);
      }

      set
      {
        SetValue(IsHeaderProperty, value);
      }
    }

    private SubfileItemsControl ItemsControl
    {
      get;
    }

    /// <summary>
    /// listView must not be null, because UpdateVisibility reads its IsHeaderControl right away,
    /// before IsHeader has been set, so a new container starts from the default false.
    /// </summary>
    public SubfileListViewItem(SubfileItemsControl listView)
    {
      ItemsControl = listView;
      UpdateVisibility();
    }

    private void UpdateVisibility()
    {
      if(ItemsControl.IsHeaderControl)
      {
        Visibility = IsHeader ? Visibility.Visible : Visibility.Collapsed;
      }
      else
      {
        Visibility = !IsHeader ? Visibility.Visible : Visibility.Collapsed;
      }
    }

  }

  public class SubfileItemsControl : ItemsControl
  {
    public static readonly DependencyProperty IsHeaderControlProperty =
        DependencyProperty.Register("IsHeaderControl", typeof(bool), typeof(SubfileItemsControl), new FrameworkPropertyMetadata(false));

    public bool IsHeaderControl
    {
      get
      {
        return (bool)GetValue(IsHeaderControlProperty);
      }

      set
      {
        SetValue(IsHeaderControlProperty, value);
      }
    }

    public static readonly DependencyProperty RowCountProperty =
      DependencyProperty.Register("RowCount", typeof(int), typeof(SubfileItemsControl), new UIPropertyMetadata(0));

    public int RowCount
    {
      get
      {
        return (int)GetValue(RowCountProperty);
      }

      set
      {
        SetValue(RowCountProperty, value);
      }
    }

    /// <summary>
    /// NaN is the default; AffectsMeasure makes each change re-run layout measure, and bindings to
    /// it are two-way unless set otherwise.
    /// </summary>
    public static readonly DependencyProperty RowHeightProperty =
      DependencyProperty.Register("RowHeight", typeof(double), typeof(SubfileItemsControl), new FrameworkPropertyMetadata(double.NaN,
        FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public double RowHeight
    {
      get
      {
        return (double)GetValue(RowHeightProperty);
      }

      set
      {
        SetValue(RowHeightProperty, value);
      }
    }

    /// <summary>
    /// Items already of type SubfileListViewItem are used as their own containers; others are
    /// wrapped in one that references this control.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      return (item is SubfileListViewItem);
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      return new SubfileListViewItem(this);
    }
  }
}
