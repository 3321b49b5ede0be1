/*
 * Applies one converted user action to the screens held by the display manager. ProcessFields
 * finds the screen and field the action targets, either by the requested screen type or by
 * searching. It then moves focus, assigns the screen's variables and hands the action to SendKey.
 * Parenthesized actions become events queued on the event queue: screen paging events, or field
 * events such as paging, selection changes, emulated navigation keys and tree selection. A buddy
 * control is driven when a field event is intercepted. Brace actions are issued as keys. The
 * display manager, event queue and key issuer are injected once and shared by every call.
 */
using System;
using System.Linq;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using obderio.Web;
using static System.Convert;

namespace obderio.Utility
{
    public class ProcessInputHandler : IProcessInputHandler
    {
        public ProcessInputHandler(DisplayManager displayManager, IEventQueue eventQueue, IKeyIssuer keyIssuer)
        {
            DisplayManager = displayManager;
            EventQueue = eventQueue;
            KeyIssuer = keyIssuer;
        }

        /// <summary>
        /// Does nothing when no screen holds the field or when the screen is transitional. Focus is
        /// applied and screen variables are assigned before any event or key, so handlers see the
        /// updated state.
        /// </summary>
        public void ProcessFields(ActionConversionResult action)
        {
            var screen = FindTargetScreen(action.InputScreen, action.InputFieldID, out var field);
            if (screen == null)
            {
                return;
            }

            if (screen.Transitional)
            {
                return;
            }

            ApplyFocusToScreen(action);
            screen.AssignVariables();

            if (field == null)
            {
                SendKey(screen, action);
            }
            else
            {
                SendKey(screen, field, action);
            }
        }

        /// <summary>
        /// An explicitly requested screen wins even when the field is missing there: that screen is
        /// returned with inputField null. Otherwise, or when the requested screen is null, the
        /// active screen is searched first and then the master, and null is returned when neither
        /// has the field. Example: a request for neither screen type, with field 7 present only on
        /// the master, returns the master and that field.
        /// </summary>
        public Screen FindTargetScreen(InputScreenType inputScreen, int fieldID, out Field inputField)
        {
            var activeScreen = DisplayManager.ActiveScreen;
            var masterScreen = DisplayManager.MasterScreen;
            inputField = null;

            if (inputScreen == InputScreenType.ActiveScreen && activeScreen != null)
            {
                inputField = activeScreen.FindFieldById((uint)fieldID);
                return activeScreen;
            }
            if (inputScreen == InputScreenType.MasterScreen && masterScreen != null)
            {
                inputField = masterScreen.FindFieldById((uint)fieldID);
                return masterScreen;
            }

            if (activeScreen != null)
            {
                inputField = activeScreen.FindFieldById((uint)fieldID);
            }

            if (inputField != null)
            {
                return activeScreen;
            }

            if (masterScreen != null)
            {
                inputField = masterScreen.FindFieldById((uint)fieldID);
            }

            if (inputField != null)
            {
                return masterScreen;
            }

            return null;
        }

        public void ApplyFocusToScreen(ActionConversionResult action)
        {
            Field focusField = null;

            //Since the form does not handle dataable field focus, it skips over it and finds the first input field
            if (-1 == action.InputFocusID)
            {
                return;
            }

            // If the screen is found but the field is not, ActiveControl is cleared to null below.
            var targetFocusScreen = FindTargetScreen(action.FocusScreen, action.InputFocusID, out focusField);

            //Catering for web because the form will focus the first cell.
            if (focusField is DataGridField dataGridField)
            {
                // Moves the grid's row and column indices to the cell that GetCellByAction
                // chooses. When no cell is found, the indices are left as they were.
                var cell = GetCellByAction(dataGridField, action);

                if (cell != null)
                {
                    dataGridField.RowIndex = cell.RowIndex;
                    dataGridField.ColIndex = cell.ColumnPtr.Index;
                }
            }

            if (targetFocusScreen != null)
            {
                targetFocusScreen.ActiveControl = focusField;
            }
        }

