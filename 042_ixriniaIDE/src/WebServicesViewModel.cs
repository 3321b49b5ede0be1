/*
 * Lists the web services held by WebServiceRules for the IDE, creating, duplicating, saving and
 * deleting them through the shared collection base class. Transaction web services are shown but
 * treated as read-only. They never count as modified, they block duplication and deletion when
 * selected, and they disable the properties view. New and duplicated items get names made unique
 * against the listed services.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    public class WebServicesViewModel : DbItemCollectionViewModel<WebService, WebServiceViewModel>
    {
        private readonly WebServiceRules m_WebServiceRules;

        /// <summary>
        /// Resolves the repository from the current service provider, so this constructor must be
        /// called inside a scope where a provider has been pushed.
        /// </summary>
        public WebServicesViewModel(IDetailsPaneViewModel detailsPane, WebServiceRules webServiceRules) :
            this(detailsPane, ServiceProvider.Current.GetService<IRepository>(), webServiceRules)
        {
        }

        public WebServicesViewModel(IDetailsPaneViewModel detailsPane, IRepository repository, WebServiceRules webServiceRules) :
            base(detailsPane, webServiceRules.WebServices, webService => new WebServiceViewModel(repository, webService))
        {
            m_WebServiceRules = webServiceRules;
            // Keeps IsPropertiesViewEnabled in step with the selection, since that property is
            // computed from it.
            SelectedViewModels.CollectionChanged += SelectedViewModels_CollectionChanged;
        }

        private bool m_IsFocused = true;
        public bool IsFocused
        {
            get { return m_IsFocused; }
            set
            {
                if (value != m_IsFocused)
                {
                    m_IsFocused = value;
                    OnPropertyChanged("IsFocused");
                }
            }
        }

        public override string Title
        {
            get { return UIStrings.WebServices; }
        }

        /// <summary>
        /// True only when exactly one service is selected and it is not a transaction service.
        /// </summary>
        public bool IsPropertiesViewEnabled
        {
            get
            {
                if (SelectedViewModels.Count != 1)
                    return false;
                return SelectedViewModels.All(webservice => !webservice.IsTransaction);
            }
        }

        public ObservableCollection<WebServiceViewModel> SelectedWebServices
        {
            get { return SelectedViewModels; }
        }

        public ReadOnlyCollection<WebServiceViewModel> WebServices
        {
            get { return ViewModels; }
        }

        /// <summary>
        /// Transaction services never count as modified. Any other service counts if it is changed,
        /// deleted or not yet persistent.
        /// </summary>
        protected override bool IsModified(WebService model)
        {
            if (model is TransactionWebService)
                return false;
            return model.IsChanged || model.IsDeleted || !model.IsPersistent;
        }

        /// <summary>
        /// Any transaction service in the selection disables duplication here and deletion below;
        /// only otherwise does the base rule decide.
        /// </summary>
        protected override bool CanDuplicate
        {
            get
            {
                if (!SelectedViewModels.All(webservice => !webservice.IsTransaction))
                    return false;
                return base.CanDuplicate;
            }
        }

        protected override bool CanDelete
        {
            get
            {
                if (!SelectedViewModels.All(webservice => !webservice.IsTransaction))
                    return false;
                return base.CanDelete;
            }
        }

        protected override void InternalSave()
        {
            // The rules are saved before the base save runs.
            m_WebServiceRules.Save();
            base.InternalSave();
        }

        protected override WebService CreateNew()
        {
            string name = NextUniqueName("WebService");
            return m_WebServiceRules.NewWebService(name);
        }

        /// <summary>
        /// The copy is renamed using the original's name as the base for a unique name.
        /// </summary>
        protected override WebService CreateDuplicate(WebService originalModel)
        {
            WebService duplicateModel = base.CreateDuplicate(originalModel);
            duplicateModel.Name = NextUniqueName(originalModel.Name);
            return duplicateModel;
        }

        private string NextUniqueName(string name)
        {
            // Candidates are checked against the names of the currently listed view models.
            IEnumerable<string> uniqueName = WebServices.Select(webservice => webservice.Name);
            return UniqueNameGenerator.NextUniqueStrictName(uniqueName, name);
        }

        private void SelectedViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsPropertiesViewEnabled");
        }
    }
}
