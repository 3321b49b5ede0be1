/*
 * Runs the binding's Action with the parameter passed in, without any CanExecute check.
 */
using System;

namespace ixrinia.Utilities
{
public class ActionExecutionStrategy : IExecutionStrategy
{
public CommandBehaviorBinding Behavior
{
get;
set;
}
public void Execute(object parameter)
{
Behavior.Action.Invoke(parameter);
}
}
}