        /// <summary>
        /// Selects the page and requests data from its first row: page 3 with a BlockSize of 50
        /// requests from row 150. Negative pages and grids without a source are ignored.
        /// </summary>
        private void RequestOpenAccessDataSourcesRange(DataGridField dataGridField, int pageNumber)
        {
            if (dataGridField.DataGridSource == null || pageNumber < 0)
            {
                return;
            }

            dataGridField.OpenAccessDataSource.ActivePage = pageNumber;
            dataGridField.DataGridSource.Request(pageNumber * dataGridField.BlockSize);
        }

        /// <summary>
        /// Get a cell by row and column index.
        /// </summary>
        private static DataGridCell GetCellByRowIndexColumnIndex(DataGridField dataGridField, int rowIndex, int columnIndex)
        {
            // Out-of-range rows or columns give null instead of throwing.
            if (rowIndex < 0 || rowIndex >= dataGridField.Rows.Count || columnIndex < 0 || columnIndex >= dataGridField.Columns.Count)
            {
                return null;
            }

            return dataGridField.Rows[rowIndex]?.FindCellByColumnIndex(columnIndex);
        }

        /// <summary>
        /// Tries the focus row and column first, then the input row and column, and finally the
        /// first cell of the input row that is not read-only. Returns null when all of these fail.
        /// Example: focus (-1,-1) with input row 2 and column 9 on a 5-column grid falls through to
        /// row 2's first editable cell.
        /// </summary>
        private static IDataGridCell GetCellByAction(DataGridField dataGridField, ActionConversionResult action)
        {
            IDataGridCell cell = GetCellByRowIndexColumnIndex(dataGridField, action.InputFocusRow, action.InputFocusColumn);

            if (cell != null)
            {
                return cell;
            }

            cell = GetCellByRowIndexColumnIndex(dataGridField, action.InputRow, action.InputColumn);

            if (cell == null && action.InputRow >= 0 && action.InputRow < dataGridField.Rows.Count)
            {
                cell = dataGridField.Rows[action.InputRow].FirstOrDefault(rowCell => !rowCell.ReadOnly);
            }

            return cell;
        }

        private void SendKey(Screen targetScreen, ActionConversionResult action)
        {
            SendKey(targetScreen, null, action);
        }

