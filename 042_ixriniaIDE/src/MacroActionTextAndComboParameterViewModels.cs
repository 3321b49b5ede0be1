/*
 * View models that turn a macro action parameter's metadata into the values a text box or combo
 * box editor needs. The text variant derives scroll bar, wrapping, Enter handling and button
 * visibility from `Parameter.Info`, and the control type decides three of these. The combo variant
 * picks an item list from the parameter's constants group. It wraps that list once in a
 * `CollectionViewSource` and sorts it by a display path only when the group has one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Controls;

using ixrinia.Controls;
using ixrinia.Designer;
using ixrinia.Runtime;

namespace ixrinia.IDE {
    /// <summary>
    /// View Model for a text parameter.
    /// </summary>
    public class MacroActionTextParameterViewModel : MacroActionParameterViewModel {
        public MacroActionTextParameterViewModel(MacroActionViewModel action, ActionParameter parameter)
            : base(action, parameter) {
        }

        #region Properties
        /// <summary>
        /// A multiline entry always shows its vertical scroll bar (Visible, not Auto), even when
        /// the text fits. A single-line entry hides it.
        /// </summary>
        public ScrollBarVisibility VerticalScrollBarVisibility {
            get {
                if (!IsMultiline)
                    return ScrollBarVisibility.Hidden;
                return ScrollBarVisibility.Visible;
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so a row without a browse button gives that button's
        /// layout space back to the other controls.
        /// </summary>
        public Visibility BrowseButtonVisibility {
            get {
                if (!Parameter.Info.HasBrowseButton)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public Visibility ExpressionButtonVisibility {
            get {
                if (!Parameter.Info.HasExpressionBuilderButton)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        public TextWrapping TextWrapping {
            get {
                if (!IsMultiline)
                    return TextWrapping.NoWrap;
                return TextWrapping.Wrap;
            }
        }

        /// <summary>
        /// Enter inserts a line break only in multiline entries. In single-line entries the text
        /// box does not accept it as input.
        /// </summary>
        public bool AcceptsReturn {
            get {
                return IsMultiline;
            }
        }

        /// <summary>
        /// Any control type other than `MultiLineEntry` counts as single line, and the scroll bar,
        /// wrapping and `AcceptsReturn` properties all follow from it.
        /// </summary>
        public bool IsMultiline {
            get {
                return Parameter.Info.ControlType == ActionParameterControl.MultiLineEntry;
            }
        }
        #endregion
    }

    /// <summary>
    /// View Model for a combo box parameter.
    /// </summary>
    public class MacroActionComboParameterViewModel : MacroActionParameterViewModel {
        /// <summary>
        /// Built on the first read of `ItemSource` and kept after that. `Source` is assigned once,
        /// so a different list that `Constants` might return later is not picked up by this
        /// instance.
        /// </summary>
        private CollectionViewSource m_ItemSource;

        public MacroActionComboParameterViewModel(MacroActionViewModel action, ActionParameter parameter)
            : base(action, parameter) {
        }

        #region Properties

        public ICollectionView ItemSource {
            get {
                if (m_ItemSource == null) {
                    m_ItemSource = new CollectionViewSource();
                    m_ItemSource.Source = Constants;
                    // Sorting needs both the `IsSortedComboBox` flag and a non-empty
                    // `DisplayMemberPath`. For example, a sorted combo over a plain constants
                    // group keeps its source order, because its path is empty.
                    if (Parameter.Info.IsSortedComboBox) {
                        string path = DisplayMemberPath;
                        if (!string.IsNullOrEmpty(path))
                            m_ItemSource.SortDescriptions.Add(new SortDescription(path, ListSortDirection.Ascending));
                    } // end if
                } // end if
                return m_ItemSource.View;
            }
        }

        public string DisplayMemberPath {
            get {
                string group = Group;
                if (string.IsNullOrWhiteSpace(group))
                    return string.Empty;

                if (!group.StartsWith("ListOf"))
                    return string.Empty;

                switch (group) {
                    case "ListOfConnections":
                        return "Name";
                    case "ListOfMacros":
                        return "Name";
                    case "ListOfMacrosAndScript":
                        return "Name";
                    case "ListOfAddedForms":
                        return "ScreenID.Name";
                }
                return string.Empty;
            }
        }

        private string Group {
            get {
                return Parameter.Info.ConstantsGroup.TrimStart('@');
            }
        }


        /// <summary>
        /// Boolean parameters are checked first, so their group is never consulted. "Message Box
        /// Results" gives an empty list. The known list groups go to dedicated helpers, and the two
        /// label lists receive the parameter itself. Any other group, including an unrecognised
        /// "ListOf" name, falls through to `GetListOfConstants`.
        /// </summary>
        private IEnumerable Constants {
            get {
                if (Parameter.Info.IsBooleanType)
                    return MacroActionParameterListHelper.GetListOfBooleans();

                string group = Group;
                if (group == null || group == "Message Box Results")
                    return new List<object>();

                if (group.StartsWith("ListOf")) {
                    switch (group) {
                        case "ListOfConnections":
                            return MacroActionParameterListHelper.GetListOfConnections();
                        case "ListOfMacros":
                            return MacroActionParameterListHelper.GetListOfMacros();
                        case "ListOfMacroLabels":
                            return MacroActionParameterListHelper.GetListOfMacroLabels(Parameter);
                        case "ListOfResumeLabels":
                            return MacroActionParameterListHelper.GetListOfResumeLabels(Parameter);
                        case "ListOfAddedForms":
                            return MacroActionParameterListHelper.GetListOfAddedForms();
                        case "ListOfMacrosAndScript":
                            return MacroActionParameterListHelper.GetListOfMacrosAndScripts();
                    } // end switch
                } // end if

                return MacroActionParameterListHelper.GetListOfConstants(group);
            }
        }
        #endregion
    }
}
