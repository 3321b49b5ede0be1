using System;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	/// <summary>
	/// Binds the general options (description, icon, captions, local help) to their stored record
	/// and adds XML export and import, like the category and policy rules.
	/// </summary>
	public class GeneralRules : GeneralRulesOptions
	{
		private readonly RepositoryItemWrapper<GeneralRulesOptions> m_GeneralRulesOptionsWrapper;
		private readonly IDispatcher m_Dispatcher;

		public GeneralRules(IRepositoryItemView<GeneralRulesOptions> generalRulesOptionsView, IDispatcher dispatcher)
		{
			m_GeneralRulesOptionsWrapper = new RepositoryItemWrapper<GeneralRulesOptions>(this, generalRulesOptionsView);
			m_Dispatcher = dispatcher;
		}

		public void Save()
		{
			m_GeneralRulesOptionsWrapper.Save();
		}

		public XElement ToXElement()
		{
			return new XElement("General",
				new XElement("Description", Description),
				new XElement("Icon", Icon),
				new XElement("EmulatorCaption", EmulatorCaption),
				new XElement("GraphicalCaption", GraphicalCaption),
				new XElement("LocalHelp", LocalHelp));
		}

		/// <summary>
		/// A missing element keeps its current value.
		/// </summary>
		public void Import(XElement element)
		{
			if (element == null)
				return;
			if (element.Name != "General")
				throw new XmlException("Expecting <General> XML tag");

			Description = element.Element("Description")?.Value ?? Description;
			Icon = element.Element("Icon")?.Value ?? Icon;
			EmulatorCaption = element.Element("EmulatorCaption")?.Value ?? EmulatorCaption;
			GraphicalCaption = element.Element("GraphicalCaption")?.Value ?? GraphicalCaption;
			LocalHelp = element.Element("LocalHelp")?.Value ?? LocalHelp;

			m_Dispatcher.Invoke(new Action(Save));
		}

		public override string ToString()
		{
			return "General";
		}
	}
}
