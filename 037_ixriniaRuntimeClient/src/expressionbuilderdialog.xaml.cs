/*
 * Builds a modal WPF dialog for composing expression text by browsing three levels: categories,
 * the groups inside a category, and the insertable items inside a group. The category list is
 * built on first use from the supplied builtins and the object metadata registry, then sorted and
 * bound to the first list box. Choosing a category selects its first group, and choosing a group
 * fills the item list. Each "<All>" group shows a merged, de-duplicated, name-sorted union of its
 * sibling groups. Operator buttons and double-clicked items both go through InsertExpressionText,
 * which replaces the current selection and leaves the caret after the inserted text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Runtime;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Interaction logic for expressionbuilderdialog.xaml
	/// </summary>
	public partial class ExpressionBuilderDialog : Window
	{
		public ExpressionBuilderDialog( IBuiltins builtins )
			: base()
		{
			// m_Builtins must be stored before anything reads Categories, because building the
			// constants and functions categories reads it. The list boxes exist only after
			// InitializeComponent, so the ItemsSource assignment has to come after that call.
			m_Builtins = builtins;

			InitializeComponent();

				// Initialize the controls
			lbCategories.ItemsSource = Categories;
			tbExpression.Focus();
		}

		/// <summary>
		/// Built on first read and cached in m_Categories, so every later read returns the same
		/// list and groups; nothing here rebuilds it if the builtins or the registry change later.
		/// </summary>
		public List<ExpressionBuilderCategory> Categories
		{
			get
			{
				if( m_Categories == null )
				{
					MakeCategoriesCollection();
				}
				return m_Categories;
			}
		}

		/// <summary>
		/// CLR wrapper over ExpressionProperty, so code, bindings and styles all reach the same
		/// stored value, which defaults to an empty string.
		/// </summary>
		public string Expression
		{
			get
			{
				return (string) GetValue( ExpressionProperty );
			}
			set
			{
				SetValue( ExpressionProperty, value );
			}
		}

		private static void OnExpressionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
		}

		private void OK_Click( object sender, RoutedEventArgs e )
		{
			// Setting DialogResult to true closes a window shown with ShowDialog and makes that
			// call return true.
			DialogResult = true;
		}

		private void AddText_Click( object sender, RoutedEventArgs e )
		{
			// Each operator button maps to the text it inserts. Binary operators and keywords are
			// padded with a space on both sides so they stay apart from their operands, while
			// parentheses are inserted bare. A sender that matches no button inserts nothing.
			if( sender.Equals( btnPlus ) )
			{
				InsertExpressionText( " + " );
			}
			else if( sender.Equals( btnMinus ) )
			{
				InsertExpressionText( " - " );
			}
			else if( sender.Equals( btnMultiply ) )
			{
				InsertExpressionText( " * " );
			}
			else if( sender.Equals( btnDivide ) )
			{
				InsertExpressionText( " / " );
			}
			else if( sender.Equals( btnConcat ) )
			{
				InsertExpressionText( " & " );
			}
			else if( sender.Equals( btnEquals ) )
			{
				InsertExpressionText( " = " );
			}
			else if( sender.Equals( btnGreaterThan ) )
			{
				InsertExpressionText( " > " );
			}
			else if( sender.Equals( btnLessThan ) )
			{
				InsertExpressionText( " < " );
			}
			else if( sender.Equals( btnNotEquals ) )
			{
				InsertExpressionText( " <> " );
			}
			else if( sender.Equals( btnAnd ) )
			{
				InsertExpressionText( " And " );
			}
			else if( sender.Equals( btnOr ) )
			{
				InsertExpressionText( " Or " );
			}
			else if( sender.Equals( btnNot ) )
			{
				InsertExpressionText( " Not " );
			}
			else if( sender.Equals( btnLike ) )
			{
				InsertExpressionText( " Like " );
			}
			else if( sender.Equals( btnLeftParen ) )
			{
				InsertExpressionText( "(" );
			}
			else if( sender.Equals( btnRightParen ) )
			{
				InsertExpressionText( ")" );
			}
		}

		private void Category_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Picks the first group whenever the category changes, so a group of the new category
			// is always selected. An empty group list leaves the selection as it is.
			if( lbGroups.Items.Count > 0 )
			{
				object item = lbGroups.Items.GetItemAt( 0 );
				lbGroups.ScrollIntoView( item );
				lbGroups.SelectedItem = item;
			}
		}

		private void Group_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Only a newly added selection matters; a change that only removes a selection does
			// nothing.
			if( e.AddedItems.Count > 0 )
			{
				ExpressionBuilderGroup group = e.AddedItems[ 0 ] as ExpressionBuilderGroup;
				// A real group shows its own items directly. Any other case, the "<All>" entry or
				// an added item that is not a group, rebuilds a merged list from every group of
				// the selected category.
				if( group != null && group.Group != SpecialAllBuilderGroupName )
				{
					lbItems.ItemsSource = group.Items;
				}
				else
				{
					List<ExpressionBuilderItem> all = new List<ExpressionBuilderItem>();
					// If no category is selected, the merged list stays empty.
					ExpressionBuilderCategory cat = lbCategories.SelectedItem as ExpressionBuilderCategory;
					if( cat != null )
					{
						foreach( ExpressionBuilderGroup g in cat.Groups )
						{
							foreach( ExpressionBuilderItem i in g.Items )
							{
								// Items are de-duplicated by Text, keeping the first one met in
								// group order. For example, groups holding "Abs, Len" and "Len,
								// Mid" merge into Abs, Len, Mid, and the Len kept is the one from
								// the first group.
								bool add = true;
								string text = i.Text;
								foreach( ExpressionBuilderItem j in all )
								{
									if( j.Text == text )
									{
										add = false;
										break;
									}
								}
								if( add )
								{
									all.Add( i );
								}
							}
						}
					}

					// Sort
					all.Sort( new ExpressionBuilderItemComparerByName() );
					lbItems.ItemsSource = all;
				}
				// Selects and scrolls to the first item after every list change, so an item is
				// ready for double-click insertion.
				if( lbItems.Items.Count > 0 )
				{
					object item = lbItems.Items.GetItemAt( 0 );
					lbItems.ScrollIntoView( item );
					lbItems.SelectedItem = item;
				}
			}
		}

		private void Item_MouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			// Ignores double-clicks that land on scroll bar chrome, so clicking fast on the scroll
			// bar does not insert the selected item.
			if( e.OriginalSource is Microsoft.Windows.Themes.ScrollChrome )
			{
				return;
			}

			if( lbItems.SelectedValue != null )
			{
				ExpressionBuilderItem item = (ExpressionBuilderItem) lbItems.SelectedValue;

				if( item != null )
				{
					// The item's InsertText is inserted, which can differ from the text the list
					// displays.
					InsertExpressionText( item.InsertText );
				}
			}
		}

		private void InsertExpressionText( string text )
		{
			// BeginChange and EndChange group the selection edits and the replacement into one
			// change block, so the insertion counts as a single edit.
			tbExpression.BeginChange();
			int start = tbExpression.SelectionStart;

			// Determine whether we already have a '.'
			if( text.Length > 0 && text[ 0 ] == '.' && start > 0 && tbExpression.Text[ start - 1 ] == '.' )
			{
				tbExpression.SelectionStart = --start;
				++tbExpression.SelectionLength;
			}

			// Add the text into the textbox and move the cursor back
			tbExpression.SelectedText = text;
			// Puts the caret at the end of the inserted text and clears the selection; in the
			// example above, 3 + 5 = 8, the end of "Obj.Name".
			tbExpression.SelectionStart = start + text.Length;
			tbExpression.SelectionLength = 0;
			tbExpression.EndChange();
		}

		private void MakeCategoriesCollection()
		{
			// Six top-level categories; the name comparer then reorders them, so their order in
			// this initializer does not set the display order.
			m_Categories = new List<ExpressionBuilderCategory>
				{
					MakeConstantsCategory(),
					MakeFunctionsCategory(),
					MakePropertiesCategory(),
					MakeMethodsCategory(),
					MakeOperatorsCategory(),
					MakeVariablesCategory()
				};

			// Sort
			m_Categories.Sort( new ExpressionBuilderCategoryComparerByName() );
		}

		private ExpressionBuilderCategory MakeConstantsCategory()
		{
			ExpressionBuilderCategory category = new ExpressionBuilderCategory( "Constants" );

			ExpressionBuilderGroup special = new ExpressionBuilderGroup( SpecialAllBuilderGroupName );
			category.Groups.Add( special );

			// "<All>" comes first, and the real groups follow in ConstantGroups order without
			// sorting. Hidden constants are left out, and each constant goes only into the group
			// whose name equals its Group.
			foreach( string group in m_Builtins.ConstantGroups )
			{
				ExpressionBuilderGroup real = new ExpressionBuilderGroup( group );

				// Add in items
				foreach( Constant constant in m_Builtins.Constants )
				{
					if( !constant.IsHidden && constant.Group == group )
					{
						real.Items.Add( new ExpressionBuilderItem( constant ) );
					}
				}

				category.Groups.Add( real );
			}

			return category;
		}

		private ExpressionBuilderCategory MakeFunctionsCategory()
		{
			// The groups are sorted by name before "<All>" is inserted at index 0, so "<All>"
			// stays first whatever the comparer makes of its name.
			ExpressionBuilderCategory category = new ExpressionBuilderCategory( "Functions" );

			// Insert function groups
			foreach( string group in m_Builtins.FunctionGroups )
			{
				// Create a group
				ExpressionBuilderGroup expressionGroup = new ExpressionBuilderGroup( group );

				// Add in items
				foreach( Function function in m_Builtins.Functions )
				{
					// A function appears only under the group whose name exactly matches its
					// Group.
					if( function.Group == group )
					{
						expressionGroup.Items.Add( new ExpressionBuilderItem( function ) );
					}
				}

				// Add in group
				category.Groups.Add( expressionGroup );
			}

			// Sort
			category.Groups.Sort( new ExpressionBuilderGroupComparerByName() );

			// Add an "All" group
			category.Groups.Insert( 0, new ExpressionBuilderGroup( SpecialAllBuilderGroupName ) );

			return category;
		}

		/// <summary>
		/// Makes one group per object type, named by its display name and holding only the
		/// properties that are visible in the inspector and not design-time only, sorted by name.
		/// </summary>
		private static ExpressionBuilderGroup LoadPropertiesGroup( ObjectMetaInfo objectMetaInfo )
		{
			ExpressionBuilderGroup group = new ExpressionBuilderGroup( objectMetaInfo.DisplayName );

			// Add in properties
			foreach( PropertyMetaInfo propertyInfo in objectMetaInfo.Properties )
			{
				if( propertyInfo.InspectorVisible && !propertyInfo.DesignTimeOnly )
				{
					group.Items.Add( new ExpressionBuilderItem( propertyInfo ) );
				}
			}

			// Sort
			group.Items.Sort( new ExpressionBuilderItemComparerByName() );

			return group;
		}

		private ExpressionBuilderCategory MakePropertiesCategory()
		{
			ExpressionBuilderCategory category = new ExpressionBuilderCategory( "Properties" );

			// Insert property groups
			foreach( ObjectMetaInfo type in ObjectMetaInfoRegistry.Types )
			{
				// Only browsable registry types get a group; the methods category below uses the
				// same filter.
				if( type.IsBrowsable )
				{
					category.Groups.Add( LoadPropertiesGroup( type ) );
				}
			}

			// Sort
			category.Groups.Sort( new ExpressionBuilderGroupComparerByName() );

			// Add an "All" group
			category.Groups.Insert( 0, new ExpressionBuilderGroup( SpecialAllBuilderGroupName ) );

			return category;
		}

		private ExpressionBuilderGroup LoadMethodsGroup( ObjectMetaInfo objectMetaInfo )
		{
			ExpressionBuilderGroup group = new ExpressionBuilderGroup( objectMetaInfo.DisplayName );

			// Add in methods
			foreach( MethodMetaInfo methodInfo in objectMetaInfo.Methods )
			{
				// Methods that carry NewlookObsoleteAttribute are left out; the remaining methods
				// are sorted by name.
				if( !methodInfo.Attributes.Any(attr => attr is NewlookObsoleteAttribute ) )
				{
					group.Items.Add( new ExpressionBuilderItem( methodInfo ) );
				}
			}

			// Sort
			group.Items.Sort( new ExpressionBuilderItemComparerByName() );

			return group;
		}

		private ExpressionBuilderCategory MakeMethodsCategory()
		{
			ExpressionBuilderCategory category = new ExpressionBuilderCategory( "Methods" );

			// Insert method groups
			foreach( ObjectMetaInfo type in ObjectMetaInfoRegistry.Types )
			{
				if( type.IsBrowsable )
				{
					category.Groups.Add( LoadMethodsGroup( type ) );
				}
			}

			// Sort
			category.Groups.Sort( new ExpressionBuilderGroupComparerByName() );

			// Add an "All" group
			category.Groups.Insert( 0, new ExpressionBuilderGroup( SpecialAllBuilderGroupName ) );

			return category;
		}

		private ExpressionBuilderCategory MakeOperatorsCategory()
		{
			// A fixed operator list that keeps the order written here, in four groups after
			// "<All>"; neither the groups nor the items are sorted.
			ExpressionBuilderCategory category = new ExpressionBuilderCategory( "Operators" );

			// Add in special "<All>" group
			ExpressionBuilderGroup special = new ExpressionBuilderGroup( SpecialAllBuilderGroupName );
			category.Groups.Add( special );

			// Add in Arithmetic operators
			ExpressionBuilderGroup group = new ExpressionBuilderGroup( "Arithmetic" );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "+" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "-" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "/" ) ) );
			// "\\" is the C# escape for a single backslash character.
			group.Items.Add( new ExpressionBuilderItem( new Operator( "\\" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "^" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Div" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Mod" ) ) );
			category.Groups.Add( group );

			// Add in Comparison operators
			group = new ExpressionBuilderGroup( "Comparison" );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "=" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "<" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( ">" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "<=" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( ">=" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "<>" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Like" ) ) );
			category.Groups.Add( group );

			// Add in Logical operators
			group = new ExpressionBuilderGroup( "Logical" );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "And" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Eqv" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Imp" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Or" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Xor" ) ) );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "Not" ) ) );
			category.Groups.Add( group );

			// Add in String operator
			group = new ExpressionBuilderGroup( "String" );
			group.Items.Add( new ExpressionBuilderItem( new Operator( "&" ) ) );
			category.Groups.Add( group );

			return category;
		}

		private ExpressionBuilderCategory MakeVariablesCategory()
		{
			// Only the "<All>" group is created, so selecting it merges zero groups and leaves the
			// item list empty.
			ExpressionBuilderCategory category = new ExpressionBuilderCategory( "Variables" );

			// Add in special "<All>" group
			ExpressionBuilderGroup special = new ExpressionBuilderGroup( SpecialAllBuilderGroupName );
			category.Groups.Add( special );

			return category;
		}

		/// <summary>
		/// Registered with an empty-string default and OnExpressionChanged as its change callback.
		/// </summary>
		public static DependencyProperty ExpressionProperty = DependencyProperty.Register( "Expression", typeof( string ), typeof( ExpressionBuilderDialog ), new FrameworkPropertyMetadata( "", OnExpressionChanged ) );
		private readonly IBuiltins m_Builtins;
		/// <summary>
		/// Group_SelectionChanged compares group names to this with ==, which is value equality for
		/// strings, so any group named "&lt;All&gt;" is shown as the merged view.
		/// </summary>
		private string SpecialAllBuilderGroupName = "<All>";
		private List<ExpressionBuilderCategory> m_Categories;
	}
}
