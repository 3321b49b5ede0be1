/*
 * Presents one read-only, observable list of web services that merges two sources. Plain
 * WebService items come first, in their stored order. They are followed by a TransactionWebService
 * wrapper for every Transaction that has a WebServiceName. Change events from both source
 * collections are mirrored into the merged list. Writes are passed only to the plain WebServices
 * collection, and adding or inserting a transaction wrapper is rejected. Every item in the merged
 * list is hooked to one shared name check, which rejects invalid names and case-insensitive
 * duplicates across both sources. Unsupported operations throw NotSupportedException.
 */
using System;
using System.Collections.Specialized;
using ixrinia.Repository.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ixrinia.CIndex;
using System.Linq;
using ixrinia.Utilities;
using System.Xml.Linq;

namespace ixrinia.Repository
{
    public class CombinedWebServicesCollection : ReadOnlyObservableCollection<WebService>, IDbItemCollection<WebService>
    {
        /// <summary>
        /// The backing list that the read-only base class exposes; only this class mutates it. The
        /// ordering rule (plain services at indexes 0..WebServices.Count-1, transaction wrappers
        /// after) is what FindTransactionWebService depends on.
        /// </summary>
        private ObservableRangedCollection<WebService> m_CombinedWebServices;

        private DbItemCollection<Transaction> Transactions { get; set; }

        private DbItemCollection<WebService> WebServices { get; set; }

        private SyncRecord SyncRecord { get; set; }

        private CombinedWebServicesCollection(DbItemCollection<Transaction> transactions,
            DbItemCollection<WebService> webServices,
            ObservableRangedCollection<WebService> combinedWebServices)
            : base(combinedWebServices)
        {
            m_CombinedWebServices = combinedWebServices;
            Transactions = transactions;
            WebServices = webServices;

            // Both subscriptions keep the merged list in step with its sources; they are never
            // removed.
            WebServices.CollectionChanged += OnWebServicesChanged;
            Transactions.CollectionChanged += OnTransactionsChanged;
        }

        public CombinedWebServicesCollection(DbItemCollection<Transaction> transactions,
            DbItemCollection<WebService> webServices)
            : this(transactions, webServices, new ObservableRangedCollection<WebService>())
        {
        }

        public DbTable DbTable
        {
            get { return WebServices.DbTable; }
        }

        public CIndexDatabase Database
        {
            get { return WebServices.Database; }
        }

        public bool ReadOnly
        {
            get { return WebServices.ReadOnly; }
        }

        public WebService NewWebService(string name)
        {
            // The new item is not added to any collection here; it only gets the duplicate-name
            // check so a name typed before adding is validated against the merged list.
            var webService = new WebService { Name = name };
            webService.NameValidation += WebServiceNameValidation;
            return webService;
        }

        public void LoadItems()
        {
            // Only WebServices is loaded here; Transactions is expected to be loaded already,
            // since its current items are read as-is.
            WebServices.LoadItems();
            var webServices = new List<WebService>(WebServices.Count + Transactions.Count);
            LoadCombinedWebServices(webServices);
            // SetCollection replaces the whole merged list in one step, instead of firing one
            // notification per item.
            m_CombinedWebServices.SetCollection(webServices);
        }

        private void LoadCombinedWebServices(IList<WebService> webServices)
        {
            // Plain services go in first so that their indexes match those in WebServices, which
            // lets the Add and Move handlers reuse source indexes directly.
            foreach (var c in WebServices)
            {
                c.NameValidation += WebServiceNameValidation;
                webServices.Add(c);
            }

            foreach (var t in Transactions)
            {
                // Transactions without a web service name get no wrapper. For example, with 2
                // services and 3 transactions of which one is named, the list holds 3 items.
                if (!string.IsNullOrEmpty(t.WebServiceName))
                {
                    var twebService = new TransactionWebService(t);
                    twebService.NameValidation += WebServiceNameValidation;
                    webServices.Add(twebService);
                }
            }
        }

        public void UnlockItems()
        {
            // Locking and reloading affect only the plain services; the transaction wrappers are
            // built from Transactions and are not touched.
            WebServices.UnlockItems();
        }

        public void ReloadItems()
        {
            WebServices.ReloadItems();
        }

        public WebService ReloadItem(WebService dbItem)
        {
            throw new NotSupportedException();
        }

        public bool SaveItems()
        {
            return WebServices.SaveItems();
        }

        public void AddItem(WebService dbItem)
        {
            // IsInstanceOfType also matches subclasses, so any TransactionWebService-derived item
            // is refused; such entries only appear via Transactions.
            if (typeof (TransactionWebService).IsInstanceOfType(dbItem))
            {
                throw new InvalidOperationException(string.Format("Cannot add '{0}' through this collection.", typeof (TransactionWebService).Name));
            }

            WebServices.AddItem(dbItem);
        }

        public void InsertItem(int index, WebService dbItem)
        {
            if (typeof (TransactionWebService).IsInstanceOfType(dbItem))
            {
                throw new InvalidOperationException(string.Format("Cannot insert '{0}' through this collection.", typeof (TransactionWebService).Name));
            }

            WebServices.InsertItem(index, dbItem);
        }

        public void MoveItem(int oldIndex, int newIndex)
        {
            throw new NotSupportedException();
        }

