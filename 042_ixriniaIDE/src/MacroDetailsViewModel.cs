/*
 * Backs the editor for a macro, shown as a grid of action rows with label, condition, action and
 * argument cells. A single FocusPosition drives the current row and cell. The Line and Column
 * properties and the active row's own events all feed back into it. Every change of focus first
 * turns pending cell edits into undo items. Row edits, appends, inserts, pastes and deletes are
 * all built as Undoable pairs and sent through one UndoManager, whose events mark the macro as
 * changed. Breakpoints are kept in step between each row's IsBreakPoint flag and the
 * RunnableBreakPoints collection. Debugger stops set instruction-pointer markers on rows.
 */
namespace ixrinia.IDE
{
    #region Namespaces
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    using ixrinia.License;
    using ixrinia.Repository;
    using ixrinia.Runtime;
    using ixrinia.Utilities;

    using Action = ixrinia.Runtime.Action;
    using Math = System.Math;
    #endregion Namespaces

    /// <summary>
    /// Runnable from the base class is always cast to Macro here, and editor commands are wired to
    /// this instance's CommandSink in the constructor.
    /// </summary>
    public sealed class MacroDetailsViewModel : RunnableDetailsViewModel
    {
        /// <summary>
        /// Row view models over the macro's actions, plus a SpecialLastAction row that stands after
        /// the real actions; several commands treat that row as the end of the macro.
        /// </summary>
        private readonly MacroActionsObservableCollection m_Actions;
        /// <summary>
        /// Only this row's PropertyChanged is subscribed, so cell edits, argument focus and
        /// breakpoint toggles are seen for the active row alone.
        /// </summary>
        private MacroActionViewModel m_ActiveAction;
        /// <summary>
        /// Holds the cell in focus, including the argument index and the text Offset and Length
        /// used for selection and replace.
        /// </summary>
        private FindPosition m_FocusPosition = new FindPosition();
        /// <summary>
        /// Label, condition and action text captured when a row gains focus; each flag is set when
        /// that cell changes, and CreateUndoRedo uses the pair to build an undo item, then clears
        /// both.
        /// </summary>
        private string m_OldLabelValue;
        private bool m_LabelValueChanged;
        private string m_OldConditionValue;
        private bool m_ConditionValueChanged;
        private string m_OldActionBuffer;
        private bool m_ActionValueChanged;
        /// <summary>
        /// Mirrors of FocusPosition.Line and FocusPosition.Column that the view binds to; writing
        /// either pushes the value back into FocusPosition.
        /// </summary>
        private int m_Line;
        private MacroDetailsView.Columns m_Column;

        private Macro Macro => (Macro)Runnable;

        private UndoManager UndoManager { get; set; }

        public override string RunnableTypeName => "Macro";

        /// <summary>
        /// Resolves the license and RunnableManager from shared services, then adds the macro to
        /// the recent list only if it is a persistent database runnable.
        /// </summary>
        public MacroDetailsViewModel(IDetailsPaneViewModel detailsPane, IDeveloperRuntimeClient debugger, Macro macro)
            : this(detailsPane, LicenseSingleton.License, debugger, ServiceProvider.Current.GetService<SidRepository>().RunnableManager, macro)
        {
            if (macro is IDbRunnable runnable && runnable.IsPersistent)
            {
                this.UpdateMRUList(runnable);
            }
        }