        private void TriggerScreenEvent(Screen targetScreen, ActionConversionResult action)
        {
            // The action name is stripped of its parentheses and looked up among Screen's
            // properties. An unknown name gives -1, which matches no case. Only the four paging
            // events are queued, and they are queued with no field.
            var eventName = action.InputAction.Trim('(', ')');
            var objectMeta = ObjectMetaInfoRegistry.Get(typeof(Screen));
            var propCode = objectMeta.Properties[eventName]?.PropertyCode ?? -1;
            var screenPropCode = (ScreenPropertyCodes)propCode;

            switch (screenPropCode)
            {
                case ScreenPropertyCodes.OnOpenAccessPreviousPaging:
                case ScreenPropertyCodes.OnOpenAccessNextPaging:
                case ScreenPropertyCodes.OnOpenAccessFirstPaging:
                case ScreenPropertyCodes.OnOpenAccessLastPaging:
                    {
                        EventQueue.TriggerEvent(targetScreen, null, screenPropCode);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns false when the queue did not intercept the event, which makes SendKey return
        /// early. When the event is intercepted and the field has a buddy control on the screen,
        /// the buddy is driven. An extended buddy gets its property set and marked modified if it
        /// has that property, then receives focus and the configured key when that key is positive.
        /// A plain buddy gets Enter.
        /// </summary>
        private bool TriggerActionFieldEvent(Screen targetScreen, Field actionField, int eventCode)
        {
            var triggerResult = TriggerResult.Intercepted;
            triggerResult = EventQueue.TriggerEvent(targetScreen, actionField, (FieldPropertyCodes)eventCode);

            if (triggerResult != TriggerResult.Intercepted)
            {
                return false;
            }

            var buddyField = actionField as IBuddyFacet;
            var buddyControl = buddyField != null ? targetScreen.GetBuddyControl(buddyField) : null;

            if (buddyControl == null)
            {
                return true;
            }

            if (actionField is IExtendedBuddyFacet extendedBuddyActionField)
            {
                if (buddyControl.HasProperty(extendedBuddyActionField.BuddyProperty))
                {
                    buddyControl.SetProperty(extendedBuddyActionField.BuddyProperty, extendedBuddyActionField.BuddyValue);
                    buddyControl.HostField.FieldFormatWord.IsModifiedDataTag = true;
                }

                if ((int)extendedBuddyActionField.BuddyKey > 0)
                {
                    targetScreen.ActiveControl = buddyControl;
                    DisplayManager.Update((VirtualKey)extendedBuddyActionField.BuddyKey, buddyControl, null);
                }
            }
            else
            {
                DisplayManager.Update(VirtualKey.Enter, buddyControl, null);
            }

            return true;
        }

        public bool TriggerActionFieldEvent(Screen targetScreen, Field actionField, ActionConversionResult action)
        {
            // The two named cases match the raw action text, parentheses included. Any other
            // action is resolved through the field's property metadata, where an unknown name
            // gives -1. The result is true except on the paths that go through the int overload,
            // which return that overload's result.
            switch (action.InputAction)
            {
                case "(OnOpenAccessPaging)":

                    TriggerOpenAccessPaging(targetScreen, actionField, action);
                    break;

                case "(OnSelChanged)":

                    TriggerOnSelChangedEvent(targetScreen, actionField);
                    break;

                default:

                    var eventName = action.InputAction.Trim('(', ')');
                    int eventCode;

                    eventCode = actionField.ObjectMetaInfo.Properties[eventName]?.PropertyCode ?? -1;
                    switch ((FieldPropertyCodes)eventCode)
                    {
                        //Special native events that require user interactions to be emulated.
                        case FieldPropertyCodes.UserKeyPreview:
                        case FieldPropertyCodes.UserKeyNextNewField:
                            {
                                // Navigation events send the matching action key to the field
                                // before the event is queued, emulating the key press the event
                                // stands for.
                                actionField.SendActionKey(Actions.ctl_act_TabNext);
                                EventQueue.TriggerEvent(targetScreen, actionField, (FieldPropertyCodes)eventCode);
                                break;
                            }
                        case FieldPropertyCodes.UserKeyNextField:
                            {
                                // Lost focus is queued first. The event then goes through the int
                                // overload so that a buddy control can react, and that overload's
                                // result is returned.
                                EventQueue.TriggerEvent(targetScreen, actionField, FieldPropertyCodes.OnLostFocus);
                                return TriggerActionFieldEvent(targetScreen, actionField, eventCode);
                            }
                        case FieldPropertyCodes.UserKeyPrevious:
                        case FieldPropertyCodes.UserKeyPreviousField:
                            {
                                actionField.SendActionKey(Actions.ctl_act_TabPrevious);
                                EventQueue.TriggerEvent(targetScreen, actionField, (FieldPropertyCodes)eventCode);
                                break;
                            }
                        case FieldPropertyCodes.UserKeyDown:
                            {
                                actionField.SendActionKey(Actions.ctl_act_Next);
                                EventQueue.TriggerEvent(targetScreen, actionField, (FieldPropertyCodes)eventCode);
                                break;
                            }
                        case FieldPropertyCodes.UserKeyUp:
                            {
                                actionField.SendActionKey(Actions.ctl_act_Previous);
                                EventQueue.TriggerEvent(targetScreen, actionField, (FieldPropertyCodes)eventCode);
                                break;
                            }
                        case FieldPropertyCodes.UserKeyTreeSelChanged:
                            {
                                //Special implementation for TreeView
                                var treeField = (DataGridField)actionField;
                                // The field must be a DataGridField, or the cast throws. The cell
                                // shows the old option while the event runs. Unless the handler
                                // returns Processed or Continue, the cell then takes LastOption
                                // and Enter is sent to the field.
                                treeField.GridOptions.LastOption = action.LastOption;
                                var cell = GetCellByAction(treeField, action);

                                if (cell != null)
                                {
                                    cell.Text = action.OldOptionValue;
                                }

                                var triggerResult = EventQueue.TriggerEvent(targetScreen, actionField, FieldPropertyCodes.UserKeyTreeSelChanged);

                                if (triggerResult != TriggerResult.Processed && triggerResult != TriggerResult.Continue)
                                {
                                    if (cell != null)
                                    {
                                        cell.Text = action.LastOption;
                                    }

                                    DisplayManager.Update(VirtualKey.Enter, actionField, null);
                                }

                                break;
                            }
                        default:
                            {
                                // Only positive codes are dispatched; zero or -1 fall through, and
                                // the method returns true.
                                if (eventCode > 0)
                                {
                                    return TriggerActionFieldEvent(targetScreen, actionField, eventCode);
                                }

                                break;
                            }
                    }

                    break;
            }

            return true;
        }

        private void TriggerOpenAccessPaging(Screen targetScreen, Field actionField, ActionConversionResult action)
        {
            if (actionField is DataGridField dataGridField)
            {
                // OldOptionValue carries the page number; Convert.ToInt32 gives 0 for null and
                // throws FormatException for non-numeric text.
                RequestOpenAccessDataSourcesRange(dataGridField, ToInt32(action.OldOptionValue));
            }
        }

        /// <summary>
        /// Queues the parent's OnSelChanging first. Unless that returns Processed, the tab page or
        /// nav group becomes the parent's active index and the parent's own OnSelChanged code is
        /// queued. If that is also not Processed, the generic FieldPropertyCodes.OnSelChanged is
        /// queued as well.
        /// </summary>
        private void TriggerOnSelChangedEvent(Screen targetScreen, Field actionField)
        {
            var parentInfo = ObjectMetaInfoRegistry.Get(actionField.FieldParent);
            var changingPropInfo = parentInfo.Properties["OnSelChanging"];
            var changedPropInfo = parentInfo.Properties["OnSelChanged"];
            var triggerResult = EventQueue.TriggerEvent(targetScreen, actionField.FieldParent, changingPropInfo.PropertyCode);

            if (triggerResult != TriggerResult.Processed)
            {
                if (actionField is ITabPageField && actionField.FieldParent is ITabControlField tabControlField)
                {
                    tabControlField.ActivePageIndex = ((ITabPageField)actionField).Index;
                }
                else if (actionField is ISmartNavGroupField && actionField.FieldParent is ISmartNavField smartNavField)
                {
                    smartNavField.ActiveGroupIndex = ((ISmartNavGroupField)actionField).Index;
                }

                triggerResult = EventQueue.TriggerEvent(targetScreen, actionField.FieldParent, changedPropInfo.PropertyCode);

                if (triggerResult != TriggerResult.Processed)
                {
                    EventQueue.TriggerEvent(targetScreen, actionField.FieldParent, FieldPropertyCodes.OnSelChanged);
                }
            }
        }

        /// <summary>
        /// With no field, only screen paging events are possible and the result is always true.
        /// </summary>
        private bool TriggerEvents(Screen targetScreen, Field actionField, ActionConversionResult action)
        {
            if (actionField == null)
            {
                TriggerScreenEvent(targetScreen, action);
            }
            else
            {
                return TriggerActionFieldEvent(targetScreen, actionField, action);
            }

            return true;
        }

        /// <summary>
        /// Actions starting with "(" are events. Actions starting with "{" are key sequences that
        /// KeyParser parses and that are issued in order. Other text does nothing, and a false
        /// event result returns early.
        /// </summary>
        private void SendKey(Screen targetScreen, Field actionField, ActionConversionResult action)
        {
            if (action.InputAction.StartsWith("(", StringComparison.Ordinal) && TriggerEvents(targetScreen, actionField, action) == false)
            {
                return;
            }

            if (action.InputAction.StartsWith("{", StringComparison.Ordinal))
            {
                foreach (var keyToIssue in KeyParser.ParseKeys(action.InputAction))
                    KeyIssuer.IssueKey(keyToIssue);
            }
        }

        private IKeyIssuer KeyIssuer { get; }
        private DisplayManager DisplayManager { get; }
        private IEventQueue EventQueue { get; }
    }
}
