using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ixrinia.Utilities;

namespace ixrinia.Objects;

/// <summary>
///     Collection of <see cref="ObservableObject" />
/// </summary>
/// <seealso cref="ObservableObject" />
/// <seealso cref="IList" />
/// <seealso cref="IMove" />
/// <seealso cref="IObjectMetaInfoAccessor" />
[ObjectClass(ObjectClass.Collection)]
public class Collection : ObservableObject, IObjectMetaInfoAccessor, INotifyCollectionChanged, IList, IMove
{
    #region Nested Classes, Enums

    /// <summary>
    ///     NullEnumerator class.
    /// </summary>
    /// <seealso cref="IEnumerator" />
    private class NullEnumerator : IEnumerator
    {
        #region Properties

        private IEnumerator Enumerator { get; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="NullEnumerator" /> class.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        public NullEnumerator(IEnumerator enumerator)
        {
            Enumerator = enumerator;
        }

        #endregion

        #region IEnumerator implementation

        /// <summary>
        ///     Gets the current element in the collection.
        /// </summary>
        /// <returns>
        ///     The current element in the collection.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        ///     The enumerator is positioned before the first element of the
        ///     collection or after the last element.
        /// </exception>
        public object Current
        {
            get
            {
                // Items stored as the shared sentinel come back as null, so callers never see the
                // sentinel object itself.
                if (NullObject == Enumerator.Current)
                {
                    return null;
                }

                return Enumerator.Current;
            }
        }

        /// <inheritdoc />
        public bool MoveNext()
        {
            return Enumerator.MoveNext();
        }

        /// <summary>
        ///     Sets the enumerator to its initial position, which is before the first element in the collection.
        /// </summary>
        public void Reset()
        {
            Enumerator.Reset();
        }

        #endregion
    }

    private enum CollectionPropertyCodes
    {
        /// <summary>
        /// Custom property codes start after Items and grow by one for each named item, so they
        /// stay clear of the Count code.
        /// </summary>
        User = 1000,
        Count = 12000,
        Items
    }

    #endregion

    #region Fields, Constants

    /// <summary>
    /// Shared sentinel stored in place of null, so the inner list never holds a null entry and
    /// IndexOf, Contains and Remove can find "null" items by reference.
    /// </summary>
    private static readonly object NullObject;

    private readonly List<object> m_List;
    private ObjectMetaInfo m_CustomObjectMetaInfo;
    private int m_NextCustomPropertyCode;

    /// <summary>
    ///     Static constructor.
    /// </summary>
    static Collection()
    {
        NullObject = new object();
        StaticObjectMetaInfo = new ObjectMetaInfo(typeof(Collection));
    }

