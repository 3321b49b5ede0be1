/*
 * Keeps an observable list of inspector items in step with a runtime environment: its variables,
 * the script variables of the current run and, optionally, its global objects. Assigning
 * RuntimeEnvironment detaches the handlers from the previous environment, then fills the list and
 * subscribes wrapped handlers to the new environment's collections and events. Change
 * notifications add, remove or rebuild items, while break and top-level-finish events re-sync
 * script variables and the window's auto items. The target collection and window are shared with
 * the caller; SetVariable and DeleteVariable change the environment and then move the window's
 * selection to match.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.Runtime;
using ixrinia.Utilities;

using ixrinia.Objects;

namespace ixrinia.RuntimeClient.Inspector

{
    public class InspectorRuntimeEnvironment

    {
        private IRuntimeEnvironment m_RuntimeEnvironment = null;
        /// <summary>
        /// Each wrapped delegate is kept so DetachEventHandler can unsubscribe the exact instance
        /// that was subscribed; the global-collection one stays null when top-level globals are
        /// excluded.
        /// </summary>
        private NotifyCollectionChangedEventHandler m_WeakGlobalsCollectionChangedEventHandler = null;
        private EventHandler<BreakEventArgs> m_WeakBreakEventHandler = null;
        private EventHandler<RunnableEventArgs> m_WeakTopLevelRuntimeEventHandler = null;
        private EventHandler<VariableSetArgs> m_WeakVariableSetEventHandler = null;
        private EventHandler<ObjectSetArgs> m_WeakObjectSetEventHandler = null;
        private EventHandler<GetOrSetMemberArgs> m_WeakGetOrSetMemberEventHandler = null;
        private NotifyCollectionChangedEventHandler m_WeakVariableCollectionChanged = null;

        private IInspectorWindow InspectorWindow { get; }
        private ObservableCollection<InspectorItemViewModelBase> GlobalItems { get; }
        private IModalDialogService ModalDialogService { get; }

        /// <summary>
        /// Assigning RuntimeEnvironment last matters: its setter runs Configure, which needs the
        /// window, dialog service and target collection already set.
        /// </summary>
        public InspectorRuntimeEnvironment(IInspectorWindow inspectorWindow, IModalDialogService modalDialogService, IRuntimeEnvironment runtimeEnvironment,
            ObservableCollection<InspectorItemViewModelBase> targetCollection, bool includeTopLevelGlobals = true)
        {
            this.GlobalItems = targetCollection;
            this.InspectorWindow = inspectorWindow;
            this.ModalDialogService = modalDialogService;
            IncludeTopLevelGlobals = includeTopLevelGlobals;
            this.RuntimeEnvironment = runtimeEnvironment;
        }

        private bool IncludeTopLevelGlobals { get; }

        /// <summary>
        /// Variables are added before any subscription, and globals only when
        /// IncludeTopLevelGlobals is set; AddAllVariables also runs the first script-variable sync.
        /// </summary>
        private void Configure()
        {
            AddAllVariables();
            BindRuntimeEnvironmentEvents();
            if (IncludeTopLevelGlobals)
            {
                AddAllGlobals();
                BindGlobalObjectCollectionEvents();
            }
        }

        public IRuntimeEnvironment RuntimeEnvironment
        {
            get { return m_RuntimeEnvironment; }
            // Handlers are removed from the old environment before the field is replaced, so the
            // old environment stops updating this list; a null value just detaches without filling
            // anything.
            set
            {
                if (m_RuntimeEnvironment != null)
                {
                    DetachEventHandler(m_RuntimeEnvironment);
                }
                m_RuntimeEnvironment = value;

                if (value != null)
                {
                    Configure();
                }
            }
        }

        private void DetachEventHandler(IRuntimeEnvironment runtimeEnvironment)
        {
            runtimeEnvironment.Globals.CollectionChanged -= m_WeakGlobalsCollectionChangedEventHandler;
            runtimeEnvironment.RuntimeManager.BreakOccured -= m_WeakBreakEventHandler;
            runtimeEnvironment.RuntimeManager.TopLevelRuntimeFinished -= m_WeakTopLevelRuntimeEventHandler;
            runtimeEnvironment.VariableSet -= m_WeakVariableSetEventHandler;
            runtimeEnvironment.ObjectSet -= m_WeakObjectSetEventHandler;
            runtimeEnvironment.GetOrSetMember -= m_WeakGetOrSetMemberEventHandler;
            runtimeEnvironment.VariableManager.CollectionChanged -= m_WeakVariableCollectionChanged;
        }

        private void BindGlobalObjectCollectionEvents()
        {
            // The second argument unsubscribes by reading RuntimeEnvironment when it runs, so it
            // acts on whatever environment is current at that moment.
            m_WeakGlobalsCollectionChangedEventHandler = WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>
            (
                OnGlobalObjectCollectionChanged,
                eventHandler => RuntimeEnvironment.Globals.CollectionChanged -= eventHandler
            );

            RuntimeEnvironment.Globals.CollectionChanged += m_WeakGlobalsCollectionChangedEventHandler;
        }

        private void BindRuntimeEnvironmentEvents()
        {
            m_WeakBreakEventHandler = WeakEventHandler.Wrap<EventHandler<BreakEventArgs>>
            (
                OnRuntimeManagerBreakOccured,
                eventHandler => RuntimeEnvironment.RuntimeManager.BreakOccured -= eventHandler
            );
            RuntimeEnvironment.RuntimeManager.BreakOccured += m_WeakBreakEventHandler;

            m_WeakTopLevelRuntimeEventHandler = WeakEventHandler.Wrap<EventHandler<RunnableEventArgs>>
            (
                OnRuntimeManagerTopLevelRuntimeFinished,
                eventHandler => RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished -= eventHandler
            );
            RuntimeEnvironment.RuntimeManager.TopLevelRuntimeFinished += m_WeakTopLevelRuntimeEventHandler;

            m_WeakVariableSetEventHandler = WeakEventHandler.Wrap<EventHandler<VariableSetArgs>>
            (
                OnVariableSet,
                eventHandler => RuntimeEnvironment.VariableSet -= eventHandler
            );
            RuntimeEnvironment.VariableSet += m_WeakVariableSetEventHandler;

            m_WeakObjectSetEventHandler = WeakEventHandler.Wrap<EventHandler<ObjectSetArgs>>
            (
                OnObjectSet,
                eventHandler => RuntimeEnvironment.ObjectSet -= eventHandler
            );
            RuntimeEnvironment.ObjectSet += m_WeakObjectSetEventHandler;

            m_WeakGetOrSetMemberEventHandler = WeakEventHandler.Wrap<EventHandler<GetOrSetMemberArgs>>
            (
                OnGetOrSetMember,
                eventHandler => RuntimeEnvironment.GetOrSetMember -= eventHandler
            );
            RuntimeEnvironment.GetOrSetMember += m_WeakGetOrSetMemberEventHandler;

            m_WeakVariableCollectionChanged = WeakEventHandler.Wrap<NotifyCollectionChangedEventHandler>
            (
                OnVariableManagerCollectionChanged,
                eventHandler => RuntimeEnvironment.VariableManager.CollectionChanged -= eventHandler
            );

            RuntimeEnvironment.VariableManager.CollectionChanged += m_WeakVariableCollectionChanged;
        }

        /// <summary>
        /// A break and a finished top-level run are both points where script variables may have
        /// changed, so both re-sync them and then refresh the window's auto items.
        /// </summary>
        private void OnRuntimeManagerBreakOccured(object sender, BreakEventArgs eventArgs)
        {
            UpdateScriptVariables();
            InspectorWindow.UpdateAutoItems();
        }

        private void OnRuntimeManagerTopLevelRuntimeFinished(object sender, RunnableEventArgs eventArgs)
        {
            UpdateScriptVariables();
            InspectorWindow.UpdateAutoItems();
        }

        private void OnVariableSet(object sender, VariableSetArgs args)
        {
            // Variable and object assignments are routed through the same handler with code 2, so
            // the top-level item with the matching name is refreshed.
            OnGetOrSetMemberHandler(2, args.Variable.Name, null);
        }

        private void OnObjectSet(object sender, ObjectSetArgs args)
        {
            OnGetOrSetMemberHandler(2, ObjectMetaInfo.GetName(args.Object), args.PropertyName);
        }

        private void OnGetOrSetMember(object sender, GetOrSetMemberArgs args)
        {
            // The handler result is always true, so Continue is always set to true here.
            args.Continue = OnGetOrSetMemberHandler(args.Code, args.Name, args.ElementName);
        }

        private bool OnGetOrSetMemberHandler(int code, string name, string elementName)
        {
            // Only code 2 triggers a refresh; any other code is ignored. The lookup uses the first
            // top-level item whose name matches exactly, and no match is a no-op.
            if (code == 2)
            {
                InspectorItemViewModelBase item = GlobalItems.FirstOrDefault(i => i.Name == name);
                item?.Refresh(true);
            }

            return true;
        }

        private void OnVariableManagerCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    // Only the first added item is read, so each Add notification yields one new
                    // variable item.
                    Variable variable = (Variable)args.NewItems[0];

                    InspectorVariableViewModel viewModel = new InspectorVariableViewModel(InspectorWindow, RuntimeEnvironment, variable);

                    GlobalItems.Add(viewModel);
                }
                    break;
                case NotifyCollectionChangedAction.Remove:
                {
                    Variable variable = (Variable)args.OldItems[0];

                    // The item is found by exact name; if none matches, Remove on the collection
                    // is given null.
                    InspectorItemViewModelBase viewModel = GlobalItems.FirstOrDefault(item => item.Name == variable.Name);
                    GlobalItems.Remove(viewModel);
                }
                    break;
                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    // For these actions the whole set of variable items is rebuilt from the
                    // manager, which also re-syncs script variables through AddAllVariables.
                    GlobalItems.RemoveWhere(item => item is InspectorVariableViewModel);
                    AddAllVariables();
                    break;
            }
        }

        private void OnGlobalObjectCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Add and Remove are handled; any other action leaves the global items unchanged.
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        object globalObject = args.NewItems[0];

                        // Global objects are shown as object items with -1 passed as the third
                        // argument, the same value AddAllGlobals uses.
                        InspectorObjectViewModel viewModel = new InspectorObjectViewModel(InspectorWindow, RuntimeEnvironment, -1, globalObject);

                        GlobalItems.Add(viewModel);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        object globalObject = args.OldItems[0];

                        // The removed global's item is matched against the name
                        // ObjectMetaInfo.GetName returns for that object.
                        InspectorItemViewModelBase viewModel = GlobalItems.FirstOrDefault(item => item.Name == ObjectMetaInfo.GetName(globalObject));
                        GlobalItems.Remove(viewModel);
                    }
                    break;
            }
        }

        private void AddAllGlobals()
        {
            RuntimeEnvironment.Globals.ForEach(global =>
            {
                InspectorObjectViewModel viewModel = new InspectorObjectViewModel(InspectorWindow, RuntimeEnvironment, -1, global);

                // A child session object is shown under the fixed name "ThisSession" instead of
                // its own name.
                if (global is ixrinia.ApplicationContext.Session.ChildSessionObject)
                {
                    viewModel.Name = "ThisSession";
                }

                GlobalItems.Add(viewModel);

                return true;
            });
        }

        private void AddAllVariables()
        {
            RuntimeEnvironment.VariableManager.ForEach(variable =>
            {
                InspectorVariableViewModel viewModel = new InspectorVariableViewModel(InspectorWindow, RuntimeEnvironment, variable);
                GlobalItems.Add(viewModel);
            });

            UpdateScriptVariables();
        }

        public void SetVariable()
        {
            SetVariableDialogViewModel viewModel = new SetVariableDialogViewModel(RuntimeEnvironment);

            // When a variable item is selected, the dialog opens pre-filled with its name and
            // translated value text.
            InspectorVariableViewModel selectedInspecterVariableViewModel = InspectorWindow.SelectedAllItem?.Value as InspectorVariableViewModel;
            if (selectedInspecterVariableViewModel != null)
            {
                viewModel.Name = selectedInspecterVariableViewModel.Name;
                viewModel.TextValue = selectedInspecterVariableViewModel.ValueTranslatedString;
            }

            // Only a true dialog result applies the value; false or null leaves the environment
            // unchanged.
            if (ModalDialogService.ShowDialog(viewModel) == true)
            {
                Objects.Value value = viewModel.CalculatedTextValue;
                // An existing variable is updated in place; otherwise a new one is added under the
                // dialog's name, and in both cases the resulting variable becomes selected.
                Variable variable = RuntimeEnvironment.VariableManager.Find(viewModel.Name);

                if (variable != null)
                {
                    variable.Value = value;

                    SelectVariableItem(variable);
                }
                else
                {
                    Variable newVariable = RuntimeEnvironment.VariableManager.Add(viewModel.Name, value);

                    SelectVariableItem(newVariable);
                }
            }
        }

        private void SelectVariableItem(Variable variable)
        {
            // Only variable items are searched, and the first one matching this case-insensitive
            // name is selected.
            InspectorItemViewModelBase variableItem = GlobalItems.OfType<InspectorVariableViewModel>().FirstOrDefault(item => string.Equals(item.Name, variable.Name, StringComparison.OrdinalIgnoreCase));
            if (variableItem != null)
            {
                // The window's AllItems wrap inspector items, so the wrapper whose Value is this
                // item is the one selected.
                InspectorWindow.SelectedAllItem = InspectorWindow.AllItems.FirstOrDefault(allItem => allItem.Value == variableItem);
            }
        }

        public void DeleteVariable(InspectorItemViewModelBase item)
        {
            // The index is taken before removal so the item now at that position can be selected
            // afterwards.
            int index = GlobalItems.IndexOf(item);

            RuntimeEnvironment.VariableManager.Remove(item.Name);

            // Reselection happens only when the deleted item was not first (index 0) and was
            // present (index -1 is skipped). Example: with five items and index 4 deleted, if four
            // remain then 4 is not below Count and the last item is selected.
            if (index > 0)
            {
                InspectorItemViewModelBase inspectorItem = index < GlobalItems.Count ? GlobalItems[index] : GlobalItems.LastOrDefault();
                InspectorWindow.SelectedAllItem = InspectorWindow.AllItems.FirstOrDefault(allItem => allItem.Value == inspectorItem);
            }
        }

        /// <summary>
        /// Every existing script-variable item starts in a working list; each runtime variable that
        /// still matches takes its item out of that list, so whatever remains is stale and removed.
        /// With no current runtime, every script-variable item is removed.
        /// </summary>
        private void UpdateScriptVariables()
        {
            List<InspectorScriptVariableViewModel> scriptVariableItems = EnumerateScriptVariablesAndChildren(GlobalItems).ToList();
            if (RuntimeEnvironment.RuntimeManager.Current != null)
            {

                foreach (ScriptVariable variable in RuntimeEnvironment.RuntimeManager.GetScriptVariables())
                {
                    UpdateScriptVariable(scriptVariableItems, variable);
                }
            }

            foreach (InspectorScriptVariableViewModel viewModel in scriptVariableItems)
            {
                GlobalItems.Remove(viewModel);
                InspectorWindow.RemoveAutoItem(viewModel);
            }
        }

        private IEnumerable<InspectorScriptVariableViewModel> EnumerateScriptVariablesAndChildren(IEnumerable<InspectorItemViewModelBase> list, bool isChild = false)
        {
            // Only top-level items that are script-variable items are collected, together with
            // their whole subtree; children are cast directly to the script-variable type.
            foreach (InspectorItemViewModelBase item in list)
            {
                if (isChild || item is InspectorScriptVariableViewModel)
                {
                    yield return (InspectorScriptVariableViewModel)item;
                    if (item.Children != null)
                    {
                        foreach(InspectorScriptVariableViewModel subItem in EnumerateScriptVariablesAndChildren(item.Children, true))
                        {
                            yield return subItem;
                        }
                    }
                }
            }
        }

        private void UpdateScriptVariable(List<InspectorScriptVariableViewModel> scriptVariableItems, ScriptVariable variable)
        {
            // Matching relies on Equals between the item's Variable and the runtime
            // ScriptVariable.
            InspectorScriptVariableViewModel foundInspectorVariableViewModel = scriptVariableItems.FirstOrDefault(viewModel => viewModel.Variable.Equals(variable));

            if (foundInspectorVariableViewModel != null)
            {
                // A changed value is written to the item; an unchanged one clears IsChanged, so
                // the changed mark lasts only until the next sync with the same value.
                if ((string)foundInspectorVariableViewModel.Value != variable.Value)
                {
                    foundInspectorVariableViewModel.Value = variable.Value;// we don't get notified of property changes to local script variables so we need to do this to get the data updated
                }
                else
                {
                    foundInspectorVariableViewModel.IsChanged = false;
                }
                scriptVariableItems.Remove(foundInspectorVariableViewModel);
            }
            else
            {
                // The parent name is the full name cut at its last dot and then at the first '('
                // or '['. Examples: "a.b" gives "a", "arr[2].x" gives "arr", "arr(3)" gives "arr".
                // A name with neither stays equal to FullName and gets no parent lookup.
                string parentName = variable.FullName;
                int nextDot = parentName.LastIndexOf('.');
                if (nextDot >= 0)
                {
                    parentName = parentName.Substring(0, nextDot);
                }

                int arrayIndex = parentName.IndexOfAny(new char[] { '(', '[' });
                if (arrayIndex >= 0)
                {
                    parentName = parentName.Substring(0, arrayIndex);
                }

                InspectorItemViewModelBase parent = null;
                if (parentName != variable.FullName)
                {
                    // Parents are looked up only among top-level script-variable items, so a
                    // nested parent is not found and the item is added at top level.
                    parent = GlobalItems.OfType<InspectorScriptVariableViewModel>().FirstOrDefault(viewModel => viewModel.Variable.FullName == parentName);
                }

                InspectorScriptVariableViewModel viewModel = new InspectorScriptVariableViewModel(InspectorWindow, RuntimeEnvironment, variable);
                if (parent != null)
                {
                    parent.InspectorValue.AddChild(viewModel);
                }
                else
                {
                    GlobalItems.Add(viewModel);
                }

                // Each new script-variable item is also registered as an auto item in the window,
                // whether it went under a parent or at top level.
                InspectorWindow.AddAutoItem(viewModel);
            }
        }
    }
}
