using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ixrinia.Communications;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    #region MacroActionParameterListHelper

    /// <summary>
    /// This class implements the list of selections that are made available to the user when
    /// editing a single action parameter.
    /// </summary>
    public class MacroActionParameterListHelper
    {
        #region GetListOfBooleans

        /// <summary>
        /// Provides a list of boolean values.
        /// </summary>
        public static IEnumerable<string> GetListOfBooleans()
        {
            // The order matters: index 0 is No and index 1 is Yes.
            return new string[] { "No", "Yes" };
        }

        #endregion
        #region GetListOfConstants

        /// <summary>
        /// Provides a list of constant values given a constant group name.  
        /// </summary>
        /// <remarks>The retrieved constants exclude constants which have been declared as "hidden" in the macro language grammar.</remarks>
        public static IEnumerable<String> GetListOfConstants(string group)
        {
            // Hand all ListOfReturnTypes groups to GetListOfReturnTypes
            if (group.StartsWith("ListOfReturnTypes", StringComparison.Ordinal))
            {
                // These groups carry their values in the group name itself, not in the constants
                // table.
                return GetListOfReturnTypes(group);
            }

            List<string> list = new List<string>();
            DeveloperApp app = (DeveloperApp)Application.Current;
            foreach (Constant constant in ((IParserEnvironment)app.Frame.RuntimeEnvironment).Builtins.Constants)
            {
                // The match is case-sensitive and exact. An unknown group yields an empty list,
                // not null.
                if (!constant.IsHidden && (constant.Group == group))
                {
                    list.Add(constant.Name);
                }
            }
            return list.AsReadOnly();
        }
        #endregion
        #region GetListOfConnections

        /// <summary>
        /// Filled on first use and reused after that. Because it holds the repository's live
        /// collection, later changes still show up, but a different repository would not be picked
        /// up.
        /// </summary>
        private static IEnumerable<Connection> s_ListOfConnections = null;

        /// <summary>
        /// Provides a list of connections.
        /// </summary>
        public static IEnumerable<Connection> GetListOfConnections()
        {
            if (s_ListOfConnections == null)
            {
                SidRepository repository = ServiceProvider.Current.GetService<SidRepository>();
                s_ListOfConnections = repository.ConnectionManager.Connections;
            }
            return s_ListOfConnections;
        }
        #endregion
        #region GetListOfMacros

        private static IEnumerable<Runnable> s_ListOfMacros = null;

        /// <summary>
        /// Provides a list of available macros from the runnable manager.
        /// </summary>
        public static IEnumerable<Runnable> GetListOfMacros()
        {
            if (s_ListOfMacros == null)
            {
                SidRepository repository = ServiceProvider.Current.GetService<SidRepository>();
                // The filtered collection wraps the live runnables, so only macros are listed and
                // additions appear without rebuilding the cache.
                s_ListOfMacros = new FilteredObservableCollection<Runnable>(repository.RunnableManager.Runnables, (runnable) =>
                {
                    return !runnable.IsScript;
                });
            }
            return s_ListOfMacros;
        }
        #endregion
        #region GetListOfMacrosAndScripts

        private static IEnumerable<Runnable> s_ListOfMacrosAndScripts = null;

        /// <summary>
        /// Providesa a list of available macros and scripts from the runnable manager.
        /// </summary>
        public static IEnumerable<Runnable> GetListOfMacrosAndScripts()
        {
            if (s_ListOfMacrosAndScripts == null)
            {
                SidRepository repository = ServiceProvider.Current.GetService<SidRepository>();
                s_ListOfMacrosAndScripts = repository.RunnableManager.Runnables;
            }
            return s_ListOfMacrosAndScripts;
        }

        #endregion
        #region GetListOfMacroLabels

        /// <summary>
        /// Provides a list of labels extracted from the given macro.
        /// </summary>
        public static IEnumerable<string> GetListOfMacroLabels(ActionParameter param)
        {
            return InternalGetListOfMacroLabels(param).AsReadOnly();
        }

        #endregion
        #region GetListOfResumeLabels

        /// <summary>
        /// Provides a list of labels extracted from the given macro plus "Next".
        /// </summary>
        public static IEnumerable<string> GetListOfResumeLabels(ActionParameter param)
        {
            List<string> list = InternalGetListOfMacroLabels(param);
            // Next always comes first, ahead of the macro's labels, which keep their action order.
            list.Insert(0, "Next");
            return list.AsReadOnly();
        }
        #endregion
        #region GetListOfReturnTypes

        /// <summary>
        /// Provides a list of return types given a group name.  
        /// </summary>
        /// <remarks>The types follow the first ':' of the group name and are separated by ';'.</remarks>
        public static IEnumerable<string> GetListOfReturnTypes(string group)
        {
            List<string> localReturnTypes = new List<string>();

            string strTypes = string.Empty;
            // Only the text between the first and second colon is used. For example,
            // "ListOfReturnTypes:Int;Str" gives "Int" and "Str".
            string[] strGroups = group.Split(new char[] { ':' });
            if (strGroups.Length > 1)
            {
                strTypes = strGroups[1].ToString();
            }

            // With no colon, strTypes stays empty and Split returns one empty string, so the list
            // holds a single empty entry. Empty segments such as "a;;b" are kept as well.
            string[] strTypesSpearated = strTypes.Split(new char[] { ';' });
            foreach (string ss in strTypesSpearated)
            {
                localReturnTypes.Add(ss);
            }
            return localReturnTypes.AsReadOnly();
        }
        #endregion

        #region GetListOfAddedForms

        private static IEnumerable<ScreenRecord> s_ListOfAddedForms = null;

        /// <summary>
        /// Provides a list of added forms for testing.
        /// </summary>
        public static IEnumerable<ScreenRecord> GetListOfAddedForms()
        {
            if (s_ListOfAddedForms == null)
            {
                SidRepository repository = ServiceProvider.Current.GetService<SidRepository>();
                // Only records whose ScreenID is marked as an added form are kept, and the live
                // filter tracks any later changes to the records.
                s_ListOfAddedForms = new FilteredObservableCollection<ScreenRecord>(repository.ScreenRecords, (record) =>
                    {
                        return record.ScreenID.IsAddedForm;
                    });
            }
            return s_ListOfAddedForms;
        }

        #endregion

        #region Utilities
        #region InternalRetrieveListOfMacroLabels

        /// <summary>
        /// Returns a list of defined labels within a macro.
        /// </summary>
        /// <returns>The labels of the owning macro's actions, in action order.</returns>
        private static List<string> InternalGetListOfMacroLabels(ActionParameter param)
        {
            List<string> list = new List<string>();

            // Retrieve the owning macro.  It must be a real macro because this method is never called if the macro
            // is library macro.
            Macro macro = param.Owner.Owner;

            // Go through all defined actions within the macro.
            foreach (Runtime.Action action in macro.Actions)
            {
                // Actions without a label are skipped, but repeated labels are kept as they are. A
                // null Label would throw here.
                if (action.Label.Length != 0)
                {
                    list.Add(action.Label);
                }
            }
            return list;
        }

        #endregion
        #endregion
    }

    #endregion
}