        /// <summary>
        /// All collaborators are passed in, so this overload needs no global lookups for the
        /// license or the manager.
        /// </summary>
        public MacroDetailsViewModel(IDetailsPaneViewModel detailsPane, ILicense license, IDeveloperRuntimeClient debugger, RunnableManager runnableManager, Macro macro)
            : base(detailsPane, debugger, runnableManager, macro)
        {
            m_Actions = new MacroActionsObservableCollection(Macro);
            // An edit typed into the trailing blank row appends that row's action to the macro
            // through AppendAction, which makes the new row undoable like any other append.
            m_Actions.ModifiedSpecialLastAction += action => AppendAction(action.Action);

            // Flags are set on rows before the Reset handler is attached and while no row is
            // active, so no handler writes BreakPoint entries back.
            this.ApplyExistingBreakPoints();
            this.RunnableBreakPoints.CollectionChanged += this.OnRunnableBreakPointsCollectionChanged;

            this.UndoManager = new UndoManager();
            // As FormDetailsViewModel: each recorded edit (a cell, an argument, a row), undo or redo changes the macro.
            this.UndoManager.UndoItemAdded += this.OnMacroEdited;
            // Undo and redo change the macro just as a new edit does, so all three events mark it
            // as changed.
            this.UndoManager.UndoOccurred += this.OnMacroEdited;
            this.UndoManager.RedoOccurred += this.OnMacroEdited;
            // Created before the commands below are registered, because most of their CanExecute
            // checks read it.
            this.SelectedActions = new ObservableCollection<MacroActionViewModel>();

            // Filled once at construction, so it reflects the license given here.
            this.AvailableActionInfos = DetermineAllowableActions(license);

            // Both branches put focus on the label cell of the first row; they differ only in
            // TakeFocus, which is false while the macro has never been changed.
            if (this.ChangeState == EnumChanged.HasNeverChanged)
            {
                this.FocusPosition = new FindPosition() { Line = 0, Column = (int)MacroDetailsView.Columns.Label, Offset = 0, TakeFocus = false };
            }
            else
            {
                this.FocusPosition = new FindPosition() { Line = 0, Column = (int)MacroDetailsView.Columns.Label, Offset = 0 };
            }

            // One action that needs a license the current product lacks makes the whole macro
            // read-only.
            IsReadOnly = ContainsUnlicensedActions(license);

            this.CommandSink.RegisterCommand(ApplicationCommands.Cut, param => !this.SelectedActions.Empty(), param => this.CutSelectedActions());
            this.CommandSink.RegisterCommand(ApplicationCommands.Copy, param => !this.SelectedActions.Empty(), param => this.CopySelectedActions());
            // Paste also needs a selection, because PasteActions reads its insert point from the
            // first selected row.
            this.CommandSink.RegisterCommand(ApplicationCommands.Paste, param => !this.SelectedActions.Empty(), param => this.PasteActions());

            this.CommandSink.RegisterCommand(ApplicationCommands.SelectAll, param => true, param => this.SelectAllActions());

            this.CommandSink.RegisterCommand(MacroEditorCommands.FindNext, param => this.CanFindNextOrPrevious, param => this.FindNext());
            this.CommandSink.RegisterCommand(MacroEditorCommands.FindPrevious, param => this.CanFindNextOrPrevious, param => this.FindPrevious());
            this.CommandSink.RegisterCommand(MacroEditorCommands.ReplaceNext, param => this.CanReplaceNext, param => this.ReplaceNext());

            this.CommandSink.RegisterCommand(MacroEditorCommands.InsertRowBefore, param => !this.SelectedActions.Empty(), param => this.InsertRowBeforeSelectedActions());
            this.CommandSink.RegisterCommand(MacroEditorCommands.InsertRowAfter, param => !this.SelectedActions.Empty(), param => this.InsertRowAfterSelectedActions());

            this.CommandSink.RegisterCommand(MacroEditorCommands.DeleteRow, param => !this.SelectedActions.Empty(), param => this.DeleteSelectedActions());

            this.CommandSink.RegisterCommand(MacroEditorCommands.CommentRow, param => !this.SelectedActions.Empty(), param => this.CommentOutSelectedActions());
            this.CommandSink.RegisterCommand(MacroEditorCommands.UncommentRow, param => !this.SelectedActions.Empty(), param => this.UnCommentSelectedActions());

            this.CommandSink.RegisterCommand(DebuggerCommands.StepToCursor, param => this.CanStepToCursor, param => this.StepToCursor());

            // Reaching the end of the grid adds a new blank action row.
            this.CommandSink.RegisterCommand(MacroEditorCommands.ReachedEnd, param => true, param => this.AppendBlankAction());

            this.CommandSink.RegisterCommand(ApplicationCommands.Undo, param => this.CanUndo, param => this.Undo());
            this.CommandSink.RegisterCommand(ApplicationCommands.Redo, param => this.CanRedo, param => this.Redo());
        }

        public override string TabIconImagePath => "{lookMacroImage}";

        public IEnumerable<MacroActionViewModel> Actions => m_Actions;

        public ObservableCollection<MacroActionViewModel> SelectedActions { get; private set; }

        /// <summary>
        /// Swapping rows moves the PropertyChanged subscription to the new row and clears the old
        /// row's parameter selections. ActiveActionInfo and ActiveActionInfoText also change, so
        /// all three names are raised.
        /// </summary>
        public MacroActionViewModel ActiveAction
        {
            get => m_ActiveAction;
            set
            {
                if (value != m_ActiveAction)
                {
                    if (m_ActiveAction != null)
                    {
                        m_ActiveAction.PropertyChanged -= OnActiveActionPropertyChanged;
                        m_ActiveAction.ClearParameterSelections();
                    }

                    m_ActiveAction = value;

                    if (m_ActiveAction != null)
                    {
                        m_ActiveAction.PropertyChanged += OnActiveActionPropertyChanged;
                    }

                    OnPropertyChanged(nameof(ActiveAction));
                    OnPropertyChanged(nameof(ActiveActionInfo));
                    OnPropertyChanged(nameof(ActiveActionInfoText));
                }
            }
        }

        public ActionInfo ActiveActionInfo
        {
            get => ActiveAction?.ActionInfo;
            set => ActiveAction.ActionInfo = value;
        }

        public string ActiveActionInfoText => ActiveAction != null ? ActiveAction.Name : String.Empty;

        /// <summary>
        /// The focused argument's view model on the active row, or null when no row is active or
        /// Argument is out of range, for example -1 outside the Arguments column.
        /// </summary>
        public MacroActionParameterViewModel ActiveActionParameter
        {
            get
            {
                if (ActiveAction == null) return null;
                if (m_FocusPosition.Argument >= 0 && m_FocusPosition.Argument < ActiveAction.Parameters.Count)
                {
                    return ActiveAction.Parameters[m_FocusPosition.Argument];
                }

                return null;
            }
        }

        public IEnumerable<ActionInfo> AvailableActionInfos { get; private set; }

        public Visibility FloatingActionComboBoxVisibility => Visibility.Visible;

