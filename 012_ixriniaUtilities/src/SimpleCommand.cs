using System;
using System.Windows.Input;

namespace ixrinia.Utilities
{
/// <summary>
/// A simple command that use delegates for CanExcute and Execute.
/// </summary>
public class SimpleCommand : ICommand
{
public Predicate<Object> CanExecuteDelegate
{
get;
set;
}
public Action<Object> ExecuteDelegate
{
get;
set;
}
public bool CanExecute(object parameter)
{
if (CanExecuteDelegate != null)
return CanExecuteDelegate(parameter);
return true; // if there is no can execute default to true
}

/// <summary>
/// Forwarding to RequerySuggested lets WPF re-query CanExecute after input changes; that event
/// holds handlers weakly, so subscribers must keep their own reference.
/// </summary>
public event EventHandler CanExecuteChanged
{
add
{
CommandManager.RequerySuggested += value;
}

remove
{
CommandManager.RequerySuggested -= value;
}
}

public void Execute(object parameter)
{
if (ExecuteDelegate != null)
ExecuteDelegate(parameter);
}
}
}
