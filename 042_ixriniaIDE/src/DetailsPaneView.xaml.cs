using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
  public partial class DetailsPaneView : DockPanel
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public DetailsPaneView()
    {
      // The commands the selected view model registers reach its sink (CommandSinkBinding.CommandSink in the XAML) through these.
      CommandBindings.AddRange(new[] { typeof(DeveloperCommands), typeof(DebuggerCommands), typeof(MacroEditorCommands), typeof(RulesCommands) }
        .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static)).Select(field => field.GetValue(null)).OfType<ICommand>()
        .Concat(new ICommand[] { ApplicationCommands.Print, ApplicationCommands.Help, ApplicationCommands.Cut, ApplicationCommands.Copy, ApplicationCommands.Paste, ApplicationCommands.SelectAll, ApplicationCommands.Undo, ApplicationCommands.Redo, ApplicationCommands.New, ApplicationCommands.Delete })
        .Select(command => new CommandSinkBinding { Command = command }).ToArray());
      this.InitializeComponent();
      // Preview handlers run on the tunnelling pass, so Save and SaveAs reach the active
      // document's sink before any child element can claim them.
      CommandManager.AddPreviewCanExecuteHandler(this, OnPreviewCanExecuteHandler);
      CommandManager.AddPreviewExecutedHandler(this, OnPreviewExecutedEvent);
    }

    /// <summary>
    /// Preview event handler for the CanExecute command routed event.
    /// </summary>
    void OnPreviewCanExecuteHandler(object sender, CanExecuteRoutedEventArgs e)
    {
      // Only Save and SaveAs are forwarded; every other command keeps its normal routing
      // untouched.
      if (this.IsCommand(e.Command, ApplicationCommands.Save))
        this.CanExecuteCommand(e, ApplicationCommands.Save);
      if (this.IsCommand(e.Command, ApplicationCommands.SaveAs))
        this.CanExecuteCommand(e, ApplicationCommands.SaveAs);
    }

    /// <summary>
    /// Preview event handler for the Execute command routed event.
    /// </summary>
    void OnPreviewExecutedEvent(object sender, ExecutedRoutedEventArgs e)
    {
      if (this.IsCommand(e.Command, ApplicationCommands.Save))
        this.ExecuteCommand(e, ApplicationCommands.Save);
      if (this.IsCommand(e.Command, ApplicationCommands.SaveAs))
        this.ExecuteCommand(e, ApplicationCommands.SaveAs);
    }

    /// <summary>
    /// Called by the OnPreviewCanExecute command event handler.
    /// </summary>
    void CanExecuteCommand(CanExecuteRoutedEventArgs e, ICommand command)
    {
      bool handled = false;
      // The sink reports whether it owns the command; Handled is set only if it does, so an
      // unowned command can still be answered elsewhere.
      if (CommandSink == null)
        return;
      e.CanExecute = CommandSink.CanExecuteCommand(command, e.Parameter, out handled);
      e.Handled = handled;
      // Routing is stopped even when the sink did not handle the command, so CanExecute is not
      // looked up further for Save and SaveAs.
      e.ContinueRouting = false;
    }

    /// <summary>
    /// Called by the OnPreviewExecute command event handler.
    /// </summary>
    void ExecuteCommand(ExecutedRoutedEventArgs e, ICommand command)
    {
      bool handled = false;
      if (CommandSink == null)
        return;
      CommandSink.ExecuteCommand(command, e.Parameter, out handled);
      e.Handled = handled;
    }

    /// <summary>
    /// Helper to get the CommandSink from an element.
    /// </summary>
    ICommandSink CommandSink
    {
      get
      {
        // Returns null when no sink is attached to this element, and CanExecuteCommand and
        // ExecuteCommand then leave the command to its normal routing.
        return GetValue(CommandSinkBinding.CommandSinkProperty) as ICommandSink;
      }
    }

    /// <summary>
    /// Helper to determine whether a command matches an event.
    /// </summary>
    bool IsCommand(ICommand eventCommand, RoutedUICommand expectedCommand)
    {
      // straight forward reference check
      if (eventCommand == expectedCommand)
        return true;

      // Different instances of command classes will still fail. Compare the names instead.
      RoutedUICommand routed = eventCommand as RoutedUICommand;
      if (routed == null)
        return false;

      // Matches a separate RoutedUICommand instance by owner and name, so only application
      // commands with the same Name count as Save or SaveAs.
      return (routed.OwnerType == typeof(ApplicationCommands) && routed.Name == expectedCommand.Name);
    }

    /// <summary>
    /// Opens the context menu of the switch button at the mouse position
    /// </summary>
    private void DetailsPane_SwitchClick( object sender, MouseEventArgs e )
    {
      var mainButton = (Button)sender;
      // AbsolutePoint with a zero-size rectangle opens the menu exactly at the mouse position on
      // screen rather than aligned to the button.
      mainButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.AbsolutePoint;
      mainButton.ContextMenu.PlacementRectangle = new Rect( PointToScreen( e.GetPosition( this ) ), new Size( 0, 0 ) ); //Describes the position of the menu.
      // The button stays the placement target, so the menu still belongs to the button's visual
      // tree for focus and command routing.
      mainButton.ContextMenu.PlacementTarget = mainButton;
      mainButton.ContextMenu.IsOpen = true;
    }
  }
}
