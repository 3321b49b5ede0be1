/*
 * Wraps a typed execute delegate and an optional predicate as a WPF ICommand. The explicit
 * interface methods cast the object parameter to T and forward to the typed CanExecute and
 * Execute. An executing flag disables the command while it runs, and state changes go out through
 * CommandManager's global requery.
 */
using System;
using System.Windows.Input;

namespace ixrinia.Utilities.UI
{
    public class DelegateCommand<T> : ICommand
    {
        #region Constructors

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            // Throws only when both delegates are null; a null predicate makes the typed
            // CanExecute return true.
            if (executeMethod == null && canExecuteMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod), "Execute Method cannot be null");
            }

            m_ExecuteMethod = executeMethod;
            m_CanExecuteMethod = canExecuteMethod;
        }

        #endregion

        #region ICommand

        /// <summary>
        /// Handlers attach to the WPF-wide RequerySuggested event, so they fire on any requery, not
        /// only on changes to this command.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        #region Methods

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #endregion " ICommand "

        #region Methods

        bool ICommand.CanExecute(object parameter)
        {
            // A null parameter is refused when T is a non-nullable value type, because unboxing
            // null into T would throw; with T = int and null, the result is false before the cast.
            return !m_IsExecuting && (parameter != null || default(T) == null) && CanExecute((T)parameter);
        }

        void ICommand.Execute(object parameter)  //calls execute on self
        {

            // The flag is set before the requery, so bound controls see the command as disabled
            // during the run; the finally block clears it and requeries even if Execute throws.
            m_IsExecuting = true;
            try
            {
                RaiseCanExecuteChanged();

                Execute((T)parameter);

               
            }
            finally
            {
                m_IsExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public bool CanExecute(T parameter)
        {
            var canExecuteHandler = m_CanExecuteMethod;
            return canExecuteHandler == null || canExecuteHandler(parameter);
        }

        public void Execute(T parameter)
        {
            var executeMethod = m_ExecuteMethod;
            executeMethod.Invoke(parameter);
        }

        #endregion " Methods "

        #region Fields

        private readonly Func<T, bool> m_CanExecuteMethod;

        private readonly Action<T> m_ExecuteMethod;

        private bool m_IsExecuting;

        #endregion " Fields "
    }
}
