using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using IDataColumn = ixrinia.Fields.Interfaces.IDataColumn;
using ixrinia.Utilities.Logging;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Exposes a list of values to choose from.
    /// These are real controls present in the original Look HLLAPI environment. Their properties when added can be manipulated/queried.
    /// </summary>
    public abstract class ListBasedField : Field, IListBasedField
    {
        #region private fields

        private   int m_NewIndex;
        private   int m_ListIndex;
        private   List<KeyValuePair<string, string>> m_UnsortedList;
        private   List<KeyValuePair<string, string>> m_SortedList;
        private readonly DataTableObserver m_DataTableObserver;
        private   IDisposable m_ObserverSubscription;


        #endregion

        #region Public Properties

        #region General properties
        /// <summary>
        /// Gets or sets the text of the element.
        /// </summary>
        [PropertyCode(FieldPropertyCodes.Text)]
        public abstract override string Text { get; set; }

        /// <summary>
        /// Gets or sets a value that determines whether the text control displays a standard border.
        /// </summary>
        /// <value>
        /// The actually this property is not supported it will throw an exceptionBorderStyle enumeration indicating the border style to apply.
        /// </value>
        /// <remarks>
        /// The HLLAPI environment has quite a restricted colour scheme.
        /// </remarks>
        public override BackStyle BackStyle
        {
            get
            {
                return BackStyle.Transparent;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the display category of the element
        /// </summary>
        public override DisplayCategory DisplayCategory
        {
            get
            {
                if (!IsAdded)
                {
                    return DisplayCategory.EXTENDED;
                }
                return DisplayCategory.UNKNOWNUNPROTECTED;
            }
        }

        /// <summary>
        /// Gets the description finally displayed to the user, based on the text being displayed.
        /// </summary>
        public virtual string Description
        {
            get
            {
                string text = Text;
                foreach (KeyValuePair<string, string> listItem in InternalCombinedList)
                {
                    (string value, string description) = SplitTextIntoValueDescription(listItem.Key);
                    if (string.CompareOrdinal(value, text) == 0)
                    {
                        return string.IsNullOrEmpty(description) ? value : description;
                    }
                }
                return text;
            }
        }

        /// <summary>
        /// Gets or sets the foreground color of the element.
        /// </summary>
        /// <remarks>
        /// The HLLAPI environment has quite a restricted colour scheme.
        /// </remarks>
        public virtual LookColor ForeColor
        {
            get
            {
                return (LookColor) this["ForeColor", ForeColorDefault];
            }
            set
            {
                this["ForeColor"] = value;
            }
        }

        /// <summary>
        /// Gets an enhanced list (ItemDatas) from the control.
        /// </summary>
        /// <value>The return values from the control.</value>
        /// <remarks>
        /// The CombinedList property contains both values and their descriptions from the loaded list.
        /// </remarks>
        [PropertyCode(FieldPropertyCodes.ItemData)]
        public virtual object ItemData
        {
            get
            {
                Collection itemDataList = new Collection();
                foreach (KeyValuePair<string, string> keyValuePair in this.InternalCombinedList)
                {
                    itemDataList.Add(keyValuePair.Value);
                }
                return itemDataList;
            }
            set
            {
                // A non-string value fails the cast with an InvalidCastException; only null
                // reaches the ArgumentException below.
                var arrayData = (string)value;
                if (arrayData == null)
                {
                    throw new ArgumentException(@"Value must be a string.", "value");
                }
                var values = arrayData.Split(';');
                // Data is matched to entries by position in the unsorted order: missing data
                // becomes an empty string and surplus data is dropped. For three entries and "a;b"
                // the data becomes "a", "b" and "".
                for (var i = 0; i < m_UnsortedList.Count; ++i)
                {
                    var itemData = i < values.Length ? values[i] : "";
                    m_UnsortedList[i] = new KeyValuePair<string, string>(m_UnsortedList[i].Key, itemData);
                }
                // The sorted copy still holds the old data, so it is dropped and rebuilt on next
                // read.
                m_SortedList = null;
                OnPropertyChanged("ItemData");
            }
        }

        /// <summary>
        /// Gets or sets the list of available item datas for the control, as an ordered array string of values.
        /// </summary>
        /// <value>The available item datas for the control.</value>
        /// <remarks>
        /// The individual item datas are separated by a semi-colon character (;).
        /// </remarks>
        [PropertyCode(FieldPropertyCodes.DesignerItemData)]
        public virtual string DesignerItemData
        {
            get
            {
                return GetText(FieldPropertyCodes.DesignerItemData, DesignerItemDataDefault);
            }
            set
            {
                if (value != DesignerItemData)
                {
                    SetText(FieldPropertyCodes.DesignerItemData, value);
                }
            }
        }

        /// <summary>
        /// Gets the default value of DesignerItemDatas.
        /// </summary>
        protected virtual string DesignerItemDataDefault
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets an enhanced list (Lists = values + descriptions) from the control.
        /// </summary>
        /// <value>The return values from the control.</value>
        /// <remarks>
        /// The CombinedList property contains both values and their descriptions from the loaded list.
        /// </remarks>
        [PropertyCode(FieldPropertyCodes.List)]
        public virtual object List
        {
            get
            {
                Collection combinedList = new Collection();
                foreach (KeyValuePair<string, string> keyValuePair in InternalCombinedList)
                {
                    combinedList.Add(keyValuePair.Key);
                }
                return combinedList;
            }
            set
            {
                // A data source is only subscribed to; the list is filled later when the observer
                // receives a table. The subscription is kept so Dispose can end it. Values that
                // are neither a data source, null nor a string are ignored.
                if (value is IDataSource dataSource)
                {
                    m_ObserverSubscription = dataSource.Subscribe(m_DataTableObserver);
                    return;
                }

                // Check for null value
                if (value == null)
                {
                    Clear();
                    return;
                }

                // Check for string value
                if (value is string listValues)
                {
                    Clear();
                    List<KeyValuePair<string, string>> newList = new List<KeyValuePair<string, string>>();
                    if (!string.IsNullOrEmpty(listValues))
                    {
                        // One trailing semicolon is trimmed first so "a;b;" gives two entries, not
                        // a third empty one. Entries are trimmed and get empty data.
                        string[] combinedListStr = listValues.TrimLastCharacter(';').Split(';');
                        foreach (string listItem in combinedListStr)
                        {
                            newList.Add(new KeyValuePair<string, string>(listItem.Trim(), string.Empty));
                        }
                        InternalCombinedList = newList;
                        // The selection is re-found by matching the current base text against each
                        // entry's value part.
                        SetListIndexWithoutChangingText(BaseText);
                    }
                    else
                    {
                        //editbox must be empty if Designer List is empty, because the editbox may contain strings 
                        //which would not be with valid predefined values so if it would be saved it would not constract
                        base.Text = "";
                        InternalCombinedList = newList;
                        SetListIndexWithoutChangingText(-1);
                    }

                    // NewIndex points at the last entry, or -1 for an empty list.
                    m_NewIndex = newList.Count - 1;
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of available items for the control, as a string of values.
        /// </summary>
        /// <value>The available items for the control.</value>
        /// <remarks>
        /// The individual items are separated by a semi-colon character (;).
        /// </remarks>
        [PropertyCode(FieldPropertyCodes.DesignerList)]
        public virtual string DesignerList
        {
            get
            {
                return GetText(FieldPropertyCodes.DesignerList, DesignerListDefault);
            }
            set
            {
                if (value != DesignerList)
                {
                    SetText(FieldPropertyCodes.DesignerList, value);
                }
            }
        }

        /// <summary>
        /// Gets the default value of DesignerLists.
        /// </summary>
        protected virtual string DesignerListDefault
        {
            get
            {
                return MergeValueDescriptionLists(ReturnValues, DisplayValues);
            }
        }

        /// <summary>
        /// Gets the raw underlying HostField char-attribute pair ReturnValues
        /// </summary>
        [PropertyCode(FieldPropertyCodes.ReturnValues)]
        [Browsable(false)]
        [RuntimeOnly]
        public string ReturnValues
		{
            get
            {
                return GetText(FieldPropertyCodes.ReturnValues, HostField.ChoiceValues);
            }
        }

        /// <summary>
        /// Gets the raw underlying HostField char-attribute pair DisplayValues
        /// </summary>
        [PropertyCode(FieldPropertyCodes.DisplayValues)]
        [Browsable(false)]
        [RuntimeOnly]
        public string DisplayValues
        {
            get
            {
                return GetText(FieldPropertyCodes.DisplayValues, HostField.ChoiceDescriptions);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the list returns descriptions.
        /// </summary>
        [Browsable(false)]
        public bool HasDescriptions
        {
            get
            {
                // An entry counts as having a description when its key contains '=' anywhere, even
                // as the first character.
                return CombinedList.Select(listItem => listItem.Key).Any(listItemValue => listItemValue.IndexOf('=') != -1);
            }
        }

        #endregion

        #region Collection Indexes and sorting

        /// <summary>
        /// Gets the list count.
        /// </summary>
        [PropertyCode(FieldPropertyCodes.ListCount)]
        public virtual int ListCount
        {
            get
            {
                return InternalCombinedList.Count;
            }
        }

        /// <summary>
        /// Gets or sets the current selected list item.
        /// </summary>
        /// <value>The Descriptioncurrent selected list item.</value>
        [PropertyCode(FieldPropertyCodes.ListIndex)]
        public virtual int ListIndex
        {
            get
            {
                return m_ListIndex;
            }
            set
            {
                SetListIndexWithoutChangingText(value);
                // An index out of range has already been turned into -1 by the call above, so this
                // only runs for a valid entry.
                if (m_ListIndex != -1)
                {
                    // Only the value part (text before the first '=') becomes the text, so for
                    // "A=Apple" the text is set to "A".
                    Text = SplitTextIntoValueDescription(InternalCombinedList[m_ListIndex].Key).Item1;
                }
            }
        }

        protected virtual void SetListIndexWithoutChangingText(int value)
        {
            if (value != m_ListIndex)
            {
                m_ListIndex = value;

                // Ensure bounds
                if (m_ListIndex < -1 || m_ListIndex >= ListCount)
                {
                    m_ListIndex = -1;
                }

                OnPropertyChanged("ListIndex");
            }
        }

        protected virtual void SetListIndexWithoutChangingText(string text)
        {
            // An empty or null text leaves the selection untouched rather than clearing it.
            if (!string.IsNullOrEmpty(text))
            {
                int newIndex = -1;
                List<KeyValuePair<string, string>> combinedList = InternalCombinedList;
                for (int i = 0; i < combinedList.Count; i++)
                {
                    string valuePart = SplitTextIntoValueDescription(combinedList[i].Key).Item1;
                    // Matching is ordinal and case-sensitive against the value part only; the
                    // first match wins when values repeat.
                    if (string.CompareOrdinal(valuePart, text) == 0)
                    {
                        newIndex = i;
                        break;
                    }
                }
                SetListIndexWithoutChangingText(newIndex);
            }
        }

        /// <summary>
        /// Gets the index of last added/inserted item.
        /// </summary>
        /// <returns>Index of last added/inserted item.</returns>
        [PropertyCode(FieldPropertyCodes.NewIndex)]
        public virtual int NewIndex
        {
            get
            {
                return m_NewIndex;
            }
        }

        /// <summary>
        /// Gets or sets whether the list is sorted.
        /// </summary>
        [PropertyCode(FieldPropertyCodes.Sorted)]
        public virtual bool Sorted
        {
            get
            {
                return (bool)this["Sorted", SortByDefault];
            }
            set
            {
                if (value != Sorted)
                {
                    SetBoolean(FieldPropertyCodes.Sorted, value);
                    if (value)
                    {
                        OnPropertyChanged("List");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the default of sort by.
        /// </summary>
        private bool SortByDefault
        {
            get
            {
                // Sorting is on by default only for fields not flagged as added on the host and
                // not of the drop-down class.
                return !HostField.IsAdded && !(HostField.Class == global::ixrinia.Repository.Interfaces.FieldClass.DropDown);
            }
        }
        #endregion

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="ListBasedField"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="controlType">
        /// Type of the control.
        /// </param>
        protected ListBasedField(Screen screen, FieldType controlType)
            : this(screen, new HostField(screen.HostScreen) { Type = controlType })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListBasedField"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="hostField">The host field.</param>
        protected ListBasedField(Screen screen, HostField hostField)
            : base(screen, hostField)

        {
            m_NewIndex = -1;
            m_ListIndex = -1;
            LoadInternalList();

            m_DataTableObserver = new DataTableObserver(this);
        }

        /// <summary>
        /// Releases the unmanaged and optionally the managed resources used by the <see cref="Field"/>.
        /// </summary>
        /// <param name="dispose"><c>true</c> to release both managed and unmanaged resources, <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool dispose)
        {
            m_ObserverSubscription?.Dispose();
            base.Dispose(dispose);
        }

        #region IListBasedField Members

        [Browsable(false)]
        public IReadOnlyList<KeyValuePair<string, string>> CombinedList
        {
            get
            {
                return InternalCombinedList.AsReadOnly();
            }
        }

        protected List<KeyValuePair<string, string>> InternalCombinedList
        {
            get
            {
                // Two lists are kept: the unsorted one holds the order items were given in, and
                // the sorted copy is built lazily from it and dropped whenever the unsorted list
                // is replaced. Inserts and removals through this property go to whichever list is
                // current, so while sorted they change only the sorted copy.
                if (!Sorted)
                {
                    return m_UnsortedList;
                }

                // The sorted copy is rebuilt only when it was discarded; callers that edit an
                // entry in place call Sort() themselves to reorder it.
                if (m_SortedList == null)
                {
                    Sort();
                }

                return m_SortedList;
            }
            set
            {
                // Replacing the list always drops the sorted copy so the next read re-sorts the
                // new contents; an empty property name signals that every property may have
                // changed.
                m_UnsortedList = value;
                m_SortedList = null;
                OnPropertyChanged(string.Empty);
            }
        }
        #endregion

        string IListBasedField.Text
        {
            get
            {
                return this.Text;
            }
        }
        public override HostField HostField
        {
            set
            {
                base.HostField = value;
                LoadInternalList();
            }
        }

        /// <summary>
        /// Takes the next item from the front of the string and shortens the string past the
        /// separator. Any of '|', ';' or ',' separates, so "1|2,3" gives "1", "2", "3" over three
        /// calls; an empty or null string yields an empty item.
        /// </summary>
        private static string NextValue(ref string values)
        {
            if (string.IsNullOrEmpty(values))
            {
                return string.Empty;
            }

            int pos = values.IndexOfAny(new [] {'|', ';', ','});
            if (pos == -1)
            {
                string retValue = string.Copy(values);
                values = string.Empty;
                return retValue;
            }

            string value = values.Substring(0, pos);
            values = values.Substring(pos + 1);

            return value;
        }

        /// <summary>
        /// Merges the value description lists.
        /// </summary>
        /// <param name="values">Returned values.</param>
        /// <param name="descriptions">Display descriptions.</param>
        /// <returns>A list compatible with the new combined format.
        /// </returns>
        public string MergeValueDescriptionLists(string values, string descriptions)
        {
            StringBuilder returnValues = new StringBuilder();

            // Runs until both strings are used up, so the longer list sets the number of items.
            // Value "1;2" with description "One" gives "1=One;2".
            while (!(string.IsNullOrEmpty(values) && string.IsNullOrEmpty(descriptions)))
            {
                string value = NextValue(ref values);
                string description = NextValue(ref descriptions);
                string newItem = string.Empty;
                // Pairs where both sides are empty are skipped entirely, so an empty item in the
                // middle shifts nothing but leaves no gap in the output.
                if (!(string.IsNullOrEmpty(value)) && !(string.IsNullOrEmpty(description)))
                {
                    newItem = value + "=" + description;
                }
                else if (!(string.IsNullOrEmpty(value)))
                {
                    newItem = value;
                }
                else if (!(string.IsNullOrEmpty(description)))
                {
                    newItem = "=" + description;
                }

                // Combine the two lists into a 'Merged' list:
                if (!string.IsNullOrEmpty(newItem))
                {
                    if (returnValues.Length > 0)
                    {
                        returnValues.Append(";");
                    }

                    returnValues.Append(newItem);
                }
            }

            return returnValues.ToString();
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // A change to either designer property rebuilds the internal list before listeners are
            // told, so they see the reloaded list.
            if (propertyName == "DesignerList" || propertyName == "DesignerItemData")
            {
                LoadInternalList();
            }
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Splits a list of values (combining values and descriptions or not) into the different contained options.
        /// </summary>
        /// <param name="list">The list to be explored.</param>
        /// <returns>The contained single-value entries.</returns>
        /// <remarks>
        /// The list is not expected to be semi-colon terminated.
        /// If there are missing columns in the designer lists, they will be suppressed (by the time the user operates the control).
        /// </remarks>

        private static IEnumerable<string> Split(string list)
        {
            if (string.IsNullOrEmpty(list))
            {
                yield break;
            }

            // Splits on semicolons outside double quotes, so "a;\"b;c\";d" gives a, "b;c" and d
            // with the quotes kept. After a split, i is set to the separator and the loop's
            // increment moves past it. A trailing semicolon yields no empty final entry.
            for (int i = 0; i < list.Length; ++i)
            {
                int offset = i;
                bool inQuote = false;

                while (offset < list.Length)
                {
                    if ('"' == list[offset])
                    {
                        inQuote = !inQuote;
                    }

                    if (';' == list[offset] && !inQuote)
                    {
                        yield return list.Substring(i, offset - i);
                        i = offset;
                        break;
                    }
                    ++offset;
                }

                // Reaching the end without a separator means the rest is the last entry.
                if (offset >= list.Length)
                {
                    yield return list.Substring(i, offset - i);
                    yield break;
                }
            }
        }

    
        /// <summary>
        /// Removes quotation marks from a string.
        /// </summary>
        /// <param name="value">The value that may contain quotation marks.</param>
        /// <returns>A string with all quotation marks removed.</returns>

        private static string RemoveQuotes(string value)
        {
            int index = 0;

            // Removes every double quote, one at a time, from anywhere in the string.
            while (index >= 0)
            {
                index = value.IndexOf('"');
                if (index >= 0)
                {
                    value = value.Remove(index, 1);
                }
            }

            return value;
        }

        /// <summary>
        /// Combines the given list values with their list data values to return KeyValuePairs
        /// </summary>
        /// <param name="list">The list of values.</param>
        /// <param name="listData">The list of data associated with each item.</param>
        /// <returns>The combined values.</returns>
        /// <remarks>
        /// Both lists are expected not to be semi-colon terminated.
        /// If there are missing entries in the designer lists, they will be suppressed (by the time the user operates the).
        /// control.
        /// </remarks>
        private static List<KeyValuePair<string, string>> CombineValueDataStrings(string list, string listData)
        {
            // Split lists into arrays
            IEnumerable<string> listItems = string.IsNullOrEmpty(list) ? new List<string>() : new List<string>(Split(list));

            // Item data is split plainly on semicolons, without the quote handling used for the
            // items.
            IEnumerable<string> listItemDatas = string.IsNullOrEmpty(listData) ? new List<string>() : new List<string>(listData.Split(';'));

            // Data is padded with empty strings so Zip keeps every item; surplus data beyond the
            // item count is dropped by Zip.
            if (listItemDatas.Count() < listItems.Count())
            {
                listItemDatas = listItemDatas.Concat(Enumerable.Repeat(string.Empty, listItems.Count() - listItemDatas.Count()));
            }

            // Combine the two lists into a 'Combined' list:
            return listItems.Zip(listItemDatas, (s1, s2) => new KeyValuePair<string, string>(RemoveQuotes(s1), s2)).ToList();
        }

        /// <summary>
        /// Gets properties from the field
        /// changed base class TryGetPropertyValue to also get itemdata, description, sorted etc.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="index">The index of the item.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>True when found.</returns>
        public override bool TryGetPropertyValue(string propertyName, int[] index, out object propertyValue)
        {
            propertyValue = null;
            // Only single-dimension indexes are handled; others report not found so callers can
            // fall back.
            if (index.Length != 1)
            {
                return false;
            }

            // An out-of-range index returns an empty string and counts as found, whatever the
            // property name.
            if (index[0] < 0 || index[0] >= InternalCombinedList.Count)
            {
                propertyValue = string.Empty;
                return true;
            }

            if (string.Compare(propertyName, "List", StringComparison.OrdinalIgnoreCase) == 0)
            {
                propertyValue = InternalCombinedList[index[0]].Key;
                return true;
            }

            if (string.Compare(propertyName, "ItemData", StringComparison.OrdinalIgnoreCase) == 0)
            {
                propertyValue = InternalCombinedList[index[0]].Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the value of an indexed property.
        /// </summary>
        /// <param name="propertyName">The name of the indexed property to be searched for.</param>
        /// <param name="index">The zero-based index of the element.</param>
        /// <returns>The value for the property.</returns>
        public override object GetPropertyValue(string propertyName, int[] index)
        {
            if (index.Length != 1)
            {
                throw new ArgumentException("index");
            }

            object propertyValue;
            if (!TryGetPropertyValue(propertyName, index, out propertyValue))
            {
                throw new ArgumentException("propertyName");
            }

            return propertyValue;
        }

        /// <summary>
        /// Sets the value of an indexed property.
        /// </summary>
        /// <param name="propertyName">The name of the indexed property to be searched for.</param>
        /// <param name="index">The zero-based index of the element.</param>
        /// <param name="propertyValue">The new property value.</param>
        public override void SetPropertyValue(string propertyName, int[] index, object propertyValue)
        {
            if (index.Length != 1)
            {
                throw new ArgumentException("index");
            }

            // Setting any indexed property to null removes the item at that index.
            if (propertyValue == null)
            {
                RemoveItem(index[0]);
                return;
            }

            if (string.Compare(propertyName, "List", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // A negative index appends a new item instead of replacing one.
                if (index[0] < 0)
                {
                    AddItem(propertyValue.ToString(), string.Empty, -1);
                    return;
                }

                SetItem(propertyValue.ToString(), index[0]);
                return;
            }

            if (string.Compare(propertyName, "ItemData", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (index[0] < 0)
                {
                    AddItem(string.Empty, propertyValue.ToString(), -1);
                    return;
                }

                SetItemData(propertyValue.ToString(), index[0]);
                return;
            }

            //Not Supported Property
        }

        #region ITransactionalField Members

        #region New Api Methods
        /// <summary>
        /// Adds an item to the control.
        /// </summary>
        /// <param name="value">The object to add to the list.</param>
        /// <returns>Returns the index for the text control.</returns>
        /// <remarks>
        /// This method still calls AddItem in the implementation
        /// </remarks>
        [NewlookMethod]
        public virtual int AddItem(object value)
        {
            // Returns 1 when the item was added and 0 when the position was rejected, not the new
            // index.
            return (AddItem(value.ToString(), string.Empty, -1) >= 0) ? 1 : 0;
        }
        #endregion

        /// <summary>
        /// Adds an item to the control.
        /// </summary>
        /// <param name="value">The object to add to the list.</param>
        /// <param name="index">The zero-based index of the item in the list.</param>
        /// <returns>Returns the index for the text control.</returns>
        [NewlookMethod]
        public virtual int AddItem(object value, int index)
        {
            return (AddItem(value.ToString(), string.Empty, index) >= 0) ? 1 : 0;
        }

        public int AddItem(string text, string data)
        {
            return AddItem(text, data, -1);
        }

        public int AddItem(string text, string data, int index)
        {
            if (Sorted)
            {
                // When sorted the requested index is ignored and the item goes after every entry
                // that does not compare greater, so equal keys keep their insertion order.
                m_NewIndex = KeyValuePairComparer.FindInsertionPosition(InternalCombinedList, text);
                InternalCombinedList.Insert(m_NewIndex, new KeyValuePair<string, string>(text, data));
            }
            else
            {
                if (index < 0)
                {
                    index = InternalCombinedList.Count;
                }

                // An index beyond the end is rejected with -1 and the list is left unchanged; an
                // index equal to the count appends.
                if (index > InternalCombinedList.Count)
                {
                    m_NewIndex = -1;
                    return m_NewIndex;
                }
                m_NewIndex = index;
                InternalCombinedList.Insert(m_NewIndex, new KeyValuePair<string, string>(text, data));
            }

            OnPropertyChanged("List");
            OnPropertyChanged("NewIndex");

            return m_NewIndex;
        }

        /// <summary>
        /// Deletes all of a collection from a control's list.
        /// </summary>
        /// <param name="index">The zero-based index of the item in the list.</param>
        /// <returns>Returns the index for the text control.</returns>
        [NewlookMethod]
        public virtual int RemoveItem(int index)
        {
            if (index < 0 || index >= InternalCombinedList.Count)
            {
                return 0;
            }

            InternalCombinedList.RemoveAt(index);
            // After a removal there is no last added item, so NewIndex is reset.
            m_NewIndex = -1;
            OnPropertyChanged("List");
            OnPropertyChanged("NewIndex");
            return 1;
        }

        /// <summary>
        /// Clears the control's contents, and then transmits new field data as a string of semi-colon concatenated values.
        /// </summary>
        /// <returns>Returns the index for the text control.</returns>
        [NewlookMethod]
        public virtual int Clear()
        {
            // Clear empties the current list; when sorted this is only the sorted copy, and the
            // unsorted list keeps its entries.
            InternalCombinedList.Clear();
            m_ListIndex = -1;
            m_NewIndex = -1;
            OnPropertyChanged("List");
            OnPropertyChanged("ListIndex");
            OnPropertyChanged("NewIndex");
            return 1;
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Sorts the current list.
        /// </summary>
        private void Sort()
        {
            // The copy from the unsorted list is made only when none exists, so edits already made
            // to the sorted copy survive a re-sort.
            if (m_SortedList == null)
            {
                m_SortedList = new List<KeyValuePair<string, string>>(m_UnsortedList);
            }
            m_SortedList.Sort(new KeyValuePairComparer());
        }

        /// <summary>
        /// Sorts the specified list.
        /// </summary>
        /// <param name="list">To be sorted.</param>
        private static void Sort(List<KeyValuePair<string, string>> list)
        {
            list.Sort(new KeyValuePairComparer());
        }

        /// <summary>
        /// Sets the item by key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="index">The index.</param>
        private void SetItem(string key, int index)
        {
            // The index is not range-checked, so an invalid one throws from the list indexer.
            this.m_NewIndex = index;
            KeyValuePair<string, string> keyValuePair = new KeyValuePair<string, string>(key, InternalCombinedList[m_NewIndex].Value);
            InternalCombinedList[this.m_NewIndex] = keyValuePair;
            if (Sorted)
            {
                Sort();
                // After re-sorting, NewIndex follows the edited entry to its new position.
                m_NewIndex = InternalCombinedList.IndexOf(keyValuePair);
            }
            OnPropertyChanged("List");
        }

        /// <summary>
        /// Sets an item data by index.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="index">The index.</param>
        private void SetItemData(string value, int index)
        {
            this.m_NewIndex = index;
            InternalCombinedList[this.m_NewIndex] = new KeyValuePair<string, string>(InternalCombinedList[this.m_NewIndex].Key, value);
            if (Sorted)
            {
                Sort();
            }
            OnPropertyChanged("List");
        }
        #endregion

        #region Calculating and updating helpers
        /// <summary>
        /// Calculates the elements most appropriate property values.
        /// </summary>
        /// <returns><c>True</c> when successful.</returns>
        protected override bool CalculateProperties(CalculatePropertyHelper helper)
        {
                // Designer list values pass through ApplyDesignerListValue, which can append them
                // to the host-derived default list.
                helper.CalculateProperty(FieldPropertyCodes.DesignerList, (propertyMetaInfo, value, append) => ApplyDesignerListValue(value, append), true, true);
                helper.CalculateProperty(FieldPropertyCodes.Text);

            return true;
        }

        private void ApplyDesignerListValue(object value, bool append)
        {
            if (value == null)
            {
                // Nothing to update
                return;
            }

            var stringValue = value as string;
            if (stringValue != null)
            {
                // When appending, the host default comes first and the supplied list follows after
                // a semicolon; with no default the value replaces the list.
                if (append && !string.IsNullOrEmpty(DesignerListDefault))
                {
                    LoadInternalList(DesignerListDefault + ";" + stringValue);
                    return;
                }
                LoadInternalList(stringValue);
                return;
            }

            // Non-string values, such as a data source, go through the List setter.
            List = value;
        }

        /// <summary>
        /// Loads the internal list reading the <see cref="DesignerList"/> property.
        /// </summary>
        protected void LoadInternalList()
        {
            LoadInternalList(DesignerList);
        }

        /// <summary>
        /// Loads the internal list with the given string value
        /// </summary>
        /// <param name="listAsString">String value representing the list.</param>
        protected void LoadInternalList(string listAsString)
        {
            var combinedList = CombineValueDataStrings(listAsString, DesignerItemData);
            // The base text is read rather than Text, so any override of Text in a derived class
            // plays no part in matching against the list.
            var thisText = base.Text;
            if (!string.IsNullOrEmpty(thisText))
            {
                int i;
                for (i = 0; i < combinedList.Count; i++)
                {
                    string valuePart = SplitTextIntoValueDescription(combinedList[i].Key).Item1;
                    if (string.CompareOrdinal(valuePart, thisText) == 0)
                    {
                        break;
                    }
                }

                // Reaching the end means no entry's value part equals the current text, so the
                // text is appended as an entry of its own and the shown value stays selectable.
                if (i == combinedList.Count)
                {
                    combinedList.Add(new KeyValuePair<string, string>(thisText, ""));
                }
            }

            // Same default logic as the standard control, there's no point in having the value matching the list and no newIndex afterwards
            m_NewIndex = combinedList.Count - 1;

            // When sorted, the last entry (the current text appended above, if it was absent)
            // moves, so its position is looked up again after sorting; IndexOf matches on both key
            // and value, so an identical earlier pair would win.
            if (m_NewIndex >= 0 && Sorted)
            {
                // Find the NewIndex after sorting for valid ListIndex setting below
                var newValue = combinedList[m_NewIndex];
                Sort(combinedList);
                m_NewIndex = combinedList.IndexOf(newValue);
            }

            InternalCombinedList = combinedList;

            SetListIndexWithoutChangingText(BaseText);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Extracts the value equivalent to the given description.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>The value, all or nothing.</returns>
        protected string ValueFromDescription(string input)
        {
            foreach (KeyValuePair<string, string> listItem in InternalCombinedList)
            {
                // If value-description pairs, pick description, otherwise leave
                (string value, string description) = SplitTextIntoValueDescription(listItem.Key);
                // Matching is on the description part; an entry without '=' has an empty
                // description, so it only matches an empty input.
                if (string.CompareOrdinal(description, input) == 0)
                {
                    // Found value for description so return it
                    return value;
                }
            }
            // When no description matches, the input is returned unchanged.
            return input;
        }

        protected (string value, string description) SplitTextIntoValueDescription(string input)
        {
            if (input == null)
            {
                return (string.Empty, string.Empty);
            }

            // Only the first '=' splits, so "a=b=c" gives value "a" and description "b=c".
            int equalsCharPos = input.IndexOf('=');
            if (equalsCharPos < 0)
            {
                //we have no separators
                return (input, string.Empty);
            }

            return (input.Substring(0, equalsCharPos), input.Substring(equalsCharPos + 1));
        }
        #endregion

        #region IObjectMetaInfoAccessor members

        string IObjectMetaInfoAccessor.ObjectName
        {
            get
            {
                return ObjectName;
            }
        }
        #endregion

        /// <summary>
        /// Observes changes between <see cref="IDataTable"/> objects.
        /// </summary>
        private class DataTableObserver : IObserver<IDataTable>
        {
            private readonly ListBasedField m_ListBasedField;

            public DataTableObserver(ListBasedField listBasedField)
            {
                m_ListBasedField = listBasedField;
            }

            public void OnNext(IDataTable value)
            {
                var newList = LoadListFromDataTable(value);
                // A non-blank current text is appended so the shown value stays in the loaded
                // list.
                if (!string.IsNullOrWhiteSpace(m_ListBasedField.Text)
                    && !newList.Any(item => string.CompareOrdinal(m_ListBasedField.SplitTextIntoValueDescription(item.Key).Item1, m_ListBasedField.Text) == 0))
                {
                    newList.Add(new KeyValuePair<string, string>(m_ListBasedField.Text, string.Empty));
                }
                m_ListBasedField.InternalCombinedList = newList;
            }

            public void OnError(Exception error)
            {
                DebugSingleton.Trace(LogCategory.Datasource, "Error while loading '{0}' from datasource: '{1}'.", GetType().Name, error.Message);
                m_ListBasedField.InternalCombinedList.Clear();
                // Anything from "'<?xml" onward is cut from the message before it is shown as
                // text.
                var indexOfXml = error.Message.IndexOf("'<?xml", StringComparison.Ordinal);
                m_ListBasedField.Text = (indexOfXml != -1) ? error.Message.Substring(0, indexOfXml) : error.Message;
            }

            public void OnCompleted()
            {
            }

            private static IEnumerable<string> LoadEnumerableFromDataTable(IDataTable dataTable)
            {
                foreach (IDataRow dataRow in dataTable.Rows)
                {
                    // The first column gives the value and, when present, the second gives the
                    // description, joined as "value=description"; further columns are ignored.
                    var column = dataTable.Columns[0];
                    var result = dataRow[column.Name].ToString();

                    if (dataTable.Columns.Count > 1)
                    {
                        var descriptionColumn = dataTable.Columns[1];
                        result = string.Join("=", new []{ result, dataRow[descriptionColumn.Name].ToString() });
                    }

                    yield return result;
                }
            }

            private static List<KeyValuePair<string, string>> LoadListFromDataTable(IDataTable dataTable)
            {
                return LoadEnumerableFromDataTable(dataTable).Select(item => new KeyValuePair<string, string>(item, string.Empty)).ToList();
            }
        }

        /// <summary>
        /// Compares whether one KeyValuePair is greater than, less than, or equal to another.
        /// </summary>
        private class KeyValuePairComparer : IComparer<KeyValuePair<string, string>>
        {
            #region	Implementation

            /// <summary>
            /// Compares two values and returns whether one is less than, greater than, or equal to the other.
            /// </summary>
            /// <returns>
            /// value     -   Description
            ///  Less than zero		The value of <paramref name="v1"/> is less than the value of <paramref name="v2"/>.
            ///  Zero				The values are equal.
            ///  Greater than zero  The value of <paramref name="v1"/> is greater than the value of <paramref name="v2"/>.
            /// </returns>
            public int Compare(KeyValuePair<string, string> v1, KeyValuePair<string, string> v2)
            {
                string s1 = v1.Key;
                string s2 = v2.Key;

                // Find the first ocurrence of Tab in both strings
                int index = s1.IndexOf('\t');
                if (index >= 0)
                {
                    s1 = s1.Substring(index + 1);
                }
                index = s2.IndexOf('\t');
                if (index >= 0)
                {
                    s2 = s2.Substring(index + 1);
                }

                // now locate the = char in both strings
                index = s1.IndexOf('=');
                if (index >= 0)
                {
                    s1 = s1.Substring(0, index);
                }

                index = s2.IndexOf('=');
                if (index >= 0)
                {
                    s2 = s2.Substring(0, index);
                }

                // Compare the resulting strings, if they're integer numbers, they're compared as such
                int number1;
                int number2;
                // Keys that both parse as integers compare numerically, so "9" sorts before "10";
                // otherwise comparison is ordinal and ignores case.
                if (int.TryParse(s1, out number1) && int.TryParse(s2, out number2))
                {
                    return number1.CompareTo(number2);
                }

                return string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase);
            }
            #endregion
            /// <summary>
            /// Finds the insertion position for a new value in a sorted list.
            /// </summary>
            /// <param name="list">The sorted list.</param>
            /// <param name="value">The value to be inserted.</param>
            /// <returns>The index to insert in the list.</returns>
            public static int FindInsertionPosition(List<KeyValuePair<string, string>> list, string value)
            {
                var comparer = new KeyValuePairComparer();
                var pos = 0;
                foreach (var kvp in list)
                {
                    if (comparer.Compare(new KeyValuePair<string, string>(value, string.Empty), kvp) < 0)
                    {
                        return pos;
                    }
                    pos++;
                }

                return pos;
            }
        }
    }
}
