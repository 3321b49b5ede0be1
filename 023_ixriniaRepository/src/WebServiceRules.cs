/*
 * Manages the web services held in a repository view. It wraps the view in a DbItemCollection and
 * creates, saves and loads services, and exports or imports them as XML. Services created by
 * NewWebService get a duplicate-name check that compares names, ignoring case, against the other
 * non-deleted services in the collection. Import builds WebService objects from the export form,
 * passes them to Importer with the dispatcher, and then saves through the dispatcher. A static
 * check reports the names of services that are duplicated, badly named, or have duplicate or badly
 * named arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Resources;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class WebServiceRules : IWebServiceRules
    {
        public WebServiceRules(IRepositoryView<WebService> webServicesView, IDispatcher dispatcher)
        {
            m_WebServices = new DbItemCollection<WebService>(webServicesView);
            m_Dispatcher = dispatcher;
        }

        private readonly DbItemCollection<WebService> m_WebServices;

        private readonly IDispatcher m_Dispatcher;

        /// <summary>
        /// Rejects the name when another non-deleted service in the collection has it, ignoring
        /// case; the sender is the service being validated and is skipped.
        /// </summary>
        private void WebServiceNameValidation(object sender, NameValidationArgs args)
        {
            var target = (WebService)sender;

            foreach (var otherWebService in m_WebServices)
            {
                if (target != otherWebService && !otherWebService.IsDeleted && string.Compare(otherWebService.Name, args.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    args.Accepted = false;
                    return;
                }
            }
        }

        public virtual DbItemCollection<WebService> WebServices
        {
			get { return m_WebServices; }
		}

        /// <summary>
        /// Returns the same collection as WebServices but is not virtual, so it still gives this
        /// field when WebServices is overridden.
        /// </summary>
        public DbItemCollection<WebService> SourceWebServices
        {
            get { return m_WebServices; }
        }

		IEnumerable<IWebService> IWebServiceRules.WebServices
		{
			get
			{
				// Presents the collection as IWebService, with a cast supplied for each direction.
				return new ObservableCastCollection<WebService, IWebService>(
					WebServices,
					webservice => (WebService)webservice,
					webservice => webservice
				);
			}
		}

		public WebService NewWebService(string name)
		{
			var webserice = new WebService
            {
                Name = name,
                IsChanged = true
            };
            // The duplicate-name handler is attached here, when the service is created.
            webserice.NameValidation += WebServiceNameValidation;
            return webserice;
        }

        public void Save()
        {
			// Resynchronise runs only when SaveItems returns true.
			if (m_WebServices.SaveItems())
			{
				m_WebServices.Resynchronise();
			}
        }

        public void LoadItems()
        {
            m_WebServices.LoadItems();
        }

		public XElement Export()
		{
			// The version attribute is a fixed string; deleted services are left out of the
			// export.
			var element = new XElement("WebServices", new XAttribute("version", "10.0"));

			var webservices = from x in m_WebServices
							  where !x.IsDeleted
			                  select x;
			
			foreach (var item in webservices)
			{
				element.Add(item.ToXElement());
			}

			return element;
		}

		public void Import(XElement element, ImportCallback callback)
		{
			if (element.Name != "WebServices")
			{
				throw new XmlException("Expecting <WebServices> XML tag");
			}

			// The query is deferred, so each WebService is built while Importer enumerates it;
			// Descendants also picks up WebService elements at any depth.
			var importedItems = from x in element.Descendants("WebService")
			                    select new WebService(x);

			Importer.Import(m_WebServices, importedItems, callback, m_Dispatcher);
			// Save runs through the dispatcher after Importer.Import returns.
			m_Dispatcher.Invoke((Action)Save);
		}

        public override string ToString()
        {
            return "WebServices";
        }

        /// <summary>
        /// Returns false with the distinct names of offending services, or true with an empty
        /// array.
        /// </summary>
        public static bool ValidateWebServiceContent(IEnumerable<IWebService> webServicesCollection,
													out string[] invalidWebServices)
        {
            var invalidWebServiceNames = new List<string>();
			// The input is copied once, so it is enumerated only a single time.
			var webServicesCopy = webServicesCollection.ToList();

            // Grouping is case-sensitive, so "Alpha" and "alpha" are not duplicates here, unlike
            // in WebServiceNameValidation.
            var invalidNames = (from x in webServicesCopy
                                group x by x.Name into g
                                where g.Count() > 1
                                select g.Key).ToList();

            if (invalidNames.Count > 0)
            {
                invalidWebServiceNames = invalidWebServiceNames.Concat(invalidNames).ToList();
            }

            foreach (IWebService webService in webServicesCopy)
            {
                if (!Validate.IsValidName(webService.Name))
                    invalidWebServiceNames.Add(webService.Name);

                var webServiceArgs = webService.Arguments;

                // A service can be added by several checks. For example, a duplicated name plus
                // two badly named arguments adds the same name three times, and Distinct below
                // reduces it to one entry.
                if ((from x in webServiceArgs
                     group x by x.Name into g
                     where g.Count() > 1
                     select g.Key).ToList().Count > 0)
                {
                    invalidWebServiceNames.Add(webService.Name);
                }

                foreach (var arg in webServiceArgs)
                {
                    if (!Validate.IsValidName(arg.Name))
                        invalidWebServiceNames.Add(webService.Name);
                }
            }

            if (invalidWebServiceNames.Count != 0)
            {
                invalidWebServices = invalidWebServiceNames.Distinct().ToArray();

                return false;
            }

            invalidWebServices = new string[0];
			return true;
        }
    }
}
