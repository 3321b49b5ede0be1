/*
 * Manages the stored set of borders: a DbItemCollection over the repository view holds them, Save
 * writes them back through it, and Export and Import move them as a <Borders> XML element with one
 * <Border> child per item. Import hands the parsed borders and the dispatcher to Importer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
namespace ixrinia.Repository
{
	public class BorderRules : IBorderRules
	{
		private readonly DbItemCollection<Border> m_Borders;
		private readonly IDispatcher m_Dispatcher;
		public BorderRules(IRepositoryView<Border> bordersView, IDispatcher dispatcher)
		{
			m_Borders = new DbItemCollection<Border>(bordersView);
			m_Dispatcher = dispatcher;
		}
		public virtual DbItemCollection<Border> Borders
		{
			get
			{
				return m_Borders;
			}
		}
		IEnumerable<IBorder> IBorderRules.Borders
		{
			get
			{
				return Borders.Select(b => b as IBorder);
			}
		}

		public void Save()
		{
			m_Borders.SaveItems();
		}
		public XElement Export()
		{
			var result = new XElement("Borders",
				new XAttribute("version", "10.0"));
			foreach (var item in m_Borders)
			{
				result.Add(item.ToXElement());
			}
			return result;
		}
		public void Import(XElement element, ImportCallback? callback)
		{
			if (element.Name != "Borders")
			{
				throw new XmlException("Expecting <Borders> XML tag");
			}
			// The Select is lazy, so each Border is built, and a malformed child throws, only as
			// Importer enumerates the sequence; Descendants also picks up nested Border elements.
			var borders = element.Descendants("Border").Select(x => new Border(x));
			Importer.Import(m_Borders.RepositoryView, borders, callback, m_Dispatcher);
		}
		public override string ToString()
		{
			return "Borders";
		}
	}
}
