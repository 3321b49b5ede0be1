/*
 * Builds a dialog for composing an expression from ready-made pieces. The constructor builds a
 * tree of categories (constants, functions, properties, methods, operators and variables) once,
 * each holding named groups of items, and binds it to lbCategories. Picking a category selects the
 * first entry of lbGroups. Picking a group fills lbItems, and picking the special "<All>" group
 * merges every group of the selected category into one list with no repeated texts.
 * Double-clicking an item or pressing an operator button inserts text at the caret of
 * tbExpression, and OK closes the dialog with a true result.
 */
using ixrinia.Runtime;
using ixrinia.Objects;
using ixrinia.RuntimeClient;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ixrinia.IDE
{
    /// <summary>
    /// Interaction logic for ExpressionBuilderDialog.xaml
    /// </summary>
    public partial class ExpressionBuilderDialog : Window
    {
        /// <summary>
        /// Name of the group that stands for every item in its category. Group_SelectionChanged
        /// recognises it by plain string equality, so any group with this exact name is merged
        /// rather than shown on its own.
        /// </summary>
        private string SpecialAllBuilderGroupName = "<All>";

        public ExpressionBuilderDialog( IBuiltins builtins )
            : base()
        {
            // m_Builtins must be assigned before the ItemsSource line, because reading Categories
            // builds the whole tree from it. InitializeComponent must also run before that line so
            // that lbCategories and tbExpression exist.
            m_Builtins = builtins;
            InitializeComponent();
            lbCategories.ItemsSource = Categories;
            tbExpression.Focus();
        }

        //
        // Categories Property
        public List<ExpressionBuilderCategory> Categories
        {
            get
            {
                // The tree is built on first read and then cached, so later changes in the
                // builtins or the object registry do not reach this dialog instance.
                if (m_Categories == null)
                {
                    MakeCategoriesCollection();
                }

                return m_Categories;
            }
        }

        //
        // Expression Property
        public string Expression
        {
            get
            {
                return (string)GetValue(ExpressionProperty);
            }
            set
            {
                SetValue(ExpressionProperty, value);
            }
        }
        /// <summary>
        /// Registered with an empty string as its default value, so Expression reads as "" until
        /// something sets it.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty =
            DependencyProperty.Register("Expression", typeof(string), typeof(ExpressionBuilderDialog),
                new FrameworkPropertyMetadata("", new PropertyChangedCallback(OnExpressionChanged)));

        private static void OnExpressionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog closes the window and makes
        /// ShowDialog return true.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// One handler is shared by the operator buttons and picks its text by comparing sender
        /// with each button field, so a button wired here but absent from the chain inserts
        /// nothing. Operators get a space on each side to keep them apart from the operands next to
        /// them, while parentheses are inserted bare.
        /// </summary>
        private void AddText_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnPlus)
            {
                InsertExpressionText( " + " );
            }
            else if (sender == btnMinus)
            {
                InsertExpressionText( " - " );
            }
            else if (sender == btnMultiply)
            {
                InsertExpressionText( " * " );
            }
            else if (sender == btnDivide)
            {
                InsertExpressionText( " / " );
            }
            else if (sender == btnConcat)
            {
                InsertExpressionText( " & " );
            }
            else if (sender == btnEquals)
            {
                InsertExpressionText( " = " );
            }
            else if (sender == btnGreaterThan)
            {
                InsertExpressionText( " > " );
            }
            else if (sender == btnLessThan)
            {
                InsertExpressionText( " < " );
            }
            else if (sender == btnNotEquals)
            {
                InsertExpressionText( " <> " );
            }
            else if (sender == btnAnd)
            {
                InsertExpressionText( " And " );
            }
            else if (sender == btnOr)
            {
                InsertExpressionText( " Or " );
            }
            else if (sender == btnNot)
            {
                InsertExpressionText( " Not " );
            }
            else if (sender == btnLike)
            {
                InsertExpressionText(" Like ");
            }
            else if (sender == btnLeftParen)
            {
                InsertExpressionText("(");
            }
            else if (sender == btnRightParen)
            {
                InsertExpressionText(")");
            }
        }

        /// <summary>
        /// Selects the first entry that lbGroups now shows. Setting SelectedItem raises
        /// Group_SelectionChanged when the selection changes, and that handler fills lbItems. If
        /// lbGroups is empty, nothing is selected and lbItems keeps its previous source.
        /// </summary>
        private void Category_SelectionChanged( object sender, SelectionChangedEventArgs e)
        {
            if (lbGroups.Items.Count > 0)
            {
                object selectionItem = lbGroups.Items.GetItemAt(0);
                lbGroups.ScrollIntoView(selectionItem);
                lbGroups.SelectedItem = selectionItem;
            }
        }

        private void Group_SelectionChanged( object sender, SelectionChangedEventArgs e)
        {
            // A plain deselection raises this event with no added items, and returning here leaves
            // lbItems as it is.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            ExpressionBuilderGroup group = e.AddedItems[0] as ExpressionBuilderGroup;
            // An ordinary group shows its own items directly, while the special group triggers a
            // merge over the whole selected category.
            if (group.Group != SpecialAllBuilderGroupName)
            {
                lbItems.ItemsSource = group.Items;
            }
            else
            {
                ExpressionBuilderCategory category = lbCategories.SelectedItem as ExpressionBuilderCategory;
                List<ExpressionBuilderItem> itemCollection = new List<ExpressionBuilderItem>();
                // Walks the groups in list order, including the special group itself, and the
                // first item with a given Text wins. If groups A and B both hold an item with Text
                // "Len", only A's item is kept. The inner scan makes the merge quadratic in the
                // number of items.
                foreach (ExpressionBuilderGroup igroup in category.Groups)
                {
                    foreach (ExpressionBuilderItem item in igroup.Items)
                    {
                        bool itemAlreadyInCollection = false;
                        string itemName = item.Text;
                        foreach (ExpressionBuilderItem existingItem in itemCollection)
                        {
                            if (existingItem.Text == itemName)
                            {
                                itemAlreadyInCollection = true;
                                break;
                            }
                        }
                        if (!itemAlreadyInCollection)
                        {
                            itemCollection.Add(item);
                        }
                    }
                }

                // The merged list is sorted so that it does not follow group order.
                itemCollection.Sort( new ExpressionBuilderItemComparerByName());

                lbItems.ItemsSource = itemCollection;
            }

            // Preselects the first item and scrolls it into view; an empty list leaves nothing
            // selected.
            if (lbItems.Items.Count > 0)
            {
                object selectionItem = lbItems.Items.GetItemAt(0);
                lbItems.ScrollIntoView(selectionItem);
                lbItems.SelectedItem = selectionItem;
            }
        }

        private void Item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on the scroll bar's chrome also reach this handler, and they are
            // ignored so that clicking the scroll bar does not insert the selected item.
            if (e.OriginalSource is Microsoft.Windows.Themes.ScrollChrome)
            {
                return;
            }

            // Uses the current selection rather than the element that was clicked. When nothing is
            // selected, the double-click does nothing.
            if (lbItems.SelectedValue != null)
            {
                ExpressionBuilderItem item = (ExpressionBuilderItem)lbItems.SelectedValue;
                InsertExpressionText(item.Text);
            }
        }

        /// <summary>
        /// Replaces the current selection of tbExpression with text and leaves the caret just after
        /// it. For example, with the caret at 5 and nothing selected, inserting " + " (3
        /// characters) leaves the caret at 8. With characters 2 to 4 selected, they are replaced
        /// and the caret ends at 2 + 3 = 5.
        /// </summary>
        private void InsertExpressionText(string text)
        {
            // BeginChange and EndChange wrap these steps in one change block, so the insertion
            // counts as a single undo unit.
            tbExpression.BeginChange();
            // SelectionStart is read before the replacement, because assigning SelectedText
            // changes the selection.
            int selectionIndex = tbExpression.SelectionStart;
            tbExpression.SelectedText = text;
            tbExpression.SelectionStart = selectionIndex + text.Length;
            tbExpression.SelectionLength = 0;
            tbExpression.EndChange();
        }

        /// <summary>
        /// Adds the result of each category builder, then sorts with
        /// ExpressionBuilderCategoryComparerByName, so the final order comes from that comparer
        /// rather than from the order of these calls.
        /// </summary>
        private void MakeCategoriesCollection()
        {
            m_Categories = new List<ExpressionBuilderCategory>();
            m_Categories.Add(MakeConstantsCategory());
            m_Categories.Add(MakeFunctionsCategory());
            m_Categories.Add(MakePropertiesCategory());
            m_Categories.Add(MakeMethodsCategory());
            m_Categories.Add(MakeOperatorsCategory());
            m_Categories.Add(MakeVariablesCategory());

            m_Categories.Sort(new ExpressionBuilderCategoryComparerByName());
        }

        /// <summary>
        /// The special group goes first, and the named groups follow the order of ConstantGroups
        /// without sorting. Each group scans the whole Constants list, so a constant whose Group
        /// matches no entry in ConstantGroups appears in no group.
        /// </summary>
        private ExpressionBuilderCategory MakeConstantsCategory()
        {
            ExpressionBuilderCategory constants = new ExpressionBuilderCategory("Constants");
            ExpressionBuilderGroup allConstantsGroup = new ExpressionBuilderGroup(SpecialAllBuilderGroupName);
            constants.Groups.Add(allConstantsGroup);

            foreach (string group in m_Builtins.ConstantGroups)
            {
                ExpressionBuilderGroup constantGroup = new ExpressionBuilderGroup(group);
                foreach (Constant constant in m_Builtins.Constants)
                {
                    if (constant.Group == group)
                    {
                        constantGroup.Items.Add(new ExpressionBuilderItem(constant));
                    }
                }
                constants.Groups.Add(constantGroup);
            }

            return constants;
        }

        /// <summary>
        /// Works like the constants builder, except that the named groups are sorted first. The
        /// special group is inserted at index 0 afterwards, so it stays first whatever the comparer
        /// would do with its name.
        /// </summary>
        private ExpressionBuilderCategory MakeFunctionsCategory()
        {
            ExpressionBuilderCategory functions = new ExpressionBuilderCategory("Functions");
            foreach (string group in m_Builtins.FunctionGroups)
            {
                ExpressionBuilderGroup functionGroup = new ExpressionBuilderGroup(group);
                foreach (Function builtinFunction in m_Builtins.Functions)
                {
                    if (builtinFunction.Group == group)
                    {
                        functionGroup.Items.Add(new ExpressionBuilderItem(builtinFunction));
                    }
                }
                functions.Groups.Add(functionGroup);
            }

            functions.Groups.Sort(new ExpressionBuilderGroupComparerByName());
            functions.Groups.Insert(0, new ExpressionBuilderGroup(SpecialAllBuilderGroupName));

            return functions;
        }

        /// <summary>
        /// Names the group after the type's DisplayName and keeps only properties that are
        /// browsable and not design-time-only, then sorts the items.
        /// </summary>
        private static ExpressionBuilderGroup LoadPropertiesGroup(ObjectMetaInfo objectMetaInfo)
        {
            ExpressionBuilderGroup propertiesGroup = new ExpressionBuilderGroup(objectMetaInfo.DisplayName);
            foreach (PropertyMetaInfo prop in objectMetaInfo.Properties)
            {
                if (prop.IsBrowsable && !prop.DesignTimeOnly)
                {
                    propertiesGroup.Items.Add(new ExpressionBuilderItem(prop));
                }
            }

            propertiesGroup.Items.Sort(new ExpressionBuilderItemComparerByName());

            return propertiesGroup;
        }

        /// <summary>
        /// Skips types whose metadata is not browsable and makes one group for each remaining type.
        /// The groups are sorted, and the special group is inserted in front afterwards.
        /// </summary>
        private ExpressionBuilderCategory MakePropertiesCategory()
        {
            ExpressionBuilderCategory properties = new ExpressionBuilderCategory("Properties");
            foreach (ObjectMetaInfo objectMetaInfo in ObjectMetaInfoRegistry.Types)
            {
                if (objectMetaInfo.IsBrowsable)
                {
                    properties.Groups.Add(LoadPropertiesGroup(objectMetaInfo));
                }
            }
            properties.Groups.Sort(new ExpressionBuilderGroupComparerByName());
            properties.Groups.Insert(0, new ExpressionBuilderGroup(SpecialAllBuilderGroupName));

            return properties;
        }

        /// <summary>
        /// Unlike LoadPropertiesGroup, this lists every method of the type with no browsable or
        /// design-time filter.
        /// </summary>
        private ExpressionBuilderGroup LoadMethodsGroup(ObjectMetaInfo objectMetaInfo)
        {
            ExpressionBuilderGroup methodGroup = new ExpressionBuilderGroup(objectMetaInfo.DisplayName);
            foreach (MethodMetaInfo method in objectMetaInfo.Methods)
            {
                methodGroup.Items.Add(new ExpressionBuilderItem(method));
            }

            methodGroup.Items.Sort(new ExpressionBuilderItemComparerByName());

            return methodGroup;
        }

        private ExpressionBuilderCategory MakeMethodsCategory()
        {
            ExpressionBuilderCategory methods = new ExpressionBuilderCategory("Methods");
            foreach (ObjectMetaInfo objectMetaInfo in ObjectMetaInfoRegistry.Types)
            {
                if (objectMetaInfo.IsBrowsable)
                {
                    methods.Groups.Add(LoadMethodsGroup(objectMetaInfo));
                }
            }
            methods.Groups.Sort(new ExpressionBuilderGroupComparerByName());
            methods.Groups.Insert(0, new ExpressionBuilderGroup(SpecialAllBuilderGroupName));

            return methods;
        }

        /// <summary>
        /// Builds fixed operator lists in four unsorted groups, placed after the special group.
        /// Each item wraps an Operator made from a literal token.
        /// </summary>
        private ExpressionBuilderCategory MakeOperatorsCategory()
        {
            ExpressionBuilderCategory operators = new ExpressionBuilderCategory("Operators");
            ExpressionBuilderGroup allOperatorGroup = new ExpressionBuilderGroup(SpecialAllBuilderGroupName);
            operators.Groups.Add(allOperatorGroup);

            ExpressionBuilderGroup operatorGroup;

            operatorGroup = new ExpressionBuilderGroup("Arithmetic");
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("+")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("-")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("/")));
            // The C# literal "\\" is a single backslash character.
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("\\")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("^")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Div")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Mod")));
            operators.Groups.Add(operatorGroup);

            operatorGroup = new ExpressionBuilderGroup("Comparison");
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("=")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("<")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator(">")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("<=")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator(">=")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("<>")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Like")));
            operators.Groups.Add(operatorGroup);

            operatorGroup = new ExpressionBuilderGroup("Logical");
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("And")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Eqv")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Imp")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Or")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Xor")));
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("Not")));
            operators.Groups.Add(operatorGroup);

            operatorGroup = new ExpressionBuilderGroup("String");
            operatorGroup.Items.Add(new ExpressionBuilderItem(new Operator("&")));
            operators.Groups.Add(operatorGroup);

            return operators;
        }

        /// <summary>
        /// Holds only the special group, and no code here adds items to it, so the merge in
        /// Group_SelectionChanged has only that group's items to draw on.
        /// </summary>
        private ExpressionBuilderCategory MakeVariablesCategory()
        {
            ExpressionBuilderCategory variables = new ExpressionBuilderCategory("Variables");
            ExpressionBuilderGroup allVariablesGroup = new ExpressionBuilderGroup(SpecialAllBuilderGroupName);
            variables.Groups.Add(allVariablesGroup);

            return variables;
        }

        /// <summary>
        /// Supplies the constants and functions, and is read when Categories is first built.
        /// </summary>
        private readonly IBuiltins m_Builtins;
        /// <summary>
        /// Stays null until Categories is first read.
        /// </summary>
        private List<ExpressionBuilderCategory> m_Categories;
    }
}
