/*
 * Holds the check-field options and the list of check values, and moves both to and from a
 * "CheckFields" XML element. The class is itself the options object. Its wrapper ties this
 * instance to the options view for saving, reloading and locking. A DbItemCollection ties the
 * check values to their own view. Import updates the two option flags, passes the parsed check
 * values to Importer, and then runs Save through the dispatcher so that both options and values
 * are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
    public class CheckFieldRules : CheckFieldOptions, ICheckFieldRules
    {
        private readonly RepositoryItemWrapper<CheckFieldOptions> m_CheckFieldOptionsWrapper;
        private readonly DbItemCollection<CheckValue> m_CheckValues;
        private readonly IDispatcher m_Dispatcher;

        public CheckFieldRules(IRepositoryItemView<CheckFieldOptions> checkFieldOptionsView,
            IRepositoryView<CheckValue> checkValuesView,
            IDispatcher dispatcher)
        {
            // Passing this makes the wrapper save and reload the inherited option properties of
            // this same object.
            m_CheckFieldOptionsWrapper = new RepositoryItemWrapper<CheckFieldOptions>(this, checkFieldOptionsView);
            m_CheckValues = new DbItemCollection<CheckValue>(checkValuesView);
            m_Dispatcher = dispatcher;
        }

        public virtual DbItemCollection<CheckValue> CheckValues
        {
            get { return m_CheckValues; }
        }

        IEnumerable<ICheckValue> ICheckFieldRules.CheckValues
        {
            // Casts each stored value to the interface; the query runs again on every enumeration.
            get { return CheckValues.Select(c => (ICheckValue) c); }
        }

        public XElement Export()
        {
            var result = new XElement("CheckFields", new XAttribute("version", "10.0"));
            result.Add(new XElement("UseExplicitChoices", UseExplicitChoices),
                       new XElement("UseTriState", UseTriState));
            foreach (var item in m_CheckValues)
            {
                result.Add(item.ToXElement());
            }
            return result;
        }

        public void Import(XElement element, ImportCallback callback)
        {
            if (element.Name != "CheckFields")
            {
                throw new XmlException("Expecting <CheckFields> XML tag");
            }
            var e = element.Element("UseExplicitChoices");
            bool ec;
            // A missing element gives TryParse an empty string, which fails, so the flag keeps its
            // current value; text that is not a boolean, such as "yes", does the same.
            if (bool.TryParse(e != null ? e.Value : string.Empty, out ec))
            {
                UseExplicitChoices = ec;
            }
            var t = element.Element("UseTriState");
            bool tv;
            if (bool.TryParse(t != null ? t.Value : string.Empty, out tv))
            {
                UseTriState = tv;
            }
            // Descendants matches CheckField elements at any depth, and the Select is lazy, so
            // each CheckValue is built only when Importer enumerates it.
            var importValues = element.Descendants("CheckField").Select(x => new CheckValue(x));
            Importer.Import(m_CheckValues.RepositoryView, importValues, callback, m_Dispatcher);
            m_Dispatcher.Invoke(new Action(Save));
        }

        public void Save()
        {
            // The options record is written first, then the check value collection.
            m_CheckFieldOptionsWrapper.Save();
            m_CheckValues.SaveItems();
        }

        /// <summary>
        /// Whether the rules hold changes not yet saved.
        /// </summary>
        public bool IsChanged { get; set; }

        public bool IsLockedByUs => m_CheckFieldOptionsWrapper.IsLockedByUs;

        public void Unlock() => m_CheckFieldOptionsWrapper.Unlock();

        /// <summary>
        /// Reads the options again from the repository, dropping edits that were not saved.
        /// </summary>
        public void Load() => m_CheckFieldOptionsWrapper.Load();

        public override string ToString()
        {
            return "Check Fields";
        }
    }
}
