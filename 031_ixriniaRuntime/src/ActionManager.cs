using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ixrinia.Objects;
using ixrinia.Runtime.Actions;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Manages the action resource; controls the translation of action instructions from text to class
    /// instances and the management of action name strings. 
    ///
    /// </summary>
    /// <remarks>
    /// A singleton instance of this class is maintained by the Newlook Runtime.
    /// </remarks>
    public class ActionManager
    {
        private List<ActionInfo> m_RegisteredActions;
        private ActionInfo m_UnsupportedActionInfo;

        public ActionManager()
        {
            m_RegisteredActions = new List<ActionInfo>();
            m_UnsupportedActionInfo = new UnSupportedAction();
            // Instances are created for every type in this assembly that qualifies through
            // IsActionAttributeDefined.
            RegisterActionsInAssembly(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Gets a enumerable collection of known action instances. May be empty if no action instances have been
        /// registered.
        /// </summary>
        public List<ActionInfo> Actions => m_RegisteredActions;

        /// <summary>
        /// Returns the ActionInfo instance associated with the given name parameter. Matching is performed 
        /// in a case insensitive manner.
        /// </summary>
        /// <param name="name">
        /// The action name to find.
        /// </param>
        /// <returns>
        /// The found action information object or null if not found.
        /// </returns>
        public ActionInfo FindActionInfo(string name)
        {
            foreach (ActionInfo action in Actions)
            {
                // The first registered match wins; duplicate names registered later can never be
                // found.
                if (string.Compare(action.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return action;
                }
            }

            return null;
        }

        /// <summary>
        /// Registers the presented <see cref="ActionInfo"/> instance with the action manager.
        /// </summary>
        /// <param name="actionInfo">
        /// The action information to be registered.
        /// </param>
        public virtual void RegisterAction(ActionInfo actionInfo)
        {
            // No duplicate check is made, so registering the same name twice leaves the later one
            // hidden.
            m_RegisteredActions.Add(actionInfo);
        }

        /// <summary>
        /// Generates a new Macro.Action to match the given action name string or action instruction. If
        /// a new action instance is required then the generated action will be fully configured for
        /// basic macro execution otherwise the action information will be awaiting further parameter
        /// data.
        /// </summary>
        /// <param name="buffer">
        /// The action name on set of action instruction details from which to build the action.
        /// </param>
        /// <returns>
        /// A new instance of a Macro.Action.
        /// </returns>
        public Action BuildAction(string buffer)
        {
            return BuildAction(buffer, InitType.CREATE_FROM_BUFFER);
        }

        /// <summary>
        /// Generates a new Macro.Action to match the given action name string or action instruction. If
        /// a new action instance is required then the generated action will be fully configured for
        /// basic macro execution otherwise the action information will be awaiting further parameter
        /// data.
        /// </summary>
        /// <param name="buffer">
        /// The action name on set of action instruction details from which to build the action.
        /// </param>
        /// <param name="initType">
        /// How the new action is to be initialised.<br/>
        /// A value of CREATE_FROM_NAME indicates that the action should be a new action of the
        /// specified name. A value of CREATE_FROM_BUFFER indicates that the action instance should
        /// be build from the given buffer string.
        /// </param>
        /// <returns>
        /// A new instance of a Macro.Action.
        /// </returns>
        public Action BuildAction(string buffer, InitType initType)
        {
            return initType == InitType.CREATE_FROM_NAME
                ? CreateFromActionName(buffer)
                : CreateFromBuffer(buffer);
        }

        /// <summary>
        /// Creates a blank macro action leaving it to the caller to complete.
        /// </summary>
        /// <returns>
        /// A new instance of a Macro.Action.
        /// </returns>
        public Action BuildBlankAction()
        {
            return new Action();
        }

        public void RegisterActionsInAssembly(Assembly assembly)
        {
            var actionTypes = assembly.GetTypes().ToList()
                .Where(IsActionAttributeDefined);

            foreach (var actionType in actionTypes)
            {
                RegisterAction((ActionInfo) Activator.CreateInstance(actionType));
            }
        }

        private static bool IsActionAttributeDefined(Type type)
        {
            // All three checks are needed: the attribute marks the type, ActionInfo is the base
            // class to cast to, and a public parameterless constructor lets Activator create it.
            return type.IsDefined(typeof(NewlookActionAttribute), inherit: false)
                   && type.IsClass && type.IsSubclassOf(typeof(ActionInfo))
                   && type.GetConstructor(Type.EmptyTypes) != null;
        }

        //
        // Construct an action based upon its given name string and initialise its 
        // default parameters.
        private Action CreateFromActionName(string name)
        {
            ActionInfo actionInfo = FindActionInfo(name);
            if (actionInfo == null)
                throw new NewlookRuntimeException();

            Action action = new Action(actionInfo, "", "", "");

            // Defaults are applied a second time after the constructor's load of the empty
            // parameter text, so every value ends up at its type default.
            actionInfo.InitialiseParameters(action);

            return action;
        }

        //
        // Construct an action instance from the presented action statement buffer.
        // This differs from BuildBlankAction in that the parameter list is immediately 
        // initialised.
        private Action CreateFromBuffer(string buffer)
        {
            // Expected form: "label","condition","name",params. Any missing trailing field is left
            // empty.
            int index = 0;
            int sourceLen = buffer.Length;

            // Extract macro label text
            string label = StringHelper.ParseQuotes(buffer, index, out index);
            string condition = string.Empty;

            // Extract macro condition text
            if (index < sourceLen && buffer[index] == ',')
            {
                index = StringHelper.SkipSpaces(buffer, ++index);
                condition = StringHelper.ParseQuotes(buffer, index, out index);
            }

            // Parse action name text
            string actionName = string.Empty;
            if (index < sourceLen && buffer[index] == ',')
            {
                index = StringHelper.SkipSpaces(buffer, ++index);
                actionName = StringHelper.ParseQuotes(buffer, index, out index);
            }

            // If we do not have an action get out early
            if (!string.IsNullOrEmpty(actionName))
            {
                ActionInfo info = FindActionInfo(actionName);
                if (info != null)
                {
                    // Everything after the name, including the leading comma, is passed on;
                    // LoadParameters skips that comma.
                    string parameters = buffer.Substring(index);
                    return new Action(info, label, condition, parameters);
                }
                // Unknown action names are kept as the parameter text of the unsupported action,
                // so the step is not lost.
                return new Action(m_UnsupportedActionInfo, label, condition, actionName);
            }

            // No action name means a label-only or comment line with no ActionInfo.
            return new Action(null, label, condition, actionName);
        }
    }



}
