/*
 * Lets a Grid's columns and rows be supplied as one attached-property value, such as a list set in
 * XAML. Each change handler clears the grid's current definitions and then adds the new ones in
 * order. The property therefore replaces the layout rather than merging with it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Utilities
{
public static class GridHelper
{
public static readonly DependencyProperty ColumnDefinitionsProperty = DependencyProperty.RegisterAttached("ColumnDefinitions", typeof(IEnumerable<ColumnDefinition>), typeof(GridHelper), new FrameworkPropertyMetadata(null, OnColumnDefinitionsPropertyChanged));

public static IEnumerable<ColumnDefinition> GetColumnDefinitions(Grid element)
{
return (IEnumerable<ColumnDefinition>)element.GetValue(ColumnDefinitionsProperty);
}

public static void SetColumnDefinitions(Grid element, IEnumerable<ColumnDefinition> columnDefinitions)
{
element.SetValue(ColumnDefinitionsProperty, columnDefinitions);
}

private static void OnColumnDefinitionsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
{
Grid grid = obj as Grid;
// A non-Grid target is ignored without error.
if (grid != null)
{
// Clearing first means a null value, or one that is not a column list, leaves the grid with no
// column definitions.
grid.ColumnDefinitions.Clear();
IEnumerable<ColumnDefinition> columnDefinitions = e.NewValue as IEnumerable<ColumnDefinition>;
if (columnDefinitions != null)
{
foreach (ColumnDefinition cd in columnDefinitions)
{
// A definition can belong to only one grid, so an instance already in another grid makes Add
// throw.
grid.ColumnDefinitions.Add(cd);
}
}
}
}

public static readonly DependencyProperty RowDefinitionsProperty = DependencyProperty.RegisterAttached("RowDefinitions", typeof(IEnumerable<RowDefinition>), typeof(GridHelper), new FrameworkPropertyMetadata(null, OnRowDefinitionsPropertyChanged));

public static IEnumerable<RowDefinition> GetRowDefinitions(Grid element)
{
return (IEnumerable<RowDefinition>)element.GetValue(RowDefinitionsProperty);
}

public static void SetRowDefinitions(Grid element, IEnumerable<RowDefinition> rowDefinitions)
{
element.SetValue(RowDefinitionsProperty, rowDefinitions);
}

private static void OnRowDefinitionsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
{
Grid grid = obj as Grid;
if (grid != null)
{
// Rows follow the same clear-then-add order as columns.
grid.RowDefinitions.Clear();
IEnumerable<RowDefinition> rowDefinitions = e.NewValue as IEnumerable<RowDefinition>;
if (rowDefinitions != null)
{
foreach (RowDefinition rd in rowDefinitions)
{
grid.RowDefinitions.Add(rd);
}
}
}
}
}
}
