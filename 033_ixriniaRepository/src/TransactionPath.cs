/*
 * Represents one path out of a transaction step: an AID key, an optional host cursor, the name of
 * the next step, and an ordered list of TransactionChange objects. A path is loaded from a "Path"
 * element with a "Changes" child, and ToXElement writes the same shape back. Owner ties the path
 * to its step, and through the step to the transaction that Validate searches for NextStep.
 * Validate fills the shared Errors dictionary and raises ValidationOccurred. Clone attaches the
 * copy to a given step and gives it its own cloned changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Objects;
using System.ComponentModel;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using ixrinia.Resources;

namespace ixrinia.Repository
{
    [DebuggerDisplay("TransactionPath({Name}, AidKey={AidKey})")]
    public class TransactionPath : IDataValidator, IObjectMetaInfoAccessor
    {
        private static readonly ObjectMetaInfo s_ObjectMetaInfo = new ObjectMetaInfo(typeof(TransactionPath));
        /// <summary>
        /// Created on first access through Errors and cleared at the start of every Validate call.
        /// </summary>
        private Dictionary<string, string>? m_Errors = null;

        private string m_Name = "";
        private string m_AidKey = "";
        private string m_NextStep = "";
        private string m_HostCursor = "";
        /// <summary>
        /// The list order is the order written to XML and the order MoveChange rearranges.
        /// </summary>
        private ObservableCollection<TransactionChange> m_Changes = new ObservableCollection<TransactionChange>();

        /// <summary>
        /// Every instance returns the same shared metadata object.
        /// </summary>
        public ObjectMetaInfo ObjectMetaInfo { get; } = s_ObjectMetaInfo;

        public TransactionPath(TransactionStep step)
        {
            Owner = step;
        }

        public TransactionPath(TransactionStep step, XElement pathElement)
        {
            Owner = step;
            LoadXElement(pathElement);
        }

        [PropertyCode(1)]
        [PropertyCategory(nameof(UIStrings.General))]
        [ParenthesizePropertyName]
        public string Name
        {
            get => m_Name;
            set => m_Name = value;
        }

        [PropertyCode(2)]
        [PropertyCategory(nameof(UIStrings.General))]
        public string NextStep
        {
            get => m_NextStep;
            set => m_NextStep = value;
        }

        [PropertyCode(3)]
        [PropertyCategory(nameof(UIStrings.General))]
        [PropertyEditor("TransactionPathAidKeyPropertyEditor")]
        public string AidKey
        {
            get => m_AidKey;
            set => m_AidKey = value;
        }

        [PropertyCode(4)]
        [PropertyCategory(nameof(UIStrings.General))]
        public string HostCursor
        {
            get => m_HostCursor;
            set => m_HostCursor = value;
        }

        /// <summary>
        /// Recounted on each read. Changes typed through the Input alias have the same value, so
        /// they are counted too.
        /// </summary>
        public int InputFieldCount
        {
            get { return m_Changes.Where(change => change.Type == TransactionChange.ChangeTypes.InputField).Count(); }
        }

        public int OutputFieldCount
        {
            get { return m_Changes.Where(change => change.Type == TransactionChange.ChangeTypes.OutputField).Count(); }
        }

        /// <summary>
        /// Each read wraps the live collection in a new read-only view. The view reflects later
        /// edits, but callers must use AddChange, RemoveChange and MoveChange to modify the list.
        /// </summary>
        public ReadOnlyObservableCollection<TransactionChange> Changes
        {
            get { return new ReadOnlyObservableCollection<TransactionChange>(m_Changes); }
        }

        public TransactionStep Owner { get; private set; }

        private ITransaction Transaction => Owner.Owner;

        /// <summary>
        /// Appends a blank change, whose Type is Unknown, at the end and returns it for the caller
        /// to fill in.
        /// </summary>
        public TransactionChange AddChange()
        {
            var change = new TransactionChange();
            m_Changes.Add(change);
            return change;
        }

        /// <summary>
        /// Unlike LoadXElement, this does not filter by element name, so an unrecognised element is
        /// still added as an Unknown change.
        /// </summary>
        public TransactionChange AddChange(XElement changeElement)
        {
            var change = new TransactionChange(changeElement);
            m_Changes.Add(change);
            return change;
        }

        /// <summary>
        /// RemoveAt throws ArgumentOutOfRangeException when the index is outside the list.
        /// </summary>
        public void RemoveChange(int index)
        {
            m_Changes.RemoveAt(index);
        }

        /// <summary>
        /// Matches by reference, because TransactionChange does not override Equals. A change that
        /// is not in the list is ignored.
        /// </summary>
        public void RemoveChange(TransactionChange change)
        {
            m_Changes.Remove(change);
        }

        public void RemoveAllChanges()
        {
            m_Changes.Clear();
        }

        /// <summary>
        /// Takes zero-based coordinates and returns the first match in list order, or null when
        /// none matches.
        /// </summary>
        public TransactionChange? FindChange(int row, int col)
        {
            return m_Changes.Where(ch => ch.Row == row && ch.Column == col).FirstOrDefault();
        }

        public TransactionChange? FindChange(int fieldID)
        {
            return m_Changes.Where(ch => ch.FieldID == fieldID).FirstOrDefault();
        }

        /// <summary>
        /// Moves a change within the list and shifts the others. For example, in a list of three,
        /// moving index 0 to 2 puts that change last and moves the other two up one place. A new
        /// index that is out of range or equal to the current one is ignored.
        /// </summary>
        public void MoveChange(TransactionChange change, int newIndex)
        {
            int oldIndex = Changes.IndexOf(change);

            // Invalid or unchanged index value
            if (newIndex < 0 || newIndex >= Changes.Count || newIndex == oldIndex)
                return;

            m_Changes.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// MemberwiseClone copies the strings. The new list of cloned changes means edits to the
        /// clone's changes do not reach this path.
        /// </summary>
        public TransactionPath Clone(TransactionStep owner)
        {
            TransactionPath clone = (TransactionPath)MemberwiseClone();
            clone.Owner = owner;
            clone.m_Changes = new ObservableCollection<TransactionChange>();
            foreach (TransactionChange change in m_Changes)
            {
                clone.m_Changes.Add(change.Clone());
            }
            return clone;
        }

        internal TransactionChange LoadChange(XElement element)
        {
            var change = new TransactionChange(element);
            m_Changes.Add(change);
            return change;
        }

        /// <summary>
        /// Attributes that are absent leave their fields as empty strings. Only Literal, Input and
        /// Output children are loaded, so other elements never become Unknown changes.
        /// </summary>
        private void LoadXElement(XElement pathElement)
        {
            if (pathElement.Attribute("name") != null)
                m_Name = (string)pathElement.Attribute("name");
            if (pathElement.Attribute("key") != null)
                m_AidKey = (string)pathElement.Attribute("key");
            if (pathElement.Attribute("cursor") != null)
                m_HostCursor = (string)pathElement.Attribute("cursor");
            if (pathElement.Attribute("next") != null)
                m_NextStep = (string)pathElement.Attribute("next");

            var changes = pathElement.Element("Changes");
            if (changes != null)
            {
                // --- Loop through change elements and load them
                foreach (var changeElement in changes.Elements().Where(
                    item => item.Name == "Literal" ||
                    item.Name == "Input" ||
                    item.Name == "Output"))
                {
                    LoadChange(changeElement);
                }
            }
        }

        /// <summary>
        /// An empty NextStep counts as known, meaning the path names no next step. Step names are
        /// compared ordinal and case-insensitive, so "Login" matches a step named "LOGIN". Without
        /// an owning transaction the result is false.
        /// </summary>
        private bool IsNextStepKnown()
        {
            if (string.IsNullOrEmpty(NextStep))
                return true;

            var transaction = Owner.Owner;

            if (transaction != null)
            {
                foreach (TransactionStep step in transaction.Steps)
                {
                    if (String.Compare(NextStep, step.Name, StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// All four attributes are always written, even when empty, and a "Changes" element is
        /// always added, even when there are no changes, so LoadXElement reads the same shape back.
        /// </summary>
        public XElement ToXElement()
        {
            XElement pathElement = new XElement("Path");
            pathElement.SetAttributeValue("name", m_Name);
            pathElement.SetAttributeValue("key", m_AidKey);
            pathElement.SetAttributeValue("cursor", m_HostCursor);
            pathElement.SetAttributeValue("next", m_NextStep);
            XElement changeData = new XElement("Changes");
            foreach (var change in m_Changes)
            {
                changeData.Add(change.ToXElement());
            }
            pathElement.Add(changeData);
            return pathElement;
        }


        /// <summary>
        /// Raised at the end of every Validate call, whether or not errors were found.
        /// </summary>
        public event EventHandler<ValidationArgs>? ValidationOccurred;

        public IDictionary<string, string> Errors
        {
            get => m_Errors ?? (m_Errors = new Dictionary<string, string>());
        }

        /// <summary>
        /// Only NextStep is checked. The handlers receive the Errors dictionary itself, and the
        /// return value is true when it ends up empty.
        /// </summary>
        public bool Validate()
        {
            // --- Clear existing errors
            Errors.Clear();

            // --- Make sure next step is known
            if (!IsNextStepKnown())
                Errors["NextStep"] = UIStrings.UnknownNextStepName;

            // --- Raise validation event with list of errors
            ValidationOccurred?.Invoke(this, new ValidationArgs(Errors));

            return Errors.Count == 0;
        }

        /// <summary>
        /// Name used to identify this object through IObjectMetaInfoAccessor.
        /// </summary>
        public string ObjectName => Name;
    }
}