        /// <summary>
        /// Each change records pending edits as undo items, then syncs Line, Column and the active
        /// row, and snapshots that row's values as the baseline for the next edit.
        /// </summary>
        public FindPosition FocusPosition
        {
            get => m_FocusPosition;
            set
            {
                if (!m_FocusPosition.Equals(value))
                {
                    // Must run before the position is replaced, while Line and ActiveAction still
                    // refer to the row that was edited; run later, the undo item would carry the
                    // new row's line.
                    this.CreateUndoRedo();

                    m_FocusPosition = new FindPosition(value);
                    OnPropertyChanged(nameof(this.FocusPosition));

                    // Clamps to the last row, so a Line of 10 on a four-row grid gives 3.
                    Line = Math.Min(m_FocusPosition.Line, this.Actions.Count() - 1);
                    Column = (MacroDetailsView.Columns)m_FocusPosition.Column;
                    // This reads the clamped Line, not the unclamped FocusPosition.Line.
                    // Setting Line to a different value re-enters this setter through the Line
                    // property before this point is reached.
                    ActiveAction = this.Actions.ElementAt(Line);
                    // Only the Arguments column leaves an active parameter; every other column
                    // sets the index to -1.
                    ActiveAction.ClearParameterSelections();
                    if (m_FocusPosition.Column == (int)MacroDetailsView.Columns.Arguments)
                    {
                        ActiveAction.ActiveParameterIndex = m_FocusPosition.Argument;
                    }
                    else
                    {
                        ActiveAction.ActiveParameterIndex = -1;
                    }

                    if (ActiveAction != null)
                    {
                        // These become the old values of the next CreateUndoRedo. The action is
                        // kept as text because ApplyUndoRedo rebuilds it through
                        // ActionManager.BuildAction.
                        m_OldLabelValue = ActiveAction.Label;
                        m_OldConditionValue = ActiveAction.Condition;
                        m_OldActionBuffer = ActiveAction.Action.ToString();

                        if (m_FocusPosition.Argument >= 0 && m_FocusPosition.Argument < ActiveAction.Parameters.Count)
                        {
                            MacroActionParameterViewModel parameterViewModel = ActiveAction.Parameters[m_FocusPosition.Argument];
                            // Puts the found or restored text range into the focused argument's
                            // editor.
                            parameterViewModel.TextSelection = new TextSelection { Start = m_FocusPosition.Offset, Length = m_FocusPosition.Length };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new value goes into the field before FocusPosition is assigned, so the setter's own
        /// Line comparison finds it equal and does not loop.
        /// </summary>
        public int Line
        {
            get => m_Line;
            set
            {
                if (value != Line)
                {
                    m_Line = value;

                    OnPropertyChanged(nameof(Line));
                    FocusPosition = new FindPosition(FocusPosition) { Line = m_Line };
                }
            }
        }

        /// <summary>
        /// Leaving the Arguments column sets Argument to -1, so ActiveActionParameter returns null
        /// and no argument edit is recorded for other cells.
        /// </summary>
        public MacroDetailsView.Columns Column
        {
            get => m_Column;
            set
            {
                if (value != Column)
                {
                    m_Column = value;

                    this.OnPropertyChanged(nameof(Column));
                    int argument = FocusPosition.Argument;
                    if (m_Column != MacroDetailsView.Columns.Arguments)
                    {
                        argument = -1;
                    }

                    FocusPosition = new FindPosition(FocusPosition) { Column = (int)m_Column, Argument = argument };
                }
            }
        }

        /// <summary>
        /// Targets the Action cell with a Length of -1 and goes through FlashFocusPosition, so the
        /// move happens even when that line already has focus.
        /// </summary>
        public override void GotoLine(int line) => FlashFocusPosition(new FindPosition { Line = line, Column = (int)MacroDetailsView.Columns.Action, TakeFocus = true, Offset = 0, Length = -1 });

        protected override void CloseFindView()
        {
            base.CloseFindView();

            // Raises the notification again so bindings read the current position once the find
            // view has closed.
            this.OnPropertyChanged(nameof(FocusPosition));
        }

        /// <summary>
        /// Label, condition and action changes only set flags here; they become undo items when
        /// focus next moves or Undo runs.
        /// </summary>
        private void OnActiveActionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(MacroActionViewModel.Label):
                    m_LabelValueChanged = true;
                    break;
                case nameof(MacroActionViewModel.Condition):
                    m_ConditionValueChanged = true;
                    break;
                case nameof(MacroActionViewModel.ActionInfo):
                    m_ActionValueChanged = true;
                    this.OnPropertyChanged(nameof(ActiveActionInfo));
                    this.OnPropertyChanged(nameof(ActiveActionInfoText));
                    break;
                // A parameter index of 0 or more moves focus into the Arguments column at that
                // argument; -1 keeps the column and clears only the argument.
                case nameof(MacroActionViewModel.ActiveParameterIndex):
                    if (ActiveAction.ActiveParameterIndex >= 0)
                    {
                        FocusPosition = new FindPosition(FocusPosition)
                            {
                                Column = (int)MacroDetailsView.Columns.Arguments,
                                Argument = ActiveAction.ActiveParameterIndex
                            };
                    }
                    else
                    {
                        FocusPosition = new FindPosition(FocusPosition) { Argument = ActiveAction.ActiveParameterIndex };
                    }

                    break;
                // Adds a BreakPoint for the row's line, or removes every BreakPoint on that line;
                // the matches are copied to an array first because the collection is changed while
                // they are walked.
                case nameof(MacroActionViewModel.IsBreakPoint):
                    var action = (MacroActionViewModel)sender;
                    var lineNumber = action.LineNumber;

                    if (action.IsBreakPoint)
                    {
                        this.RunnableBreakPoints.Add(new BreakPoint(this.Runnable.Name, lineNumber, false));
                    }
                    else
                    {
                        var remove = this.RunnableBreakPoints.Where(item => item.LineNumber == lineNumber).ToArray();
                        foreach (var item in remove)
                        {
                            this.RunnableBreakPoints.Remove(item);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Clears every row's marker, then, only when paused at a breakpoint, marks each call-stack
        /// frame that belongs to this macro.
        /// </summary>
        public override void UpdateInstructionPointer(DebugState state)
        {
            base.UpdateInstructionPointer(state);

            foreach (MacroActionViewModel actionViewModel in Actions)
            {
                actionViewModel.InstructionPointer = MacroActionViewModel.InstructionPointerState.None;
            }

            if (state == DebugState.Breakpoint)
            {
                foreach (CallStackFrame frame in DebuggerPanel.CallStack)
                {
                    if (frame.Runnable == Macro.Name)
                    {
                        // The frame's line is used directly as a row index.
                        MacroActionViewModel actionViewModel = Actions.ElementAt((int)frame.Line);
                        // Depth 0 is the frame that is running now: it gets the Direct marker and
                        // the focus. Deeper frames of this macro get Indirect.
                        if (frame.Depth == 0)
                        {
                            // Make sure we are visible!
                            DeveloperApp app = (DeveloperApp)Application.Current;
                            // Brings the main window forward so the paused line can be seen.
                            DeveloperFrame mainWindow = (DeveloperFrame)app.MainWindow;
                            mainWindow.Activate();

                            actionViewModel.InstructionPointer = MacroActionViewModel.InstructionPointerState.Direct;
                            FocusPosition = new FindPosition { Line = (int)frame.Line };
                        }
                        else
                        {
                            actionViewModel.InstructionPointer = MacroActionViewModel.InstructionPointerState.Indirect;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runnable must implement IDbRunnable here, or the cast throws.
        /// </summary>
        private void OnMacroEdited(object sender, EventArgs args)
        {
            ((IDbRunnable)Runnable).IsChanged = true;
            ChangeState = EnumChanged.HasChanged;
        }

        private void CreateUndoRedo()
        {
            // ApplyUndoRedo sets FocusPosition, which calls back into this method; the guard stops
            // an undo or redo from recording new items.
            if (this.UndoManager.IsInProgress) return;

            var line = this.Line;
            if (m_LabelValueChanged)
            {
                CreateUndoRedo(line, MacroDetailsView.Columns.Label, m_OldLabelValue, ActiveAction.Label);
            }

            if (m_ConditionValueChanged)
            {
                this.CreateUndoRedo(line, MacroDetailsView.Columns.Condition, m_OldConditionValue, ActiveAction.Condition);
            }

            if (m_ActionValueChanged)
            {
                this.CreateUndoRedo(line, MacroDetailsView.Columns.Action, m_OldActionBuffer, ActiveAction.Action.ToString());
            }

            var parameter = ActiveActionParameter;
            if (parameter != null && parameter.Value != parameter.OriginalValue)
            {
                // OriginalValue is moved up to the recorded value so the same argument edit is not
                // recorded again on the next focus change.
                this.CreateUndoRedo(line, m_FocusPosition.Argument, parameter.OriginalValue, parameter.Value);
                parameter.OriginalValue = parameter.Value;
            }

            if (this.UndoManager.IsCommitRequired) this.UndoManager.Commit("Action");
            
            // The baselines are emptied here; the FocusPosition setter takes fresh ones from the
            // newly active row afterwards.
            m_OldLabelValue = String.Empty;
            m_LabelValueChanged = false;
            m_OldConditionValue = String.Empty;
            m_ConditionValueChanged = false;
            m_OldActionBuffer = String.Empty;
            m_ActionValueChanged = false;
        }

        /// <summary>
        /// The lambdas capture line, column and both strings, so undo and redo set fixed values on
        /// a fixed row, whatever has focus at that time.
        /// </summary>
        private void CreateUndoRedo(int line, MacroDetailsView.Columns column, string oldValue, string newValue)
        {
            var undoable = new Undoable(() => ApplyUndoRedo(line, column, oldValue), () => ApplyUndoRedo(line, column, newValue), false);
            this.UndoManager.Add(undoable);
        }

        private void CreateUndoRedo(int line, int argument, string oldValue, string newValue)
        {
            var undoable = new Undoable(() => ApplyUndoRedo(line, argument, oldValue), () => ApplyUndoRedo(line, argument, newValue), false);
            this.UndoManager.Add(undoable);
        }

        /// <summary>
        /// Writes the value into the cell, makes it the new baseline and clears the cell's flag so
        /// the write does not count as a user edit, then moves focus to that cell. A line past the
        /// end is ignored.
        /// </summary>
        private void ApplyUndoRedo(int line, MacroDetailsView.Columns column, string value)
        {
            if (line < m_Actions.Count)
            {
                switch (column)
                {
                    case MacroDetailsView.Columns.Label:
                        m_Actions[line].Label = value;
                        m_OldLabelValue = value;
                        m_LabelValueChanged = false;
                        FocusPosition = new FindPosition { Line = line, Column = (int)MacroDetailsView.Columns.Label };
                        break;
                    case MacroDetailsView.Columns.Condition:
                        m_Actions[line].Condition = value;
                        m_OldConditionValue = value;
                        m_ConditionValueChanged = false;
                        FocusPosition = new FindPosition { Line = line, Column = (int)MacroDetailsView.Columns.Condition };
                        break;
                    case MacroDetailsView.Columns.Action:
                        // The action cell is restored from its text form by building a new Action
                        // and copying it into the existing row.
                        Action action = this.RunnableManager.ActionManager.BuildAction(value);
                        m_Actions[line].CopyFrom(action);
                        m_OldActionBuffer = value;
                        m_ActionValueChanged = false;
                        FocusPosition = new FindPosition { Line = line, Column = (int)MacroDetailsView.Columns.Action };
                        break;
                }
            }
        }

        /// <summary>
        /// Restores one argument of one row and focuses it; a line or argument index out of range
        /// is ignored.
        /// </summary>
        private void ApplyUndoRedo(int line, int argument, string value)
        {
            if (line < m_Actions.Count)
            {
                MacroActionViewModel action = m_Actions[line];
                if (argument >= 0 && argument < action.Parameters.Count)
                {
                    MacroActionParameterViewModel parameter = action.Parameters[argument];
                    parameter.ApplyUndoValue(value);
                    FocusPosition = new FindPosition { Line = line, Column = (int)MacroDetailsView.Columns.Arguments, Argument = argument };
                }
            }
        }

        /// <summary>
        /// Returns true at the first action whose info needs the extra license when the product is
        /// neither Enterprise nor DeveloperCommunity; actions with no Info are skipped.
        /// </summary>
        private bool ContainsUnlicensedActions(ILicense license)
        {
            foreach (Action action in this.Macro.Actions)
            {
                if (action.Info != null && action.Info.RequiresNewlookLicense &&
                    license.ExecutingProductType != ProductType.Enterprise &&
                    license.ExecutingProductType != ProductType.DeveloperCommunity)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lists the actions offered for new rows, using the same license rule as
        /// ContainsUnlicensedActions and leaving out the one named "Unsupported".
        /// </summary>
        private IEnumerable<ActionInfo> DetermineAllowableActions(ILicense license)
        {
            List<ActionInfo> actions = new List<ActionInfo>();
            foreach (ActionInfo info in this.RunnableManager.ActionManager.Actions)
            {
                if (info.Name == "Unsupported")
                    continue;

                if (!info.RequiresNewlookLicense ||
                    license.ExecutingProductType == ProductType.Enterprise ||
                    license.ExecutingProductType == ProductType.DeveloperCommunity)
                {
                    actions.Add(info);
                }
            }

            // Ordinal sort is case-sensitive, so "Zoom" comes before "alert".
            actions.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.Ordinal));

            return actions;
        }

        /// <summary>
        /// Assigning an empty position first makes the second assignment differ from the stored
        /// one, so the setter runs and notifies even when the target equals the current position.
        /// </summary>
        private void FlashFocusPosition(FindPosition focusPosition)
        {
            FocusPosition = new FindPosition();
            FocusPosition = focusPosition;
        }

        /// <summary>
        /// Pending edits that are not yet recorded count as undoable, because Undo records them
        /// first.
        /// </summary>
        private bool CanUndo
        {
            get
            {
                if (m_LabelValueChanged || m_ConditionValueChanged || m_ActionValueChanged)
                {
                    return true;
                }

                MacroActionParameterViewModel parameter = ActiveActionParameter;
                if (parameter != null && parameter.OriginalValue != parameter.Value)
                {
                    return true;
                }

                return this.UndoManager.CanUndo;
            }
        }

        /// <summary>
        /// Records pending cell or argument edits before undoing, so the first Undo reverts the
        /// edit in progress rather than an earlier step.
        /// </summary>
        private void Undo()
        {
            if (m_LabelValueChanged || m_ConditionValueChanged || m_ActionValueChanged)
            {
                this.CreateUndoRedo();
            }

            MacroActionParameterViewModel parameter = ActiveActionParameter;
            if (parameter != null && parameter.OriginalValue != parameter.Value)
            {
                this.CreateUndoRedo();
            }

            this.UndoManager.Undo();
        }

        private bool CanRedo => this.UndoManager.CanRedo;

        private void Redo() => this.UndoManager.Redo();

        /// <summary>
        /// Clears the selection first so the appended row becomes the only one selected.
        /// </summary>
        private void AppendBlankAction()
        {
            Action action = new Action(null, String.Empty, String.Empty, String.Empty);
            this.SelectedActions.Clear();

            this.AppendAction(action);
        }

        /// <summary>
        /// The append itself runs through the redo delegate, after Add and Commit, so the first run
        /// and every later redo take the same path. Undo removes the action and selects the index
        /// it had, with clear set so focus moves there.
        /// </summary>
        private void AppendAction(Action action)
        {
            var undoable = new Undoable(() =>
            {
                var index = this.Macro.Actions.IndexOf(action);
                this.Macro.Remove(action);
                this.SelectAction(index, true);
            }, () =>
            {
                this.Macro.Add(action);
                var index = this.Macro.Actions.IndexOf(action);
                this.SelectAction(index);
            }, false);

            this.UndoManager.Add(undoable);
            this.UndoManager.Commit("Append action.");
            undoable.Redo();
        }

        /// <summary>
        /// An index at or past the row count is ignored.
        /// </summary>
        private void SelectAction(int index, bool clear = false)
        {
            if (index < m_Actions.Count)
            {
                this.SelectAction(m_Actions[index], clear);
            }
        }

        /// <summary>
        /// Without clear, the row is only added to the selection and focus stays; with clear, it
        /// replaces the selection and FlashFocusPosition moves focus to its line.
        /// </summary>
        private void SelectAction(MacroActionViewModel action, bool clear = false)
        {
            if (clear && this.SelectedActions.Count > 0)
            {
                this.SelectedActions.Clear();
            }

            if (!this.SelectedActions.Contains(action))
            {
                this.SelectedActions.Add(action);
            }

            var index = m_Actions.IndexOf(action);
            if (clear)
            {
                this.FlashFocusPosition(new FindPosition(FocusPosition) { Line = index });
            }
        }

        private void SelectAllActions()
        {
            this.SelectedActions.Clear();
            foreach (var action in this.Actions)
            {
                this.SelectedActions.Add(action);
            }
        }

        /// <summary>
        /// Keyed by LineNumber so the text follows macro order, not selection order; rows with a
        /// negative LineNumber are left out.
        /// </summary>
        private void CopySelectedActions()
        {
            var actions = new SortedList<uint, MacroActionViewModel>(this.SelectedActions.Count);
            foreach (var action in this.SelectedActions)
            {
                if (action.LineNumber >= 0)
                {
                    actions.Add((uint)action.LineNumber, action);
                }
            }

            // Rows are joined with CRLF. A trailing CRLF is left only when the last row's own text
            // ends with one, and that pair is trimmed.
            var text = string.Join("\r\n", actions.Select(copiedAction => copiedAction.Value.ToClipboardText()));
            if (text.EndsWith("\r\n", StringComparison.Ordinal))
            {
                text = text.Remove(text.Length - 2, 2);
            }

            var clipboard = ServiceProvider.Current.GetService<IClipboard>();
            clipboard.SetText(text);
        }

        /// <summary>
        /// Copy runs first, while the rows are still selected.
        /// </summary>
        private void CutSelectedActions()
        {
            this.CopySelectedActions();
            this.DeleteSelectedActions();
        }

        /// <summary>
        /// Inserts one action per CRLF-separated line, starting at the first selected row, or at
        /// the end when that row is the trailing blank one; blank lines are dropped.
        /// </summary>
        private void PasteActions()
        {
            var clipboard = ServiceProvider.Current.GetService<IClipboard>();
            string text = clipboard.GetText();

            var firstAction = this.SelectedActions.First();
            var currentInsertIndex = this.Macro.Actions.Count;
            if (firstAction != this.m_Actions.SpecialLastAction)
            {
                // LineNumberText counts from 1, so row "5" gives index 4; two pasted lines land at
                // 4 and 5 and push that row down to 6.
                currentInsertIndex = int.Parse(firstAction.LineNumberText) - 1;
            }

            if (text != null)
            {
                var actions = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                this.SelectedActions.Clear();

                foreach (var actionText in actions)
                {
                    // Copied into new variables each pass so every Undoable keeps its own index
                    // and text.
                    var insertIndex = currentInsertIndex;
                    var textToParse = actionText;
                    var undoable = new Undoable(() =>
                    {
                        this.Macro.RemoveAt(insertIndex);
                        this.SelectAction(insertIndex);
                    }, () =>
                    {
                        // The action is parsed anew on each redo, so a redo inserts a new Action
                        // built from the same text.
                        Action action = MacroActionViewModel.ActionFromClipboardText(this.RunnableManager.ActionManager, this.Macro, textToParse);
                        this.Macro.Insert(insertIndex, action);
                        this.SelectAction(insertIndex);
                    }, false);

                    undoable.Redo();

                    this.UndoManager.Add(undoable);
                    ++currentInsertIndex;
                }
            }

            // One Commit after the loop covers every item added for this paste.
            if (this.UndoManager.IsCommitRequired)
            {
                this.UndoManager.Commit("Paste");
            }
        }

        /// <summary>
        /// The trailing blank row is never deleted: if it is the only row selected nothing happens,
        /// and otherwise it is dropped from the selection.
        /// </summary>
        private void DeleteSelectedActions()
        {
            if (SelectedActions.Contains(m_Actions.SpecialLastAction))
            {
                if (SelectedActions.Count == 1) return;

                SelectedActions.Remove(m_Actions.SpecialLastAction);
            }

            // Snapshots each row's action and macro index in ascending line order, before the
            // selection and active row are cleared.
            var selection = (from action in SelectedActions.OrderBy(action => action.LineNumber)
                             select new
                             {
                                 Action = action.Action,
                                 Index = this.Macro.Actions.IndexOf(action.Action),
                             }).ToArray();

            // Cleared before rows are removed, so no row that is about to go stays subscribed.
            ActiveAction = null;
            SelectedActions.Clear();

            var undoable = new Undoable(() =>
            {
                // Undo inserts in ascending order, so each action returns to its first index; for
                // indices 2 and 5, 2 is filled before 5.
                foreach (var item in selection)
                {
                    this.Macro.Insert(item.Index, item.Action);
                    this.SelectAction(selection.Last().Index);
                }
            }, () =>
            {
                // Redo removes from the highest index down, so lower indices stay valid; for
                // indices 2 and 5, 5 goes first.
                foreach (var item in Enumerable.Reverse(selection))
                {
                    this.Macro.RemoveAt(item.Index);
                }

                this.SelectAction(selection.First().Index);
            }, false);

            this.UndoManager.Add(undoable);
            this.UndoManager.Commit("Append action.");
            undoable.Redo();
        }

        private void InsertRowBeforeSelectedActions() => this.InsertRow(true);

        private void InsertRowAfterSelectedActions() => this.InsertRow(false);

        /// <summary>
        /// Inserts a blank action before or after the first selected row; on the trailing blank row
        /// it appends instead and keeps focus on that trailing row.
        /// </summary>
        private void InsertRow(bool beforeSelectedAction)
        {
            MacroActionViewModel activeAction = this.SelectedActions.First();
            if (activeAction == m_Actions.SpecialLastAction)
            {
                this.AppendBlankAction();
                SelectAction(m_Actions.SpecialLastAction, true);
                this.Line = m_Actions.IndexOf(m_Actions.SpecialLastAction);
                this.FlashFocusPosition(FocusPosition);
                return;
            }

            // LineNumber is used as a zero-based index here, so "after" means LineNumber plus one.
            int insert = activeAction.LineNumber;
            if (!beforeSelectedAction) ++insert;

            Action action = new Action(null, String.Empty, String.Empty, String.Empty);
            var undoable = new Undoable(() =>
            {
                // Undo removes the same Action instance and reselects the row that was selected
                // before.
                this.Macro.Remove(action);
                this.SelectAction(activeAction, true);
            }, () =>
            {
                this.Macro.Insert(insert, action);
                this.SelectAction(insert, true);
            }, false);

            this.UndoManager.Add(undoable);
            this.UndoManager.Commit("Append action.");
            undoable.Redo();
        }

        /// <summary>
        /// A leading apostrophe on the label comments a row out; rows where IsComment is already
        /// true are left alone.
        /// </summary>
        private void CommentOutSelectedActions()
        {
            foreach (var action in this.SelectedActions)
            {
                if (!action.IsComment)
                {
                    action.Label = $"'{action.Label}";
                }
            }
        }

        /// <summary>
        /// Drops the first character of the label only on rows where IsComment is true.
        /// </summary>
        private void UnCommentSelectedActions()
        {
            foreach (var action in this.SelectedActions)
            {
                if (action.IsComment)
                {
                    action.Label = action.Label.Substring(1);
                }
            }
        }

        private bool CanFindNextOrPrevious => RunnableSearcher.Options.Find.Length > 0;

        private bool FindNext()
        {
            int line = FocusPosition.Line;
            int offset = RunnableSearcher.Position.Offset;

            if (line >= Macro.Actions.Count)
            {
                line = 0;
                offset = -1;
            }

            RunnableSearcher.Position.Item = Macro;
            RunnableSearcher.Position.Line = line;
            RunnableSearcher.Position.Column = FocusPosition.Column;
            RunnableSearcher.Position.Offset = offset;

            RunnableSearcher.Options.Direction = FindOptions.Directions.Down;
            if (RunnableSearcher.SearchMacro(Macro, true))
            {
                this.MessageBarText = string.Empty;
                FocusPosition = new FindPosition(RunnableSearcher.Position);
                return true;
            }

            this.MessageBarText = $"Find Next: Text \"{RunnableSearcher.Options.Find}\" not found.";

            return false;
        }

        /// <summary>
        /// Searches up from the focused cell. From past the real actions, it starts at the last
        /// action's Arguments column with offset -1.
        /// </summary>
        private void FindPrevious()
        {
            int line = FocusPosition.Line;
            int column = FocusPosition.Column;
            int offset = RunnableSearcher.Position.Offset;

            if (line >= Macro.Actions.Count)
            {
                line = Macro.Actions.Count - 1;
                column = (int)MacroDetailsView.Columns.Arguments;
                offset = -1;
            }

            RunnableSearcher.Position.Item = Macro;
            RunnableSearcher.Position.Line = line;
            RunnableSearcher.Position.Column = column;
            RunnableSearcher.Position.Offset = offset;

            RunnableSearcher.Options.Direction = FindOptions.Directions.Up;
            if (RunnableSearcher.SearchMacro(Macro, true))
            {
                this.MessageBarText = string.Empty;
                FocusPosition = RunnableSearcher.Position;
            }
            else
            {
                this.MessageBarText = $"Find Previous: Text \"{RunnableSearcher.Options.Find}\" not found.";
            }
        }

        /// <summary>
        /// Needs a writable macro and non-empty find and replace strings.
        /// </summary>
        private bool CanReplaceNext => !IsReadOnly && RunnableSearcher.Options.Find.Length > 0 && RunnableSearcher.Options.Replace.Length > 0;

        /// <summary>
        /// A non-zero match length means a previous find located text in the active row, so that
        /// match is replaced before FindNext moves on; with no match yet, the call only finds.
        /// </summary>
        private void ReplaceNext()
        {
            if (RunnableSearcher.Position.Length != 0)
            {
                switch (RunnableSearcher.Position.Column)
                {
                    case (int)MacroDetailsView.Columns.Label:
                        ActiveAction.Label = this.Replace(ActiveAction.Label);
                        break;
                    case (int)MacroDetailsView.Columns.Condition:
                        ActiveAction.Condition = this.Replace(ActiveAction.Condition);
                        break;
                    case (int)MacroDetailsView.Columns.Action:
                        // In the Action column, the replace text names an action, which is looked
                        // up and swapped in whole.
                        var actionInfo = this.RunnableManager.ActionManager.FindActionInfo(RunnableSearcher.Options.Replace);
                        ActiveAction.ActionInfo = actionInfo;
                        break;
                    case (int)MacroDetailsView.Columns.Arguments:
                        int index = RunnableSearcher.Position.Argument;
                        if (index >= 0 && index < ActiveAction.Parameters.Count)
                        {
                            MacroActionParameterViewModel parameter = ActiveAction.Parameters.ElementAt(RunnableSearcher.Position.Argument);
                            parameter.Value = this.Replace(parameter.Value);
                        }

                        break;
                }
            }

            FindNext();
        }

        /// <summary>
        /// Removes the find text's length at the focus offset and inserts the replace text there,
        /// so "abcdef" at offset 2 with "cd" replaced by "XY" gives "abXYef".
        /// </summary>
        private string Replace(string textToUpdate)
        {
            // Yet another setter causing problems.  This one is a bit
            // more obscure, but the page parameter editor has its display position
            // broken when you hit Replace.
            if (FocusPosition.Offset == -1) FocusPosition.Offset = 0;
            textToUpdate = textToUpdate.Remove(FocusPosition.Offset, RunnableSearcher.Options.Find.Length);
            textToUpdate = textToUpdate.Insert(FocusPosition.Offset, RunnableSearcher.Options.Replace);
            return textToUpdate;
        }

        protected override bool CanToggleBreakPoint => this.ActiveAction != null;

        /// <summary>
        /// Flipping IsBreakPoint on the active row reaches OnActiveActionPropertyChanged, which
        /// adds a BreakPoint when the flag becomes true and removes the line's entries when it
        /// becomes false.
        /// </summary>
        protected override void ToggleBreakPoint()
        {
            RunnableBreakPoints.Remove(new BreakPoint(this.Runnable.Name, this.ActiveAction.LineNumber, false));
            this.ActiveAction.IsBreakPoint = !this.ActiveAction.IsBreakPoint;
        }

        /// <summary>
        /// The base call clears the shared collection; each row's flag is then cleared as well.
        /// </summary>
        protected override void ClearAllBreakPoints()
        {
            base.ClearAllBreakPoints();

            foreach (var action in Actions)
            {
                action.IsBreakPoint = false;
            }
        }

        /// <summary>
        /// Run-to-cursor is offered only while paused at a breakpoint with exactly one row
        /// selected; the target is the active row's line.
        /// </summary>
        private bool CanStepToCursor => this.DetailsPane.Frame.Debugger.CurrentDebugState == DebugState.Breakpoint && this.SelectedActions.Count == 1;

        private void StepToCursor()
        {
            this.DetailsPane.Frame.Debugger.RunTo(this.ActiveAction.LineNumber);
        }

        /// <summary>
        /// A breakpoint whose line is at or past the row count is skipped.
        /// </summary>
        private void ApplyExistingBreakPoints()
        {
            foreach (BreakPoint breakPoint in RunnableBreakPoints)
            {
                var lineNumber = breakPoint.LineNumber;
                if (lineNumber < m_Actions.Count)
                {
                    m_Actions[lineNumber].IsBreakPoint = true;
                }
            }
        }

        /// <summary>
        /// Left join of rows to breakpoints by line. Rows with no match get a placeholder whose
        /// RunnableName is empty, so their flag becomes false, and every matched row's flag becomes
        /// true.
        /// </summary>
        private void RefreshBreakPoints()
        {
            var results = from action in this.Actions
                          join macroBreakPoints in this.RunnableBreakPoints on action.LineNumber equals macroBreakPoints.LineNumber into matched
                          let filtered = matched.DefaultIfEmpty(new BreakPoint(string.Empty, -1, false))
                          from macroBreakPoint in filtered
                          select new { action, macroBreakPoint };

            foreach (var result in results)
            {
                result.action.IsBreakPoint = !string.IsNullOrEmpty(result.macroBreakPoint.RunnableName);
            }
        }

        /// <summary>
        /// Only a Reset needs a full refresh; single adds and removes come from this class's own
        /// handler, which has already set the row's flag.
        /// </summary>
        private void OnRunnableBreakPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                this.RefreshBreakPoints();
            }
        }
    }
}
