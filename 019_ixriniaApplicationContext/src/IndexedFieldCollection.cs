/*
 * Holds the TFieldType children of one parent field in a collection that is kept ordered by each
 * field's Index. Add, Reorder and the collection-changed handler re-sort, and Remove renumbers, so
 * that position matches Index, which IMove.Move relies on. The parent is held only weakly, so Add
 * and Remove throw ObjectNotFound once it is gone.
 */
namespace ixrinia.ApplicationContext
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using ixrinia.Configuration;
    using ixrinia.Fields.Interfaces;
    using ixrinia.Objects;
    using ixrinia.Resources;
    using ixrinia.Utilities;
    using ixrinia.Fields;

    /// <summary>
    /// Represents a collection of indexed wrapper fields.
    /// </summary>
    public class IndexedFieldCollection<TFieldType> : FieldCollection, IMove
        where TFieldType : Field, IIndexedField
    {
        /// <summary>
        /// Weak so the collection does not keep the parent alive; Target turns null after the
        /// parent is collected.
        /// </summary>
        private readonly WeakReference m_WeakField;

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        /// <value>
        /// The type of the field.
        /// </value>
        public FieldType FieldType { get; }

        /// <summary>
        /// Gets the parent field.
        /// </summary>
        protected Field ParentField => (Field)m_WeakField.Target;

        // --------------------------------------------
        #region Constructors
        // --------------------------------------------

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexedFieldCollection{TFieldType}"/> class.
        /// </summary>
        /// <param name="screen">The screen.</param>
        /// <param name="field">The field.</param>
        internal IndexedFieldCollection(Screen screen, Field field, FieldType fieldType) : base(screen, false, Screen.EnumOrder.IndexOrder)
        {
            // Sorting before ReIndex keeps the stored relative order. For example, stored indexes
            // 4, 1, 7 end up as 0, 1, 2 in that sorted order.
            m_WeakField = new WeakReference(field);
            FieldType = fieldType;
            Reload();
            SortByIndex();
            ReIndex();
        }

        #endregion

        // --------------------------------------------
        #region Private Methods
        // --------------------------------------------

        protected override bool FilterField(Field field)
        {
            // True for a field of another type or with a different ParentID. False for a
            // TFieldType child, or for any TFieldType field once the parent is gone.
            if (!(typeof(TFieldType).IsInstanceOfType(field)))
                return true;
            if (ParentField == null)
                return false;
            if (ParentField.ID != field.ParentID)
                return true;
            return false;
        }
        #endregion

        // --------------------------------------------
        #region Public Methods
        // --------------------------------------------

        /// <summary>
    /// Adds a new indexed field (from the database).
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="text">The text.</param>
    /// <param name="id">The ID.</param>
    /// <returns>
    /// The indexed field added.
    /// </returns>
	public TFieldType Add(string name, string text, int? id = null)
        {
            var parent = (Field)m_WeakField.Target;
            if (parent == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.ObjectNotFound);
            var screen = parent.Screen;
            if (screen == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.ObjectNotFound);
            // The name must be non-empty and unused on the screen, and the parent's registered
            // meta info must report the parent's own control type.
            if (string.IsNullOrEmpty(name) || screen.FindFieldByName(name) != null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.IllegalFieldName);
            var parentFieldMiMi = ObjectMetaInfoRegistry.Get(parent);
            if (parentFieldMiMi == null || parent.Type != parentFieldMiMi.ControlType)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.IllegalStateWrongFieldType);
            // Index becomes Count - 1. With the new field counted among three fields, that is 2,
            // the last slot.
            var newField = (TFieldType)screen.Controls.AddControlNoMetaInfoValidation(name, FieldType, text, null, null, parent);
            ((IIndexedField)newField).Index = (Count - 1);
            if (id != null)
                newField.ID = (int)id;

            SortByIndex();

            return newField;
        }

    public void Remove(TFieldType field)
    {
        var parent = (Field)m_WeakField.Target;
        if (parent == null)
            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.ObjectNotFound);
        var screen = parent.Screen;
        if (screen == null)
            throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.ObjectNotFound);
        // ReIndex then closes the gap, so indexes 0, 1, 3 become 0, 1, 2.
        screen.Controls.Remove(field);
        ReIndex();
    }

    public void Reorder(IIndexedField field, int newIndex)
    {
        // Moving index 1 to 3 among 0 to 4 decrements the fields at 2 and 3. Moving 3 to 1
        // increments the fields at 1 and 2. At most one branch can match each field.
        int oldIndex = field.Index;
        foreach (IIndexedField tab in this)
        {
            if (tab == field)
                continue;
            if (tab.Index > oldIndex && tab.Index <= newIndex)
                tab.Index--;
            if (tab.Index < oldIndex && tab.Index >= newIndex)
                tab.Index++;
        }
        field.Index = newIndex;

        // reorder z-index to match
        foreach (IIndexedField field1 in this)
        {
            // Swaps the ZOrder values of any pair where the lower Index holds the higher ZOrder.
            // This moves smaller ZOrder values toward lower indexes, and the set of values itself
            // is unchanged.
            foreach (IIndexedField field2 in this)
            {
                if (field1.Index < field2.Index && ((IField)field1).ZOrder > ((IField)field2).ZOrder)
                {
                    var tmp = ((IField)field1).ZOrder;
                    ((IField)field1).ZOrder = ((IField)field2).ZOrder;
                    ((IField)field2).ZOrder = tmp;
                }
            }
        }

        // Indexes changed but positions did not, so the list is re-sorted.
        SortByIndex();
    }

    private void ReIndex()
    {
        // Numbers fields in their current order, so the collection must already be sorted for the
        // relative order to be kept.
        int n = 0;
        foreach (IIndexedField field in this)
        {
            if (field.Index != n)
                field.Index = n;
            n++;
        }
    }

    #endregion

    // ----------------
    #region Sorting
    // ----------------

    internal void SortByIndex()
    {
        base.Sort<IIndexedField>(SortByIndexCallback);
    }

    private static int SortByIndexCallback(IIndexedField field1, IIndexedField field2)
    {
        if (field1.Index < field2.Index) return -1;
        if (field1.Index > field2.Index) return 1;
        return 0;
    }

    #endregion

    // --------------------------------------------
    #region Protected Methods
    // --------------------------------------------

    protected override void OnFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        if (args.Action == NotifyCollectionChangedAction.Add)
        {
            // Count is read before the base handler runs. New items with a negative Index get
            // Count, Count+1 and so on, so Count 3 with two such items gives 3 and 4.
            var index = Count;
            foreach (var item in args.NewItems)
            {
                var field = item as IIndexedField;
                if (field != null && field.Index < 0)
                {
                    field.Index = index++;
                }
            }
        }
        base.OnFieldsCollectionChanged(sender, args);
        SortByIndex();
    }

    void IMove.Move(int oldIndex, int newIndex)
    {
        // The position equals Index only while the collection is sorted and numbered without gaps.
        var field = this[oldIndex];
        Reorder((IIndexedField)field, newIndex);
    }

    #endregion

    // --------------------------------------------
    #region Enumeration
    // --------------------------------------------

    public new IEnumerator<TFieldType> GetEnumerator()
    {
        // Hides the base enumerator; enumeration throws if Items holds a field that is not
        // TFieldType.
        return this.Items.Cast<TFieldType>().GetEnumerator();
    }

    #endregion
    #region Item

    public new TFieldType this[int index] => (TFieldType)base[index];

    #endregion
}
 }