        public bool DeleteItem(WebService item)
        {
            throw new NotSupportedException();
        }

        private void OnWebServicesChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Move:
                    // Plain services occupy the front of the merged list, so source indexes can be
                    // used unchanged.
                    m_CombinedWebServices.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Add:
                    {
                        // Each handler reads only the first item in NewItems/OldItems, so it
                        // assumes single-item notifications.
                        var webService = e.NewItems[0] as WebService;
                        webService.NameValidation += WebServiceNameValidation;
                        // Inserting at the source index keeps plain services in front of the
                        // transaction wrappers.
                        m_CombinedWebServices.Insert(e.NewStartingIndex, webService);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    {
                        var webService = e.NewItems[0] as WebService;
                        m_CombinedWebServices[e.OldStartingIndex] = webService;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        var webService = e.OldItems[0] as WebService;
                        // The handler is detached so a removed service no longer takes part in
                        // duplicate-name checks.
                        webService.NameValidation -= WebServiceNameValidation;
                        m_CombinedWebServices.Remove(webService);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset in either source rebuilds the entire merged list from scratch,
                    // rehooking name validation on every item.
                    var webServices = new List<WebService>(WebServices.Count + Transactions.Count);
                    LoadCombinedWebServices(webServices);
                    m_CombinedWebServices.SetCollection(webServices);
                    break;
                
            }
        }

        private void OnTransactionsChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        var transaction = (Transaction) e.NewItems[0];
                        // Mirrors LoadCombinedWebServices: only named transactions appear, and new
                        // wrappers are appended at the end after all plain services.
                        if (!string.IsNullOrEmpty(transaction.WebServiceName))
                        {
                            var webService = new TransactionWebService(transaction);
                            webService.NameValidation += WebServiceNameValidation;
                            m_CombinedWebServices.Add(webService);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    {
                        // A replace may rename, add or clear a web service name. The old wrapper
                        // (found by the old name) is removed first, then a wrapper for the new
                        // name is appended or swapped in place.
                        var oldTransaction = (Transaction) e.OldItems[0];
                        var transaction = (Transaction) e.NewItems[0];
                        // The index lookup happens before removal, so it refers to the list as it
                        // stood when the event arrived.
                        int index = FindTransactionWebService(oldTransaction);
                        if (index >= 0 && !string.IsNullOrWhiteSpace(oldTransaction.WebServiceName))
                        {
                            m_CombinedWebServices.RemoveAt(index);
                        }

                        if (!string.IsNullOrWhiteSpace(transaction.WebServiceName))
                        {
                            var newWebService = new TransactionWebService(transaction);
                            newWebService.NameValidation += WebServiceNameValidation;

                            // After the removal above, a wrapper with the new name is normally
                            // absent and the new one is appended. If one still exists, it is
                            // replaced in place and its old handler detached.
                            int newIndex = FindTransactionWebService(transaction);
                            if (newIndex < 0)
                            {
                                if (!string.IsNullOrWhiteSpace(transaction.WebServiceName))
                                {
                                    m_CombinedWebServices.Add(newWebService);
                                }
                            }
                            else
                            {
                                m_CombinedWebServices[newIndex].NameValidation -= WebServiceNameValidation;
                                m_CombinedWebServices[newIndex] = newWebService;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        var transaction = (Transaction) e.OldItems[0];
                    
                        if (!string.IsNullOrEmpty(transaction.WebServiceName))
                        {
                            int index = FindTransactionWebService(transaction);
                            // A named transaction being removed must have a wrapper; not finding
                            // one means the merged list has lost sync, and this is reported by
                            // throwing.
                            if (index == -1)
                            {
                                throw new InvalidOperationException();
                            }
                            m_CombinedWebServices.RemoveAt(index);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    var webServices = new List<WebService>(WebServices.Count + Transactions.Count);
                    LoadCombinedWebServices(webServices);
                    m_CombinedWebServices.SetCollection(webServices);
                    break;

            }
        }

        private int FindTransactionWebService(Transaction transaction)
        {
            // Starts at WebServices.Count because transaction wrappers always follow the plain
            // services; matching is by exact, case-sensitive name and returns the first hit or -1.
            for (int i = WebServices.Count; i < m_CombinedWebServices.Count; i++)
            {
                if (m_CombinedWebServices[i].Name == transaction.WebServiceName)
                {
                    return i;
                }
            }
            return -1;
        }

        private void WebServiceNameValidation(Object sender, NameValidationArgs args)
        {
            WebService webService = (WebService) sender;

            // An invalid name only sets Accepted to false and does not return; the duplicate scan
            // still runs. Accepted is never set to true here, so whatever the caller preset stands
            // when both checks pass.
            if (!Validate.IsValidName(args.Name))
            {
                args.Accepted = false;
            }

            for (int i = 0; i < m_CombinedWebServices.Count; i++)
            {
                // The sender itself is skipped, so renaming an item to a different casing of its
                // own name, such as "Orders" to "orders", is accepted.
                if (webService != m_CombinedWebServices[i] &&
                    string.Compare(m_CombinedWebServices[i].Name, args.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    args.Accepted = false;
                    return;
                }
            }
        }
    }
}
