/*
 * Tests for event-to-command binding, view-name lookup and dispatcher exception handling that run
 * without the WPF presentation assemblies. A minimal DependencyObject raises an ordinary .NET
 * event, and CommandBehaviorBinding is hooked to it by event name. A counting ICommand records the
 * parameter it is asked about and how often it runs. The dispatcher test uses its own thread, so
 * it gets a separate Dispatcher.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using Xunit;

namespace ixrinia.Tests
{
    /// <summary>
    /// ixrinia.Utilities.UI parts that need no PresentationCore/PresentationFramework (Mono has
    /// WindowsBase only): the event-to-command binding and the view name rule.
    /// </summary>
    public class UtilitiesUITests
    {
        /// <summary>
        /// The event is bound by name through reflection, so the name passed to BindEvent must
        /// match this member.
        /// </summary>
        private sealed class Source : DependencyObject
        {
            public event EventHandler Fired;

            public void Fire() => Fired?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// CanExecute records the parameter it was given, Execute only counts calls, and
        /// CanExecuteChanged is never raised.
        /// </summary>
        private sealed class CountingCommand : ICommand
        {
            public bool Allowed { get; set; }
            public object LastParameter { get; private set; }
            public int Executed { get; private set; }

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter)
            {
                LastParameter = parameter;
                return Allowed;
            }

            public void Execute(object parameter) => Executed++;
        }

        [Fact]
        public void BoundEventRunsTheActionWithTheParameterUntilDisposed()
        {
            var source = new Source();
            object received = null;
            var binding = new CommandBehaviorBinding { Action = parameter => received = parameter, CommandParameter = "row 3" };

            // The handler is generated for the event's delegate type (EventHandlerGenerator).
            binding.BindEvent(source, nameof(Source.Fired));
            source.Fire();
            Assert.Equal("row 3", received);

            received = null;
            // Disposing unhooks the handler, so the next Fire leaves received null.
            binding.Dispose();
            source.Fire();
            Assert.Null(received);
        }

        [Fact]
        public void BoundCommandRunsOnlyWhenItCanExecuteItsParameter()
        {
            var source = new Source();
            var command = new CountingCommand();
            var binding = new CommandBehaviorBinding { Command = command, CommandParameter = 7 };
            binding.BindEvent(source, nameof(Source.Fired));

            // Allowed is still false, so nothing runs, but CanExecute was asked with the parameter
            // 7.
            source.Fire();
            Assert.Equal(0, command.Executed);
            Assert.Equal(7, command.LastParameter);

            command.Allowed = true;
            source.Fire();
            Assert.Equal(1, command.Executed);

            // An event name the source lacks makes BindEvent throw.
            Assert.Throws<InvalidOperationException>(() => new CommandBehaviorBinding().BindEvent(source, "NoSuchEvent"));
        }

        [Fact]
        public void ViewNameIsTheViewModelNameWithoutViewModel()
        {
            var name = new ViewInitializationService().GetViewName(typeof(Dialogs.ConfirmViewModel));
            // Only the prefix is checked: the namespace-qualified type name with "ViewModel"
            // removed, followed by the assembly name.
            Assert.StartsWith("ixrinia.Tests.Dialogs.Confirm, ixrinia.Tests,", name);
        }

        [Fact]
        public void BeginInvokeRaisesTheDelegatesExceptionOnTheDispatcherThread()
        {
            Exception thrown = null;
            var thread = new Thread(() =>
            {
                // CurrentDispatcher creates a new Dispatcher for this new thread.
                var dispatcher = new ApplicationDispatcher(Dispatcher.CurrentDispatcher);
                dispatcher.BeginInvoke(new Action(() => throw new InvalidOperationException("lost")));
                // The queued delegate runs during Yield, so its exception surfaces there.
                thrown = Record.Exception(() => dispatcher.Yield());
            });
            thread.Start();
            thread.Join();

            Assert.NotNull(thrown);
            // The check accepts the exception either wrapped or raised directly.
            Assert.Equal("lost", (thrown.InnerException ?? thrown).Message);
        }
    }

    namespace Dialogs
    {
        public class ConfirmViewModel
        {
        }
    }
}
