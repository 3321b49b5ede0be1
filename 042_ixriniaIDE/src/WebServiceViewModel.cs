/*
 * Edits one WebService item for the IDE: its name, script, function, return type and ordered
 * argument list. A selected-argument index drives the commands that add, delete and reorder
 * arguments. Each command hands the list change to the model and then moves the selection to where
 * the affected argument ended up. The index is -1 when nothing is selected, which disables the
 * commands that need a selection.
 */
using System.Collections.Generic;
using System.Linq;
using ixrinia.RuntimeClient;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    public class WebServiceViewModel : DbItemViewModel<WebService>
    {
        public WebService WebService
        {
            get { return RepositoryItem; }
        }

        /// <summary>
        /// True for TransactionWebService items, which the collection view uses to block the
        /// properties view, duplication and deletion.
        /// </summary>
        public bool IsTransaction
        {
            get { return WebService is TransactionWebService; }
        }

        public string Type
        {
            get { return WebService.Type; }
        }

        public string Name
        {
            get { return WebService.Name; }
            set { WebService.Name = value; }
        }

        public string Script
        {
            get { return WebService.Script; }
            set { WebService.Script = value; }
        }

        public string Function
        {
            get { return WebService.Function; }
            set { WebService.Function = value; }
        }

        public string ReturnType
        {
            get { return WebService.ReturnType; }
            set { WebService.ReturnType = value; }
        }

        public bool ReverseParameterOrder
        {
            get { return WebService.ReverseParameterOrder; }
            set { WebService.ReverseParameterOrder = value; }
        }

        public IEnumerable<WebService.Argument> Arguments
        {
            get { return WebService.Arguments; }
        }

        public IEnumerable<string> ValidReturnTypes
        {
            get { return WebService.ValidReturnTypes; }
        }

        /// <summary>
        /// -1 means that no argument is selected.
        /// </summary>
        private int m_SelectedParameterIndex = -1;
        public int SelectedParameterIndex
        {
            get { return m_SelectedParameterIndex; }
            set
            {
                SetProperty(ref m_SelectedParameterIndex, value, "SelectedParameterIndex");
            }
        }

        private IRepository Repository { get; set; }

        /// <summary>
        /// Rebuilt on each read from the repository's runnables, keeping only IScript ones sorted
        /// by name.
        /// </summary>
        public IEnumerable<IRunnable> Scripts
        {
            get
            {
                return Repository.RunnableManager.Runnables
                    .Where(runnable => runnable is IScript)
                    .OrderBy(i => i.Name);
            }
        }

        public DelegateCommand NewParameterCommand { get; private set; }
        public DelegateCommand DuplicateParameterCommand { get; private set; }
        public DelegateCommand DeleteParameterCommand { get; private set; }
        public DelegateCommand MoveToTopCommand { get; private set; }
        public DelegateCommand MoveUpCommand { get; private set; }
        public DelegateCommand MoveDownCommand { get; private set; }
        public DelegateCommand MoveToBottomCommand { get; private set; }
        public DelegateCommand ReverseParametersCommand { get; private set; }

        public WebServiceViewModel(IRepository repository, WebService webService)
            : base(webService)
        {
            Repository = repository;

            NewParameterCommand = new DelegateCommand(arg => OnNewClicked());
            DeleteParameterCommand = new DelegateCommand(arg => OnDeleteClicked(),
                                                         arg => SelectedParameterIndex >= 0);

            MoveToTopCommand = new DelegateCommand(arg => OnTopClicked(),
                                                   arg => SelectedParameterIndex >= 0);
            MoveUpCommand = new DelegateCommand(arg => OnUpClicked(),
                                                arg => SelectedParameterIndex >= 0);
            MoveDownCommand = new DelegateCommand(arg => OnDownClicked(),
                                                  arg => SelectedParameterIndex >= 0);
            MoveToBottomCommand = new DelegateCommand(arg => OnBottomClicked(),
                                                      arg => SelectedParameterIndex >= 0);
            ReverseParametersCommand = new DelegateCommand(arg => OnReverseParameterOrderClicked());

            // Preselects the first argument, so the selection-dependent commands start enabled
            // whenever any argument exists.
            if (webService.Arguments.Count > 0)
                SelectedParameterIndex = 0;
        }

        private void OnNewClicked()
        {
            WebService.AddArgument();
            SelectedParameterIndex = WebService.Arguments.Count - 1;
        }

        /// <summary>
        /// After removal, the same index points at the next argument, so the selection moves
        /// forward; past the end it falls back to the last argument. With five arguments, deleting
        /// index 1 keeps index 1 and deleting index 4 selects 3. Deleting the only argument gives
        /// -1.
        /// </summary>
        private void OnDeleteClicked()
        {
            if (SelectedParameterIndex < 0)
                return;

            int selectedParameterIndex = SelectedParameterIndex;
            WebService.RemoveArgument(selectedParameterIndex);

            if (selectedParameterIndex < WebService.Arguments.Count - 1)
            {
                SelectedParameterIndex = selectedParameterIndex;
                return;
            }

            SelectedParameterIndex = WebService.Arguments.Count - 1;
        }

        /// <summary>
        /// Index 0 is already first, so nothing happens. The selection follows the argument only
        /// when the model reports that the move succeeded.
        /// </summary>
        private void OnTopClicked()
        {
            if (SelectedParameterIndex <= 0)
                return;

            if (WebService.MoveArgumentToFirst(SelectedParameterIndex))
                SelectedParameterIndex = 0;
        }

        private void OnUpClicked()
        {
            if (SelectedParameterIndex <= 0)
                return;

            int selectedParameterIndex = SelectedParameterIndex;
            if (WebService.SwapTwoArguments(selectedParameterIndex, selectedParameterIndex - 1))
                SelectedParameterIndex = (selectedParameterIndex - 1);
        }

        /// <summary>
        /// There is no upper bound check here; the selection moves down only when SwapTwoArguments
        /// reports success.
        /// </summary>
        private void OnDownClicked()
        {
            if (SelectedParameterIndex < 0)
                return;

            int selectedParameterIndex = SelectedParameterIndex;
            if (WebService.SwapTwoArguments(selectedParameterIndex, selectedParameterIndex + 1))
                SelectedParameterIndex = (selectedParameterIndex + 1);
        }

        private void OnBottomClicked()
        {
            if (SelectedParameterIndex < 0)
                return;

            if (WebService.MoveArgumentToLast(SelectedParameterIndex))
                SelectedParameterIndex = WebService.Arguments.Count - 1;
        }

        /// <summary>
        /// Moving each index to the front in turn reverses the list, provided MoveArgumentToFirst
        /// puts that argument at position 0 and shifts the rest. For example, [A,B,C] becomes
        /// [A,B,C], then [B,A,C], then [C,B,A]. SelectedParameterIndex is left as it was.
        /// </summary>
        private void OnReverseParameterOrderClicked()
        {
            for (int index = 0; index < WebService.Arguments.Count; index++)
            {
                WebService.MoveArgumentToFirst(index);
            }
        }
    }
}
