using System;
using System.Collections.Generic;

namespace ixrinia.Repository.Interfaces
{
    /// <summary>
    /// A solution's repository (the shared .sid file and the user's local one): screen IDs and
    /// stored screens, runnables, connections and the recognition rules.
    /// </summary>
    public interface IRepository
    {
        string SharedFileName { get; }
        string LocalFileName { get; }

        IEnumerable<IScreenID> ScreenIDs { get; }
        IScreenID DefaultScreenID { get; }

        /// <summary>
        /// The stored screen of a screen ID; null when there is none.
        /// </summary>
        IScreenRecord FindByScreenID(IScreenID screenID);

        IRunnableManager RunnableManager { get; }
        IConnectionManager ConnectionManager { get; }
        ITransactionRules Transactions { get; }

        ICategoryRules Categories { get; }
        IComboFieldRules ComboFields { get; }
        ICheckFieldRules CheckFields { get; }
        ISubfileRules Subfiles { get; }
        IBorderRules Borders { get; }
        IFilterRules Filters { get; }
        IGeneralRules General { get; }
        IPolicyRules Policies { get; }
        IPromptButtonRules PromptButtons { get; }
        IChangeManagementRules ChangeManagementRules { get; }

        /// <summary>
        /// Raised when another user or process has changed records of the repository.
        /// </summary>
        event EventHandler<SyncRecordUpdatedEventArgs> SyncRecordUpdated;
    }
}
