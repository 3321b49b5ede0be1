/*
 * Ties the combo-field options to a repository item view and moves them to and from a
 * "ComboFields" XML element. The class is itself the options object, so the wrapper saves, reloads
 * and locks the inherited properties of this instance. Import replaces only the settings whose
 * elements are present and parse, leaves the rest untouched, and then runs Save through the
 * dispatcher.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class ComboFieldRules : ComboFieldOptions, IComboFieldRules
    {
        private readonly RepositoryItemWrapper<ComboFieldOptions> m_ComboFieldOptionsWrapper;

        private readonly IDispatcher m_Dispatcher;

        public ComboFieldRules(IRepositoryItemView<ComboFieldOptions> comboFieldRulesView,
            IDispatcher dispatcher)
        {
            m_ComboFieldOptionsWrapper = new RepositoryItemWrapper<ComboFieldOptions>(this, comboFieldRulesView);
            m_Dispatcher = dispatcher;
        }

        public XElement Export()
        {
            var result = new XElement("ComboFields", new XAttribute("version", "10.0"));
            // The element names here are the ones Import looks up, and Boolean content is written
            // as true or false, which bool.TryParse reads back.
            result.Add(new XElement("UseSmartChoiceFiltering", UseSmartChoiceFiltering),
                       new XElement("UseDateFiltering", UseDateFiltering),
                       new XElement("UseNumericRangeFiltering", UseNumericRangeFiltering),
                       new XElement("MaxLines", MaxLinesInCommandCombo));
            return result;
        }

        public void Import(XElement element)
        {
            if (element.Name != "ComboFields")
            {
                throw new XmlException("Expecting <ComboFields> XML tag");
            }
            var ssr = element.Element("UseSmartChoiceFiltering");
            bool sevo;
            // An absent element feeds TryParse an empty string, which fails, so the current
            // setting stays.
            if (bool.TryParse(ssr != null ? ssr.Value : string.Empty, out sevo))
            {
                UseSmartChoiceFiltering = sevo;
            }
            var sr = element.Element("UseDateFiltering");
            bool sevos;
            if (bool.TryParse(sr != null ? sr.Value : string.Empty, out sevos))
            {
                UseDateFiltering = sevos;
            }
            var srb = element.Element("UseNumericRangeFiltering");
            bool srtv;
            if (bool.TryParse(srb != null ? srb.Value : string.Empty, out srtv))
            {
                UseNumericRangeFiltering = srtv;
            }
            var sre = element.Element("MaxLines");
            int vr;
            // Non-numeric text such as "abc" keeps the current line count; a number outside 1-27
            // is stored as read.
            if (int.TryParse(sre != null ? sre.Value : string.Empty, out vr))
            {
                MaxLinesInCommandCombo = vr;
            }
            // Saving happens once, after all four settings are applied.
            m_Dispatcher.Invoke(new Action(Save));
        }

        public void Save()
        {
            // Only the options record is written; there is no item collection here.
            m_ComboFieldOptionsWrapper.Save();
        }

        /// <summary>
        /// Whether the rules hold changes not yet saved.
        /// </summary>
        public bool IsChanged { get; set; }

        public bool IsLockedByUs => m_ComboFieldOptionsWrapper.IsLockedByUs;

        public void Unlock() => m_ComboFieldOptionsWrapper.Unlock();

        /// <summary>
        /// Reads the options again from the repository, dropping edits that were not saved.
        /// </summary>
        public void Load() => m_ComboFieldOptionsWrapper.Load();

        public override string ToString()
        {
            return "Combo Fields";
        }
    }
}