    #endregion
    
    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    public Collection() : this(string.Empty)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    /// <param name="name">Name of the list.</param>
    public Collection(string name) : this(name, typeof(object))
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    /// <param name="itemType">item type.</param>
    public Collection(Type itemType) : this(string.Empty, itemType)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    /// <param name="name">Name of the list.</param>
    /// <param name="itemType">item type.</param>
    public Collection(string name, Type itemType)
    {
        ObjectName = name;
        ItemType = itemType;
        m_List = new List<object>();
        // The first named item gets Items + 1, since CreateCustomMetaInfo increments before use.
        m_NextCustomPropertyCode = (int)CollectionPropertyCodes.Items;
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    /// <param name="list">list, whose items to put into the new instance of the <see cref="Collection" />.</param>
    public Collection(IEnumerable list) : this(string.Empty, list)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    /// <param name="capacity">initial capacity of the collection.</param>
    public Collection(int capacity) : this(string.Empty, typeof(object))
    {
        Capacity = capacity;
    }

    #region Public Constructor
    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    /// <param name="name">Name of the list.</param>
    /// <param name="list">list, whose items to put into the new instance of the <see cref="Collection" />.</param>
    public Collection(string name, IEnumerable list) : this(name, GetItemType(list.GetType()), list)
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Collection" /> class.
    /// </summary>
    /// <param name="name">Name of the list.</param>
    /// <param name="itemType">item type.</param>
    /// <param name="list">list, whose items to put into the new instance of the <see cref="Collection" />.</param>
    public Collection(string name, Type itemType, IEnumerable list) : this(name, itemType)
    {
        foreach (var item in list)
        {
            // Nulls from the source list become the sentinel so they keep their position.
            m_List.Add(item ?? NullObject);
        }
    }

    /// <summary>
    /// Takes the generic argument of the first IEnumerable&lt;T&gt; the runtime type implements; a
    /// non-generic list falls back to object. For a List&lt;int&gt; this yields int.
    /// </summary>
    private static Type GetItemType(Type listType)
    {
        Type result = typeof(object);
        // Return the first implemented IEnumerable<T>:
        listType = listType
            .GetInterfaces()
            .FirstOrDefault(type => string.CompareOrdinal(type.Name, "IEnumerable`1") == 0);
        if (listType != null)
        {
            result = listType.GetGenericArguments()[0];
        }

        return result;
    }

    #endregion Public Constructor

    #region Public Accessors

    /// <summary>
    ///     Gets the count.
    /// </summary>
    [PropertyCode(CollectionPropertyCodes.Count)]
    [ReadOnly(true)]
    [RuntimeOnly(true)]
    public int Count => m_List.Count;

    /// <summary>
    ///     Gets or sets the capacity.
    /// </summary>
    public int Capacity
    {
        get => m_List.Capacity;
        set => m_List.Capacity = value;
    }

    /// <summary>
    ///     Gets a value indicating whether this instance is fixed size.
    /// </summary>
    [Browsable(false)]
    public bool IsFixedSize => ((IList)m_List).IsFixedSize;

    /// <summary>
    ///     Gets a value indicating whether this instance is read only.
    /// </summary>
    [Browsable(false)]
    public bool IsReadOnly => ((IList)m_List).IsReadOnly;

    /// <summary>
    ///     Gets a value indicating whether this instance is synchronized.
    /// </summary>
    [Browsable(false)]
    public bool IsSynchronized => ((ICollection)m_List).IsSynchronized;

    /// <summary>
    ///     Gets or sets the <see cref="Object" /> at the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    [Browsable(false)]
    public object this[int index]
    {
        get
        {
            // Out-of-range reads return null instead of throwing, which looks the same as a stored
            // null; the setter keeps the list's own range check.
            if (index < 0 || index >= m_List.Count)
            {
                return null;
            }

            return ReferenceEquals(m_List[index], NullObject) ? null : m_List[index];
        }
        set
        {
            // Event args are built before the write so they still carry the replaced item. The new
            // value is given as passed, not as the sentinel.
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value,
                this[index], index);
            if (value == null)
            {
                m_List[index] = NullObject;
            }
            else
            {
                m_List[index] = value;
            }

            InvalidateObjectMetaInfo();
            OnCollectionChanged(this, args);
        }
    }

    /// <summary>
    ///     Gets the sync root.
    /// </summary>
    [Browsable(false)]
    public object SyncRoot => ((ICollection)m_List).SyncRoot;

    /// <summary>
    ///     Gets the type of the item.
    /// </summary>
    [Browsable(false)]
    public Type ItemType { get; }

    /// <summary>
    ///     Adds the specified object.
    /// </summary>
    /// <param name="_object">The object.</param>
    public virtual int Add(object _object)
    {
        if (_object == null)
        {
            _object = NullObject;
        }

        // The new item's index equals the count before adding, e.g. 3 items means the item lands
        // at index 3.
        var result = m_List.Count;
        m_List.Add(_object);
        InvalidateObjectMetaInfo();
        OnCollectionChanged(this,
            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                ReferenceEquals(_object, NullObject) ? null : _object, result));
        OnPropertyChanged("Count");
        return result;
    }

    /// <summary>
    ///     Clears this instance.
    /// </summary>
    public virtual void Clear()
    {
        m_List.Clear();
        InvalidateObjectMetaInfo();
        OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        OnPropertyChanged("Count");
    }

    /// <summary>
    ///     Determines whether this instance is contains the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    public virtual bool Contains(object item)
    {
        return m_List.Contains(item ?? NullObject);
    }

    /// <summary>
    ///     Copies to.
    /// </summary>
    /// <param name="array">The array.</param>
    /// <param name="index">The index.</param>
    public virtual void CopyTo(Array array, int index)
    {
        ((ICollection)m_List)?.CopyTo(array, index);
    }

