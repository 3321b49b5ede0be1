/*
 * Holds one step's settings and its ordered paths, loads them from a Step XML element and writes
 * them back with ToXElement, which uses the attribute and element names that LoadXElement reads.
 * Every path in the list is owned by this step: the constructors create their paths with this as
 * owner, AddPath clones a path that belongs to another step, and Clone gives the copy its own
 * cloned paths. Validate rebuilds Errors, raises ValidationOccurred and checks the name against
 * the other steps of the owner.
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
    /// <summary>
    /// One step of a transaction: the form (screen ID name) expected at this point, the scripts
    /// run when the screen is received and before it is sent, and the paths (AID key, cursor,
    /// field changes) that lead on to the next step.
    /// </summary>
    [DebuggerDisplay("TransactionStep({Name}, Form={Form})")]
    public class TransactionStep : IDataValidator, IObjectMetaInfoAccessor
    {
        /// <summary>
        /// Kept in Type; ExceptionStep is a bool view of it.
        /// </summary>
        public enum EnumType
        {
            Normal,
            Exception
        }

        /// <summary>
        /// Built once from the type and shared by every instance through ObjectMetaInfo.
        /// </summary>
        private static readonly ObjectMetaInfo s_ObjectMetaInfo = new ObjectMetaInfo(typeof(TransactionStep));
        /// <summary>
        /// Created on first read of Errors; Clone resets it so a copy never shares the dictionary.
        /// </summary>
        private Dictionary<string, string>? m_Errors = null;
        /// <summary>
        /// Not readonly because Clone must replace it; MemberwiseClone would otherwise leave both
        /// steps on one collection.
        /// </summary>
        private ObservableCollection<TransactionPath> m_Paths = new ObservableCollection<TransactionPath>();
        /// <summary>
        /// Created lazily by Paths; Clone nulls it, since a copied wrapper would still show the
        /// original step's list.
        /// </summary>
        private ReadOnlyObservableCollection<TransactionPath> m_ReadOnlyPaths;

        public ObjectMetaInfo ObjectMetaInfo { get; } = s_ObjectMetaInfo;

        public TransactionStep(ITransaction owner, EnumType type = EnumType.Normal)
        {
            Owner = owner;
            Type = type;
        }

        /// <summary>
        /// Property initializers run before LoadXElement, which then sets every property, using its
        /// own defaults for missing attributes.
        /// </summary>
        public TransactionStep(ITransaction owner, XElement stepElement)
        {
            Owner = owner;
            LoadXElement(stepElement);
        }

        [PropertyCode(1)]
        [PropertyCategory(nameof(UIStrings.General))]
        [ParenthesizePropertyName]
        public string Name { get; set; } = "";

        [PropertyCode(2)]
        [PropertyCategory(nameof(UIStrings.General))]
        public string Form { get; set; } = "";

        /// <summary>
        /// Has no storage of its own: reading and writing go through Type.
        /// </summary>
        [PropertyCode(3)]
        [PropertyCategory(nameof(UIStrings.General))]
        public bool ExceptionStep
        {
            get => Type == EnumType.Exception;
            set => Type = value ? EnumType.Exception : EnumType.Normal;
        }

        [PropertyCode(4)]
        [PropertyCategory(nameof(UIStrings.General))]
        public bool CanSkip { get; set; }

        [PropertyCode(5)]
        [PropertyCategory(nameof(UIStrings.General))]
        public bool ShowForm { get; set; } = true;

        [PropertyCode(6)]
        [PropertyCategory(nameof(UIStrings.General))]
        public string DefaultPath { get; set; } = "";

        [PropertyCode(7)]
        [PropertyCategory(nameof(UIStrings.General))]
        public string OnReceive { get; set; } = "";

        [PropertyCode(8)]
        [PropertyCategory(nameof(UIStrings.General))]
        public string OnSend { get; set; } = "";

        public EnumType Type { get; set; }

        /// <summary>
        /// The setter is private so only Clone rebinds it; Validate allows a null owner and then
        /// skips the duplicate check.
        /// </summary>
        public ITransaction Owner { get; private set; }

        /// <summary>
        /// The paths in order; change them through AddPath, RemovePath and MovePath.
        /// </summary>
        public ReadOnlyObservableCollection<TransactionPath> Paths
            => m_ReadOnlyPaths ?? (m_ReadOnlyPaths = new ReadOnlyObservableCollection<TransactionPath>(m_Paths));

        public TransactionPath AddPath()
        {
            return AddPath(new TransactionPath(this));
        }

        public TransactionPath AddPath(XElement pathElement)
        {
            return AddPath(new TransactionPath(this, pathElement));
        }

        /// <summary>
        /// A path of another step is copied, so the two steps never share one path; the path that
        /// was added is returned.
        /// </summary>
        public TransactionPath AddPath(TransactionPath path)
        {
            // Example: a path of step A added to step B is stored as a clone owned by B, A keeps
            // its path, and the returned object is not the argument.
            if (path.Owner != this)
                path = path.Clone(this);
            m_Paths.Add(path);
            return path;
        }

        /// <summary>
        /// False when the path is not in the list.
        /// </summary>
        public bool RemovePath(TransactionPath path)
        {
            return m_Paths.Remove(path);
        }

        public void MovePath(TransactionPath path, int newIndex)
        {
            // An unknown path, an index outside 0..Count-1 or no actual move return without
            // change. Example: with paths p0, p1, p2, MovePath(p0, 2) gives p1, p2, p0, while
            // MovePath(p0, 3) does nothing.
            int oldIndex = m_Paths.IndexOf(path);
            if (oldIndex < 0 || newIndex < 0 || newIndex >= m_Paths.Count || newIndex == oldIndex)
                return;

            m_Paths.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// Path names match regardless of case; null when there is no such path.
        /// </summary>
        public TransactionPath? FindPath(string name)
        {
            // When two paths share a name, the first in order is returned.
            return m_Paths.FirstOrDefault(path => string.Compare(path.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        public TransactionStep Clone(ITransaction owner)
        {
            // MemberwiseClone copies every field, so the lines below replace those that must not
            // be shared with the original.
            TransactionStep clone = (TransactionStep)MemberwiseClone();
            clone.Owner = owner;
            clone.m_Errors = null;
            clone.m_ReadOnlyPaths = null;
            clone.m_Paths = new ObservableCollection<TransactionPath>();
            foreach (TransactionPath path in m_Paths)
            {
                // Each copied path is owned by the clone, so a later AddPath on the clone keeps it
                // as it is.
                clone.m_Paths.Add(path.Clone(clone));
            }
            return clone;
        }

        private void LoadXElement(XElement stepElement)
        {
            // Casting a missing attribute to string gives null, hence the empty-string defaults.
            Name = (string)stepElement.Attribute("name") ?? "";
            Form = (string)stepElement.Attribute("form") ?? "";
            // Only the exact text "Exception" gives an exception step; any other value, or none,
            // gives Normal.
            Type = (string)stepElement.Attribute("type") == nameof(EnumType.Exception) ? EnumType.Exception : EnumType.Normal;
            // A missing attribute gives false; text that is not a boolean throws FormatException.
            CanSkip = (bool?)stepElement.Attribute("canSkip") ?? false;
            ShowForm = (bool?)stepElement.Attribute("showForm") ?? true;
            DefaultPath = (string)stepElement.Attribute("defaultPath") ?? "";
            OnReceive = (string)stepElement.Attribute("onReceive") ?? "";
            OnSend = (string)stepElement.Attribute("onSend") ?? "";

            // Paths come from Path elements under a Paths child; a step without that child loads
            // with no paths.
            var paths = stepElement.Element("Paths");
            if (paths != null)
            {
                foreach (var pathElement in paths.Elements("Path"))
                {
                    m_Paths.Add(new TransactionPath(this, pathElement));
                }
            }
        }

        public XElement ToXElement()
        {
            // Every attribute is written, even when empty; Type is written as its member name,
            // which LoadXElement reads back.
            XElement stepElement = new XElement("Step");
            stepElement.SetAttributeValue("name", Name);
            stepElement.SetAttributeValue("form", Form);
            stepElement.SetAttributeValue("type", Type.ToString());
            stepElement.SetAttributeValue("canSkip", CanSkip);
            stepElement.SetAttributeValue("showForm", ShowForm);
            stepElement.SetAttributeValue("defaultPath", DefaultPath);
            stepElement.SetAttributeValue("onReceive", OnReceive);
            stepElement.SetAttributeValue("onSend", OnSend);
            // The Paths element is always added, even with no paths.
            XElement pathData = new XElement("Paths");
            foreach (var path in m_Paths)
            {
                pathData.Add(path.ToXElement());
            }
            stepElement.Add(pathData);
            return stepElement;
        }

        public event EventHandler<ValidationArgs>? ValidationOccurred;

        public IDictionary<string, string> Errors
        {
            get => m_Errors ?? (m_Errors = new Dictionary<string, string>());
        }

        /// <summary>
        /// A step needs a valid name that no other step of its transaction has (ignoring case).
        /// </summary>
        public bool Validate()
        {
            // Cleared first so errors from an earlier run do not remain.
            Errors.Clear();

            // The duplicate check runs only for a valid name and skips this step by reference.
            // Example: with owner steps "Login" and "login", validating either one records
            // DuplicateStepName.
            if (!ixrinia.Utilities.Validate.IsValidName(Name))
                Errors["Name"] = UIStrings.InvalidStepName;
            else if (Owner != null && Owner.Steps.Any(step => step != this && string.Compare(step.Name, Name, StringComparison.OrdinalIgnoreCase) == 0))
                Errors["Name"] = UIStrings.DuplicateStepName;

            // Raised on every run, whether or not errors were found.
            ValidationOccurred?.Invoke(this, new ValidationArgs(Errors));

            return Errors.Count == 0;
        }

        public string ObjectName => Name;
    }
}
