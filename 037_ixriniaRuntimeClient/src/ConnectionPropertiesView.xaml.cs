/*
 * Code-behind for a WPF connection properties view, plus two small view models for its FTP list
 * entries. The constructor binds four command properties to same-named properties of the
 * DataContext. The first Loaded event fills the locale, format, NLV and code page combo boxes from
 * shared lists and only then hooks locale selection, so that a locale the user picks copies its
 * defaults into the view model. Browse buttons store relative file paths, and the remove buttons
 * ask for confirmation before running the bound command and reselecting a neighbouring row.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Communications;
using ixrinia.Controls;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Encoding = System.Text.Encoding;
using MessageBox = System.Windows.MessageBox;
using ListBox = System.Windows.Controls.ListBox;
using Action = System.Action;

namespace ixrinia.RuntimeClient
{
    public partial class ConnectionPropertiesView
    {
        /// <summary>
        /// Each command property is set through a binding to the DataContext rather than directly,
        /// so it stays null until the DataContext supplies a command of that name.
        /// </summary>
        public static readonly DependencyProperty AddFtpListFormatCommandProperty =
            DependencyProperty.Register("AddFtpListFormatCommand", typeof(ICommand), typeof(ConnectionPropertiesView));
        public static readonly DependencyProperty RemoveFtpListFormatCommandProperty =
            DependencyProperty.Register("RemoveFtpListFormatCommand", typeof(ICommand), typeof(ConnectionPropertiesView));

        public static readonly DependencyProperty AddFtpLibraryCommandProperty =
            DependencyProperty.Register("AddFtpLibraryCommand", typeof(ICommand), typeof(ConnectionPropertiesView));
        public static readonly DependencyProperty RemoveFtpLibraryCommandProperty =
            DependencyProperty.Register("RemoveFtpLibraryCommand", typeof(ICommand), typeof(ConnectionPropertiesView));

        /// <summary>
        /// Read by the list-format add button handler, which skips execution while the value is
        /// null.
        /// </summary>
        public ICommand AddFtpListFormatCommand
        {
            get => (ICommand)GetValue(AddFtpListFormatCommandProperty);
            set => SetValue(AddFtpListFormatCommandProperty, value);
        }

        public ICommand RemoveFtpListFormatCommand
        {
            get => (ICommand)GetValue(RemoveFtpListFormatCommandProperty);
            set => SetValue(RemoveFtpListFormatCommandProperty, value);
        }

        public ICommand AddFtpLibraryCommand
        {
            get => (ICommand)GetValue(AddFtpLibraryCommandProperty);
            set => SetValue(AddFtpLibraryCommandProperty, value);
        }

        public ICommand RemoveFtpLibraryCommand
        {
            get => (ICommand)GetValue(RemoveFtpLibraryCommandProperty);
            set => SetValue(RemoveFtpLibraryCommandProperty, value);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Locale list singleton does not need to be disposed")]
        public ConnectionPropertiesView()
        {
            InitializeComponent();

            // Subscribed before any DataContext arrives so the first assignment is also seen.
            DataContextChanged += OnDataContextChanged;
            // The FTP list buttons run the view model's commands through these properties.
            SetBinding(AddFtpListFormatCommandProperty, nameof(AddFtpListFormatCommand));
            SetBinding(RemoveFtpListFormatCommandProperty, nameof(RemoveFtpListFormatCommand));
            SetBinding(AddFtpLibraryCommandProperty, nameof(AddFtpLibraryCommand));
            SetBinding(RemoveFtpLibraryCommandProperty, nameof(RemoveFtpLibraryCommand));

            // A default SortDescription has no property name and ascending direction, so the date
            // format entries are sorted on the items themselves.
            cbDateFormat.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription());
        }

        /// <summary>
        /// Only expands the TCP/IP section and never collapses it, so a later non-licence
        /// DataContext leaves the expander as it was.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // For the licence connection, open the TCP/IP section
            if (DataContext is ConnectionPropertiesViewModel { IsLicenseConnection: true })
            {
                expanderTcpip.IsExpanded = true;
            }
        }

        public void ConnectionPropertiesView_Loaded(object sender, RoutedEventArgs e)
        {
            // The exact type comparison means a subclass instance as sender also returns here.
            if (sender.GetType() != typeof (ConnectionPropertiesView))
                return;

            //Ignore repeat loads
            if (cbLocales.ItemsSource != null)
                return;

            var locales = LocaleList.Instance();

            cbLocales.ItemsSource = locales.Locales;
            // The filter applies to the view created from the ItemsSource just assigned, so it
            // must follow that assignment.
            cbLocales.Items.Filter = LocaleFilterCallback;
            cbCalendar.ItemsSource = locales.Calendars;
            cbDateFormat.ItemsSource = locales.DateFormats;
            cbNumericFormat.ItemsSource = locales.NumericFormats;
            cbDecimalSymbol.ItemsSource = locales.DecimalSymbols;
            cbCurrencySymbol.ItemsSource = locales.CurrencySymbols;
            cbThousandsSymbol.ItemsSource = locales.ThousandsSymbols;
            cbNegativeSymbol.ItemsSource = locales.NegativeSymbols;

            NlvList nlvList = NlvList.Instance;
            cbNLVs.ItemsSource = nlvList.Nlvs;

            cbCodepages.ItemsSource = CodePageList.CodePages;

            // Attached only after all lists are assigned, so filling the combo boxes cannot run
            // the handler.
            cbLocales.SelectionChanged += OnLocaleSelectionChanged;
        }

        /// <summary>
        /// Keeps only Locale items and rejects aggregate entries. For example, "All Locales" and
        /// "English (All)" are hidden, while "English (United States)" stays.
        /// </summary>
        private bool LocaleFilterCallback(object obj)
        {
            if (!(obj is Locale locale))
                return false;

            if (locale.DisplayName.Equals("All Locales") || locale.DisplayName.Contains("(All)"))
                return false;

            return true;
        }

        /// <summary>
        /// Clicking Cancel leaves the view model untouched. The event is marked handled either way.
        /// </summary>
        private void PrinterDefinitionFileBrowse_Clicked(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonFileDialog(FileDialogAction.Open)
            {
                Title = "Browsing for printer definition file"
            };

            dialog.Filters.Add(new CommonFileDialog.FileFilter("PDF Files (*.pdf)", "*.pdf"));
            dialog.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));

            dialog.DefaultExtension = "*.txt";
            if (dialog.ShowOpenDialog(Window.GetWindow(this)))
            {
                if (DataContext is ConnectionPropertiesViewModel viewModel)
                {
                    // The chosen absolute path is converted by DataPathResolver before storing,
                    // and nothing is stored without a ConnectionPropertiesViewModel DataContext.
                    viewModel.PrinterDefinitionFileName = DataPathResolver.AbsoluteToRelative(dialog.FileName);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Same flow as the printer definition browse, with a Text filter first and the result
        /// stored in PrinterFileName.
        /// </summary>
        private void PrintToFileBrowse_Clicked(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonFileDialog(FileDialogAction.Open)
            {
                Title = "Browsing for print to file"
            };

            dialog.Filters.Add(new CommonFileDialog.FileFilter("Text Files (*.txt)", "*.txt"));
            dialog.Filters.Add(new CommonFileDialog.FileFilter("PDF Files (*.pdf)", "*.pdf"));
            dialog.Filters.Add(new CommonFileDialog.FileFilter("All Files (*.*)", "*.*"));

            dialog.DefaultExtension = "*.txt";
            if (dialog.ShowOpenDialog(Window.GetWindow(this)))
            {
                if (DataContext is ConnectionPropertiesViewModel viewModel)
                {
                    viewModel.PrinterFileName = DataPathResolver.AbsoluteToRelative(dialog.FileName);
                }
            }

            e.Handled = true;
        }

        private void OnListFormatAddClicked(object sender, RoutedEventArgs e)
        {
            AddFtpListFormatCommand?.Execute(null);
        }

        /// <summary>
        /// Does nothing when no FtpListFormatViewModel row is selected.
        /// </summary>
        private void OnListFormatRemoveClicked(object sender, RoutedEventArgs e)
        {
            if (lvFtpListFormats.SelectedItem is FtpListFormatViewModel selectedItem)
            {
                // No is the default button, so pressing Enter at the prompt keeps the item. The
                // prompt names the entry by its FtpFolder.
                if (MessageBox.Show(string.Format(UIStrings.ConfirmDeleteItem, selectedItem.FtpFolder), UIStrings.ConfirmDelete, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;

                // The index is captured before the command runs because removal can change or
                // clear the selection.
                var index = lvFtpListFormats.SelectedIndex;
                RemoveFtpListFormatCommand?.Execute(selectedItem);

                // Clamps the old index to the shortened list. With three rows and row 2 removed,
                // the count becomes 2 and row 1 is selected; removing row 0 of three selects the
                // new row 0.
                if (index >= lvFtpListFormats.Items.Count)
                    index = lvFtpListFormats.Items.Count - 1;

                // If the list is now empty the index is -1 and the selection is left alone.
                if(index >= 0)
                    lvFtpListFormats.SelectedIndex = index;
            }
        }

        private void OnLibraryListAddClicked(object sender, RoutedEventArgs e)
        {
            AddFtpLibraryCommand?.Execute(null);
        }

        /// <summary>
        /// Mirrors list-format removal, naming the entry by its Library value in the prompt.
        /// </summary>
        private void OnLibraryListRemoveClicked(object sender, RoutedEventArgs e)
        {
            if (lvFtpLibraryList.SelectedItem is FtpLibraryViewModel selectedItem)
            {
                if (MessageBox.Show(string.Format(UIStrings.ConfirmDeleteItem, selectedItem.Library), UIStrings.ConfirmDelete, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;

                var index = lvFtpLibraryList.SelectedIndex;
                RemoveFtpLibraryCommand?.Execute(selectedItem);

                if (index >= lvFtpLibraryList.Items.Count)
                    index = lvFtpLibraryList.Items.Count - 1;

                if (index >= 0)
                    lvFtpLibraryList.SelectedIndex = index;
            }
        }

        /// <summary>
        /// The cast throws if the selected item is a non-null object that is not a Locale.
        /// </summary>
        public void OnLocaleSelectionChanged(object sender, RoutedEventArgs e)
        {
            var newLocale = (Locale)cbLocales.SelectedItem;
            if (newLocale == null)
                return;

            var viewModel = DataContext as ConnectionPropertiesViewModel;
            if (viewModel == null)
                return;

            //Need to make sure one of the comboboxes has focus, otherwise this will be
            //called when the NLV items are populated, which will override the NLV user settings
            if (cbLocales.IsDropDownOpen || cbLocales.IsFocused)
            {
                // Every locale default is pushed at once, overwriting any NLV, code page, calendar
                // and symbol settings the user made earlier.
                viewModel.NLV = newLocale.DefaultNlv;
                viewModel.HostCodePage = newLocale.DefaultCodepage;
                viewModel.Calendar = newLocale.DefaultCalendar;
                viewModel.DateFormat = newLocale.DefaultDateFormat;
                viewModel.NumericFormat = newLocale.DefaultNumericFormat;
                viewModel.DecimalSymbol = newLocale.DefaultDecimalSymbol;
                viewModel.NegativeSymbol = newLocale.DefaultNegativeSymbol;
                viewModel.ThousandsSymbol = newLocale.DefaultThousandsSymbol;
                viewModel.CurrencySymbol = newLocale.DefaultCurrencySymbol;
            }
        }
    }

    /// <summary>
    /// Wraps an FtpListFormat for list binding. Getters read straight from the model, and setters
    /// pass a selector for the model property, the new value and ChangedCallback to SetProperty.
    /// </summary>
    public class FtpListFormatViewModel : ObservableObject<FtpListFormat>
    {
        /// <summary>
        /// Supplied by the owner at construction, so an edit to any property can report back to it.
        /// </summary>
        private Action ChangedCallback { get; }

        /// <summary>
        /// Republishes the base Model through a public property on this type.
        /// </summary>
        public FtpListFormat Model => base.Model;

        public FtpListFormatViewModel(FtpListFormat listFormat, Action changedCallback)
            : base(listFormat)
        {
            this.ChangedCallback = changedCallback;
        }

        public string FtpFolder
        {
            get => Model.FtpFolder;
            // The same callback is passed for both editable properties, so the owner gets no
            // indication of which one changed.
            set => SetProperty(x => x.FtpFolder, value, ChangedCallback);
        }

        public FtpFormatReturnType FtpListFormatType
        {
            get => Model.FtpListFormatType;
            set => SetProperty(x => x.FtpListFormatType, value, ChangedCallback);
        }
    }


    /// <summary>
    /// Same pattern as FtpListFormatViewModel, for a single library name.
    /// </summary>
    public class FtpLibraryViewModel : ObservableObject<FtpLibrary>
    {
        private Action ChangedCallback { get; }

        public FtpLibrary Model => base.Model;

        public FtpLibraryViewModel(FtpLibrary library, Action changedCallback)
            : base(library)
        {
            this.ChangedCallback = changedCallback;
        }

        public string Library
        {
            get => Model.Library;
            // Routed through SetProperty with ChangedCallback, like the list-format setters.
            set => SetProperty(x => x.Library, value, ChangedCallback);
        }
    }
}
