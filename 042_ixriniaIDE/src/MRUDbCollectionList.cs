/*
 * Keeps a per-user, most-recently-used list of repository items, saved as XML and held as
 * MRUListEntry objects in an observable collection where pinned entries always come before
 * unpinned ones. Setting SettingsFilePath builds a per-user file name and loads it. Loading
 * matches each saved name to an item in the source collection through the subclass's
 * FindByNameDelegate and drops names that have no match. Add, Remove and pin toggles reorder the
 * collection and then rewrite this list's XML element with Save, while the source collection's
 * Remove and Reset notifications keep the list in step with items deleted or reloaded elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Repository;
using ixrinia.Utilities;
using ixrinia.Utilities.Platform;

namespace ixrinia.IDE
{
	/// <summary>
    /// MRU (Most Recently Used) list stored as an XML file per user.
    /// Pinned entries are kept at the top of the list.
    /// </summary>
  	public abstract class MRUDbCollectionList<TDbItemType> where TDbItemType : class, IDbItem
    {
		#region Private section

        /// <summary>
        /// Root element for every list; Save keeps any sibling list elements it finds under it and
        /// rewrites only the one named by m_ElementName.
        /// </summary>
        private const string RootElement = "MRULists";

        /// <summary>
        /// Maximum number of elements in this most recently used list
        /// </summary>
        private int m_MaxEntries;
        
        
        /// <summary>
        /// Reference the user MRU settings file
        /// </summary>
        private string m_SettingsFilePath;

        /// <summary>
        /// Source items that saved names are matched against; the constructor subscribes to its
        /// change notifications.
        /// </summary>
        private readonly IEnumerable<TDbItemType> m_DbItemCollection;

        private readonly IUserContext m_UserContext;

        /// <summary>
        /// Name of this list's child element under the root, so lists with different names can live
        /// side by side in one file.
        /// </summary>
        private readonly string m_ElementName;
        

		#endregion

		#region Public Properties

        /// <summary>
        /// Entries in display order: pinned entries first, then unpinned ones with the most
        /// recently added at the head of their block.
        /// </summary>
        public ObservableCollection<MRUListEntry> Collection { get; private set; }
        

        /// <summary>
        /// Maximum number of MRU
        /// </summary>
        public int MaximumEntries
        {
            get { return m_MaxEntries; }

            set
            {
                // Values below 1 become 1, so 0 or -5 both give 1. Lowering the value does not
                // shrink the collection until the next Add or Load.
                m_MaxEntries = value;

                if (m_MaxEntries < 1)
                    m_MaxEntries = 1;
            }
        }

        /// <summary>
        /// Get/Set the settings file for the associated child window and reload the collection
        /// </summary>
        public string SettingsFilePath
        {
            get { return m_SettingsFilePath; }

            set
            {
                // Assigning the same path again does nothing, so the file is not reloaded.
                if (m_SettingsFilePath != value)
                {
                    m_SettingsFilePath = value;

                    if (!string.IsNullOrWhiteSpace(m_SettingsFilePath))
                    {
                        // The user name is added as an extra suffix, so path "mru.xml" with user
                        // "dev" gives "mru.xml.dev".
                        UserSettingsFilePath = m_SettingsFilePath + "." + m_UserContext.Name;
                        Load();
                    }
                    else
                    { 
                        // A null or blank path clears the in-memory list without saving, which
                        // leaves any earlier file untouched.
                        UserSettingsFilePath = string.Empty;
                        Collection.Clear();
                    }
                }
            }
        }

        public string UserSettingsFilePath { get; private set; }

		#endregion

		#region Methods

        /// <summary>
        /// A null collection or userContext throws ArgumentNullException, but elementName is not
        /// checked. The list stays empty until SettingsFilePath is set.
        /// </summary>
        protected MRUDbCollectionList(IEnumerable<TDbItemType> collection, IUserContext userContext, string elementName, int maxEntries)
        {
            m_DbItemCollection=collection ?? throw new ArgumentNullException("collection");
            m_UserContext=userContext ?? throw new ArgumentNullException("userContext");
            m_MaxEntries = maxEntries;
            m_ElementName = elementName;
            Collection=new ObservableCollection<MRUListEntry>();

			// Collection Changed is for Remove/Reset only
            INotifyCollectionChanged notifier = collection as INotifyCollectionChanged;
            notifier.CollectionChanged += OnCollectionChanged;
        }
        
		/// <summary>
        /// Add a new item to the user MRU list
        /// </summary>
        public void Add(IDbItem item)
        {
        	// A null item is ignored and nothing is saved.
        	if (item == null)
                return;
            
			// Is the item already in the collection?
            MRUListEntry existingEntry = null;
			// The first matching entry is taken out but keeps its Pinned flag and handler, so it
			// can be put back at the front of its block.
			for (int i = 0; i < Collection.Count; i++)
            {
                if (Collection[i].Item == null || Collection[i].Item.Equals(item))
				{
					existingEntry = Collection[i];
                    Collection.RemoveAt(i);
                    break;
				}
            }
            
			// Item isn't in the collection of changed item, reduce to max size of the collection
            while (Collection.Count >= MaximumEntries)
                Collection.RemoveAt(MaximumEntries - 1);

            // New entries start unpinned, so Insert places them right after the pinned block. The
            // handler lets later pin toggles reorder the list and save it.
            if (existingEntry == null)
            {
                existingEntry = new MRUListEntry();
                existingEntry.Item = item;
                existingEntry.Pinned = false;
                existingEntry.PropertyChanged += OnMRUListEntryPropertyChanged;
            }

            Insert(existingEntry);
            Save();
        }

		/// <summary>
		/// With [P1, P2, U1], an unpinned entry goes to index 2, just before U1. A pinned entry
		/// always goes to index 0.
		/// </summary>
		private void Insert(MRUListEntry entry)
        {
            if (entry.Pinned)
            {
                Collection.Insert(0, entry);
                return;
            }

            int i = 0;
            for (; i < Collection.Count; i++)
            {
                if (!Collection[i].Pinned)
                    break;
            }

            // All items are pinned
            if (i == Collection.Count)
            {
                Collection.Add(entry);
                return;
            }

            Collection.Insert(i, entry);
        }

        /// <summary>
        /// The pin handler is detached first, so the removed entry can no longer reorder the list
        /// or save it. Save runs even if the entry was not in the list.
        /// </summary>
        public void Remove(MRUListEntry entry)
        {
            entry.PropertyChanged -= OnMRUListEntryPropertyChanged;

            Collection.Remove(entry);

            Save();
        }

        /// <summary>
        /// Saves once after all removals, unlike the item-based overload, which saves after each
        /// one.
        /// </summary>
        public void Remove(IEnumerable<MRUListEntry> entries)
        {
            foreach (var entry in entries)
            {
                entry.PropertyChanged -= OnMRUListEntryPropertyChanged;

                Collection.Remove(entry);
            }

            Save();
        }

        /// <summary>
        /// Matches with Equals on the wrapped item. At most one entry is removed, and Save runs
        /// only when an entry was removed.
        /// </summary>
        public void Remove(IDbItem item)
        {
            for (int i = 0; i < Collection.Count; i++)
            {
                MRUListEntry entry = Collection[i];
                if (entry.Item != null && entry.Item.Equals(item))
                {
                    entry.PropertyChanged -= OnMRUListEntryPropertyChanged;

                    Collection.RemoveAt(i);

                    Save();
                    break;
                }
            }
        }

        /// <summary>
        /// Each item goes through Remove(IDbItem), so the file can be rewritten once per removed
        /// item.
        /// </summary>
        public void Remove(List<IDbItem> collection)
        {
            foreach (var item in collection)
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Load the xml file
        /// </summary>
        private void Load()
        {
            // Clearing first means a missing, empty or unreadable file leaves the list empty.
            Collection.Clear();

			if (File.Exists(UserSettingsFilePath) && new FileInfo(UserSettingsFilePath).Length > 0)
			{
				using (XmlReader reader = XmlReader.Create(UserSettingsFilePath))
				{
					try
					{
						XDocument document = XDocument.Load(reader);
						XElement rootElement = document.Element(RootElement);
                        XElement listElement = rootElement?.Element(m_ElementName);
						if (listElement != null)
						{
							// Every descendant of the list element becomes an entry, in file
							// order. A missing Pinned attribute makes the bool cast throw, and the
							// catch below then leaves the list empty.
							List<MRUListEntry> list = (from entry in listElement.Descendants()
                                select new MRUListEntry { SavedName = (string)entry.Attribute("Name"), Pinned = (bool)entry.Attribute("Pinned") }
                                 ).ToList();

							foreach (MRUListEntry entry in list)
							{
								entry.PropertyChanged += OnMRUListEntryPropertyChanged;
								Collection.Add(entry);

								// Update max size of the collection in case current setting differs from saved file
								if (Collection.Count >= m_MaxEntries)
									break;
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}

            // Runs even when nothing was read. If any name finds no match, the removal saves and
            // so rewrites the file.
            UpdateMRUListEntryReference();
        }

        /// <summary>
        /// Rewrites only this list's element and keeps the rest of an existing file. A file that
        /// cannot be parsed is replaced by a new document.
        /// </summary>
        public void Save()
        {
            XDocument document = null;
            XElement rootElement = null;
            XElement listElement = null;

			if (File.Exists(UserSettingsFilePath) && new FileInfo(UserSettingsFilePath).Length > 0)
			{
				using (XmlReader reader = XmlReader.Create(UserSettingsFilePath))
				{
					try
					{
						document = XDocument.Load(reader);
					}
					catch (Exception)
					{
					}
				}
			}

            // The file doesn't exist yet or it is empty. Create the base elements.
            if (document == null)
			{
				document = new XDocument();
				rootElement = new XElement(XName.Get(RootElement));
				document.Add(rootElement);
				listElement=new XElement(XName.Get(m_ElementName));
				rootElement.Add(listElement);
			}
			else
			{
				// Get the root node from the base document
				rootElement = document.Element(RootElement);
			}

            // A loaded document without the root element gets one added below; otherwise its
            // existing list element is reused.
            if (rootElement != null)
            {
                listElement = rootElement.Element(m_ElementName);
            }

            // Failed to get, recreate
            if (listElement == null)
            {
                if (rootElement == null)
                {
                    rootElement = new XElement(XName.Get(RootElement));
                    document.Add(rootElement);
                }

                listElement = new XElement(XName.Get(m_ElementName));
                rootElement.Add(listElement);
            }
            else
            {
                // Clear the list node
                listElement.RemoveAll();
            }

            // Update the list
            for (int i = 0; i < Collection.Count; )
            {
                MRUListEntry entry = Collection[i];

                // SavedName is refreshed from the item's ToString only while the item has no
                // pending changes.
                if (entry.Item != null && !entry.Item.IsChanged)
                    entry.SavedName = entry.Item.ToString();

                // File and folder name is empty
                if (string.IsNullOrEmpty(entry.SavedName))
                {
                    Collection.RemoveAt(i);
                    continue;
                }

                // Each entry is written as an Item element with Name and Pinned attributes, the
                // shape that Load reads back.
                XElement itemElement = new XElement("Item", new XAttribute("Name", entry.SavedName), new XAttribute("Pinned", entry.Pinned));
                listElement.Add(itemElement);

                i++;
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;
            settings.CloseOutput = true;

            // Any failure to create or write the file is swallowed, so the in-memory list stays as
            // it is.
            try
            {
                using (XmlWriter writer = XmlWriter.Create(UserSettingsFilePath, settings))
                {
                    document.Save(writer);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each subclass supplies the test for whether an item carries a given saved name;
        /// UpdateMRUListEntryReference takes the first source item that passes it.
        /// </summary>
        protected abstract Func<TDbItemType, string, bool> FindByNameDelegate { get; }

        /// <summary>
        /// Change Pin state.
        /// </summary>
        private void OnMRUListEntryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            MRUListEntry entry = (MRUListEntry) sender;

            // Other property names are ignored, so only pin toggles reorder the list and save it.
            if (args.PropertyName == "Pinned")
            {
                // Removing and then reinserting moves a newly pinned entry to index 0 and an
                // unpinned one to the head of the unpinned block.
                Collection.Remove(entry);
                Insert(entry);

                Save();
            }
        }
        
        /// <summary>
        /// Associate saved names with items in the collection. Remove MRUListEntries with no corresponding Item.
        /// </summary>
        private void UpdateMRUListEntryReference()
        {
            // Entries with no match are gathered and removed after the loop, so the indexes stay
            // valid during it. Remove then detaches their handlers and saves once.
            List<MRUListEntry> removed = new List<MRUListEntry>();
            for (int i = 0; i < Collection.Count; i++)
            {
                var mruListEntry = Collection[i];
                // For each entry, the whole source collection is scanned with FindByNameDelegate,
                // taking the first item whose name matches SavedName.
                TDbItemType screenRecord = m_DbItemCollection.FirstOrDefault(item => FindByNameDelegate(item, mruListEntry.SavedName));

                if (screenRecord == null)
                {
                    removed.Add(Collection[i]);
                    continue;
                }

                Collection[i].Item = screenRecord;
            }

            if (removed.Count > 0)
                Remove(removed);
        }

        /// <summary>
        /// Keep the MRU list in step with items removed from or reset in the source collection.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
			{
				// Items deleted from the source lose their entries here, and each removal saves
				// separately.
				case NotifyCollectionChangedAction.Remove:
                    List<IDbItem> removeItems = new List<IDbItem>();
					foreach (var item in args.OldItems)
						removeItems.Add((IDbItem)item);
                    Remove(removeItems);
                    break;

				// A reset matches every entry again and drops those whose names are gone.
				case NotifyCollectionChangedAction.Reset:
                    UpdateMRUListEntryReference();
                    break;
			}
        }

		#endregion
    }
}
