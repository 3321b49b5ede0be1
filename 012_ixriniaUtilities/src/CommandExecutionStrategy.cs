/*
 * Runs the binding's Command with its stored CommandParameter, and only when CanExecute allows it;
 * the parameter passed to Execute is ignored.
 */
using System;

namespace ixrinia.Utilities
{
public class CommandExecutionStrategy : IExecutionStrategy
{
public CommandBehaviorBinding Behavior
{
get;
set;
}
public void Execute(object parameter)
{
if(Behavior == null)
{
throw new InvalidOperationException("Behavior property cannot be null when executing a strategy");
}
// A false CanExecute skips the command without error.
if(Behavior.Command.CanExecute(Behavior.CommandParameter))
{
Behavior.Command.Execute(Behavior.CommandParameter);
}
}
}
}
