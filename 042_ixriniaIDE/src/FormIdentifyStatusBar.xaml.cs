/*
 * A status bar that decides whether a show-hint command can run and runs it. The can-execute
 * handler allows the command only while the shared hint assistant has a hint available, and the
 * execute handler asks that assistant to show it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ixrinia.ApplicationContext;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Fields.Interfaces;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities.UI;
using CommandBinding = System.Windows.Input.CommandBinding;


namespace ixrinia.IDE
{
  /// <summary>
  /// Interaction logic for FormIdentifyStatusBar.xaml
  /// </summary>
  public partial class FormIdentifyStatusBar : StatusBar
  {
    #region Properties
    /// <summary>
    /// Reads HintAssistant.Current on every access instead of caching it, so both handlers use
    /// whichever assistant is current when they run.
    /// </summary>
    private HintAssistant HintAssistant
    {
      get { return HintAssistant.Current; }
    }
    #endregion Properties

    #region Constructor
    public FormIdentifyStatusBar()
    {
      InitializeComponent();
    }
    #endregion Constructor

    #region Methods

    #region CommandHandlers
    private void CanShowLastHint(object sender, 
      CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = HintAssistant.IsHintAvailable;
      // Marking the query handled stops it from routing on to other handlers.
      e.Handled = true;
    }

    private void DoShowLastHint(object sender, ExecutedRoutedEventArgs e)
    {
      HintAssistant.ShowAvailableHint();
    }
    #endregion
    #endregion Methods
  }
}
