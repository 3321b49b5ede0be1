/*
 * Tree list item that holds the inspector's per-row state as dependency properties: a blank flag,
 * editability flags, a name and a value text that bind two-way by default, and a property editor.
 * Raising IsEditing to true finds the item's TextBlock label and the enclosing InspectorWindow,
 * and passes the label to BeginEditing. Nested items get InspectorTreeViewItem containers too,
 * each given the same owning InspectorTreeListView.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ixrinia.Controls;
using ixrinia.Designer;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient.Inspector
{
	public class InspectorTreeViewItem : TreeListViewItem
	{
		public static readonly DependencyProperty IsBlankProperty =
			DependencyProperty.Register("IsBlank", typeof(bool), typeof(InspectorTreeViewItem),
				new FrameworkPropertyMetadata(false));

		public bool IsBlank
		{
			get => (bool) GetValue(IsBlankProperty);
			// Every setter here uses SetCurrentValue, so a write from code changes the value
			// without replacing a binding or style that set it.
			set => SetCurrentValue(IsBlankProperty, value);
		}

		public static readonly DependencyProperty IsEditingProperty =
			DependencyProperty.Register(
				"IsEditing",
				typeof(bool),
				typeof(InspectorTreeViewItem),
				new FrameworkPropertyMetadata(false, OnIsEditingChanged));

		/// <summary>
		/// Only raising the flag starts editing; FindParent must find an
		/// InspectorWindow, or the next line throws on null.
		/// </summary>
		private static void OnIsEditingChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			if (!(bool) dependencyPropertyChangedEventArgs.NewValue)
				return;
			var thisControl = (InspectorTreeViewItem) dependencyObject;
			// The TextBlock that FindVisualChild finds below this item is the control BeginEditing
			// is asked to edit.
			var label = thisControl.FindVisualChild<TextBlock>();
			var inspectorWindow = thisControl.FindParent<InspectorWindow>();
			inspectorWindow.BeginEditing(label);
		}

		public bool IsEditing
		{
			get => (bool) GetValue(IsEditingProperty);
			set => SetCurrentValue(IsEditingProperty, value);
		}

		public static readonly DependencyProperty IsValueEditableProperty =
			DependencyProperty.Register("IsValueEditable", typeof(bool), typeof(InspectorTreeViewItem),
				new FrameworkPropertyMetadata(false));

		public bool IsValueEditable
		{
			get => (bool) GetValue(IsValueEditableProperty);
			set => SetCurrentValue(IsValueEditableProperty, value);
		}

		public static readonly DependencyProperty IsNameEditableProperty =
			DependencyProperty.Register("IsNameEditable", typeof(bool), typeof(InspectorTreeViewItem),
				new FrameworkPropertyMetadata(false));

		public bool IsNameEditable
		{
			get => (bool) GetValue(IsNameEditableProperty);
			set => SetCurrentValue(IsNameEditableProperty, value);
		}

		/// <summary>
		/// NodeName and NodeValue both start as an empty string and bind two-way by default. A
		/// binding declared without a Mode therefore pushes edits back to its source.
		/// </summary>
		public static readonly DependencyProperty NodeNameProperty =
			DependencyProperty.Register(
				"NodeName",
				typeof(string),
				typeof(InspectorTreeViewItem),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string NodeName
		{
			get => (string) GetValue(NodeNameProperty);
			set => SetCurrentValue(NodeNameProperty, value);
		}

		public static readonly DependencyProperty NodeValueProperty =
			DependencyProperty.Register(
				"NodeValue",
				typeof(string),
				typeof(InspectorTreeViewItem),
				new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		public string NodeValue
		{
			get => (string) GetValue(NodeValueProperty);
			set => SetCurrentValue(NodeValueProperty, value);
		}

		public static readonly DependencyProperty PropertyEditorProperty =
			DependencyProperty.Register(
				"PropertyEditor",
				typeof(PropertyEditor),
				typeof(InspectorTreeViewItem),
				new FrameworkPropertyMetadata(null));

		public PropertyEditor PropertyEditor
		{
			get => (PropertyEditor) GetValue(PropertyEditorProperty);
			set => SetCurrentValue(PropertyEditorProperty, value);
		}

		/// <summary>
		/// Used only to hand on to child containers, so every level of the tree refers to the same
		/// top-level list view.
		/// </summary>
		private InspectorTreeListView TreeListView { get; }

		public InspectorTreeViewItem(InspectorTreeListView treeListView)
		{
			TreeListView = treeListView;
		}

		/// <summary>
		/// Each item generated under this one also gets an InspectorTreeViewItem container, so
		/// nested rows carry the same editing properties.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new InspectorTreeViewItem(TreeListView);
		}

		/// <summary>
		/// An item that already is an InspectorTreeViewItem is shown as it is. Any other data item
		/// is wrapped in a container from GetContainerForItemOverride.
		/// </summary>
		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is InspectorTreeViewItem;
		}
	}
}