    /// <summary>
    ///     Moves the specified old index.
    /// </summary>
    /// <param name="oldIndex">The old index.</param>
    /// <param name="newIndex">The new index.</param>
    public virtual void Move(int oldIndex, int newIndex)
    {
        // Args are built before the list changes so they carry the item at oldIndex. RemoveAt
        // followed by Insert places it at newIndex in the shortened list, which matches Move
        // semantics for both directions.
        var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, this[oldIndex], newIndex,
            oldIndex);
        var _object = m_List[oldIndex];
        m_List.RemoveAt(oldIndex);
        m_List.Insert(newIndex, _object);
        InvalidateObjectMetaInfo();
        OnCollectionChanged(this, args);
    }

    /// <summary>
    ///     Sorts the specified comparer.
    /// </summary>
    /// <param name="comparer">The comparer.</param>
    public void Sort<T>(Comparison<T> comparer)
    {
        // Bubble sort done with Move, so every swap raises a Move event; it costs O(n²)
        // comparisons and events. Null items are read back as null before the cast to T.
        for (var i = Count - 1; i >= 0; --i)
        {
            for (var j = 1; j <= i; ++j)
            {
                var o1 = (T)(dynamic)this[j - 1];
                var o2 = (T)(dynamic)this[j];
                if (comparer(o1, o2) > 0)
                {
                    Move(j - 1, j);
                }
            }
        }
    }

    /// <summary>
    ///     Gets the enumerator.
    /// </summary>
    public virtual IEnumerator GetEnumerator()
    {
        return new NullEnumerator(m_List.GetEnumerator());
    }

    /// <summary>
    ///     Indexes the of.
    /// </summary>
    /// <param name="item">The item.</param>
    public int IndexOf(object item)
    {
        return m_List.IndexOf(item ?? NullObject);
    }

    /// <summary>
    ///     Inserts the specified index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <param name="item">The item.</param>
    public virtual void Insert(int index, object item)
    {
        if (item == null)
        {
            item = NullObject;
        }

        var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
            ReferenceEquals(item, NullObject) ? null : item, index);
        m_List.Insert(index, item);
        InvalidateObjectMetaInfo();
        OnCollectionChanged(this, args);
        OnPropertyChanged("Count");
    }

    /// <summary>
    ///     Removes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    public virtual void Remove(object item)
    {
        var i = m_List.IndexOf(item ?? NullObject);
        if (i >= 0)
        {
            RemoveAt(i);
        }
    }

    /// <summary>
    ///     Removes at.
    /// </summary>
    /// <param name="index">The index.</param>
    public virtual void RemoveAt(int index)
    {
        var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, this[index], index);
        m_List.RemoveAt(index);
        InvalidateObjectMetaInfo();
        OnCollectionChanged(this, args);
        OnPropertyChanged("Count");
    }

    /// <summary>
    ///     Swaps the specified index1.
    /// </summary>
    /// <param name="index1">The index1.</param>
    /// <param name="index2">The index2.</param>
    public virtual void Swap(int index1, int index2)
    {
        // Swap invalidates metadata and raises a Replace event for each of the two positions, so
        // bound views are told about the exchange.
        var d = m_List[index1];
        m_List[index1] = m_List[index2];
        m_List[index2] = d;
        InvalidateObjectMetaInfo();
        OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, this[index1], this[index2], index1));
        OnCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, this[index2], this[index1], index2));
    }

    #endregion

    #region Object (Meta) Info

    /// <summary>
    ///     Gets the object meta info.
    /// </summary>
    [Browsable(false)]
    public ObjectMetaInfo ObjectMetaInfo => m_CustomObjectMetaInfo ?? (m_CustomObjectMetaInfo = CreateCustomMetaInfo());

    /// <summary>
    ///     Gets the name of the object.
    /// </summary>
    public string ObjectName { get; }

    /// <summary>
    ///     Invalidates the object meta info.
    /// </summary>
    protected void InvalidateObjectMetaInfo()
    {
        m_CustomObjectMetaInfo = null;
    }

    #endregion

    #region Protected Members.

    private static ObjectMetaInfo StaticObjectMetaInfo { get; }

    private static bool PropertyPredicate(string searchName, PropertyMetaInfo propertyMetaInfo)
    {
        return string.Compare(searchName, propertyMetaInfo.Name, StringComparison.OrdinalIgnoreCase) == 0;
    }

    private static bool ObjectPredicate(string searchName, object item)
    {
        return string.Compare(searchName, ObjectMetaInfo.GetName(item), StringComparison.OrdinalIgnoreCase) == 0;
    }

    /// <summary>
    ///     Gets the items.
    /// </summary>
    protected IList Items
    {
        // Hands subclasses a read-only wrapper, so they can read items but must change them
        // through the notifying members.
        get { return ArrayList.ReadOnly(m_List); }
    }

    /// <summary>
    ///     Gets the reflected object meta info.
    /// </summary>
    public virtual ObjectMetaInfo ReflectedObjectMetaInfo => StaticObjectMetaInfo;

    /// <summary>
    ///     Creates the custom meta info.
    /// </summary>
    protected virtual ObjectMetaInfo CreateCustomMetaInfo()
    {
        var reflectedObjectMetainfo = ReflectedObjectMetaInfo;
        // Starts from the reflected properties so named items never hide a real property; names
        // are compared without regard to case.
        var list = new List<PropertyMetaInfo>(reflectedObjectMetainfo.Properties);
        foreach (var item in m_List)
        {
            // Primitive values carry no name and are skipped; the sentinel is a plain object and
            // does reach GetName.
            if (!item.GetType().IsPrimitive)
            {
                var name = ObjectMetaInfo.GetName(item);
                // Items without a name, or whose name is already taken by an earlier property or
                // item, get no property of their own.
                if (!string.IsNullOrEmpty(name) &&
                    list.Find(property =>
                            PropertyPredicate(name, property)
                       ) == null)
                {
                    // The counter is an instance field that never resets, so each rebuild hands
                    // out new codes and a name's code can change between rebuilds.
                    m_NextCustomPropertyCode++;
                    var attributes = new List<Attribute> { new PropertyCodeAttribute(m_NextCustomPropertyCode) };
                    var newPropertyMetaInfo = new PropertyMetaInfo(name, typeof(object), attributes.ToArray(),
                        GetValueDelegate, SetValueDelegate);
                    list.Add(newPropertyMetaInfo);
                }
            }
        }

        return new ObjectMetaInfo(reflectedObjectMetainfo.ObjectType, list);
    }
    private static object GetValueDelegate(PropertyMetaInfo propertyMetaInfo, object instance)
    {
        if (instance is Collection collection)
        {
            // Returns the first item whose name matches without regard to case, or null when none
            // does.
            return collection.Cast<object>().Where(item => ObjectPredicate(propertyMetaInfo.Name, item)).FirstOrDefault();
        }

        return null;
    }

    private static void SetValueDelegate(PropertyMetaInfo propertyMetaInfo, object instance, object value)
    {
        if (instance is Collection collection)
        {
            var list = collection.m_List;
            // Writes through the indexer, so a null value is stored as the sentinel and a
            // collection event is raised.
            var index = collection.m_List.FindIndex(item => ObjectPredicate(propertyMetaInfo.Name, item));
            // FindIndex returns -1 when no name matches; the upper bound always holds for a found
            // index.
            if (index >= 0 && index < list.Count)
            {
                collection[index] = value;
                // The replaced item may have had a different name, so the property list must be
                // rebuilt.
                collection.InvalidateObjectMetaInfo();
            }
        }
    }

    #endregion

    #region Events

    /// <summary>
    ///     Occurs when collection changed.
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged;

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        CollectionChanged?.Invoke(sender, args);
    }

    #endregion

    /// <summary>
    ///     Serializes the specified list.
    /// </summary>
    /// <param name="list">The list.</param>
    public static byte[] Serialize(Collection list)
    {
        // Only primitive item types can be packed into bytes; any other type returns null rather
        // than throwing.
        if (!list.ItemType.IsPrimitive)
        {
            return null;
        }

        // The byte list type is built at run time from ItemType, so dynamic dispatch picks its Add
        // and Serialize; only primitive item types get this far, others return null. The item is
        // passed as dynamic, so Add is bound to its run-time type (an object argument finds no Add).
        dynamic byteList = Activator.CreateInstance(typeof(ByteList<>).MakeGenericType(list.ItemType));
        // The enumerator already turns the sentinel into null, so the sentinel check below never
        // matches and null items reach the byte list as plain nulls.
        foreach (var item in list)
        {
            byteList.Add(ReferenceEquals(item, NullObject) ? null : (dynamic)item);
        }

        return byteList.Serialize();
    }

    /// <summary>
    ///     Deserializes the specified bytes.
    /// </summary>
    /// <param name="bytes">The bytes.</param>
    /// <param name="type">The type.</param>
    public static Collection Deserialize(byte[] bytes, Type type)
    {
        if (!type.IsPrimitive)
        {
            return null;
        }

        // The byte list is created through its constructor that takes the bytes, then enumerated
        // by the Collection constructor, which stores any null it yields as the sentinel.
        dynamic byteList = Activator.CreateInstance(typeof(ByteList<>).MakeGenericType(type), bytes);
        return new Collection("", type, byteList);
    }
}
