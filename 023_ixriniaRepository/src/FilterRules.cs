using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	/// <summary>
	/// The recognition filters, in the order recognition applies them, with their XML export and
	/// import.
	/// </summary>
	public class FilterRules : IFilterRules
	{
		private readonly DbItemCollection<Filter> m_Filters;
		private readonly IDispatcher m_Dispatcher;

		public FilterRules(IRepositoryView<Filter> filtersView, IDispatcher dispatcher)
		{
			m_Filters = new DbItemCollection<Filter>(filtersView);
			m_Dispatcher = dispatcher;
		}

		public virtual DbItemCollection<Filter> Filters => m_Filters;

		IEnumerable<IFilter> IFilterRules.Filters => m_Filters.Where(filter => !filter.IsDeleted && !filter.IsInvalid);

		public void Save()
		{
			if (m_Filters.SaveItems())
			{
				m_Filters.Resynchronise();
			}
		}

		public void LoadItems()
		{
			m_Filters.LoadItems();
		}

		public XElement Export()
		{
			var element = new XElement("Filters", new XAttribute("version", "10.0"));
			foreach (var filter in m_Filters.Where(filter => !filter.IsDeleted))
			{
				element.Add(filter.ToXElement());
			}
			return element;
		}

		/// <summary>
		/// Filters have no names: a stored filter equal to an imported one is kept, the others are
		/// added in file order after the stored ones, and stored filters the file does not hold are
		/// deleted.
		/// </summary>
		public void Import(XElement element, ImportCallback callback)
		{
			if (element.Name != "Filters")
			{
				throw new XmlException("Expecting <Filters> XML tag");
			}

			var filters = element.Elements("Filter").Select(x => new Filter(x)).ToList();
			Importer.Import(m_Filters.RepositoryView, filters, callback, m_Dispatcher);
			// The view is written directly, so the list is read again.
			m_Dispatcher.Invoke(new Action(m_Filters.LoadItems));
		}

		public override string ToString()
		{
			return "Filters";
		}
	}
}
