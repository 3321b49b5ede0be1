using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Represents the collection of function keys available on a screen.
    /// </summary>
    [ObjectClass(ObjectClass.FunctionKeyCollection)]
    public class FunctionKeyCollection : FieldCollection, IFunctionKeyCollection
    {
        /// <summary>
        /// Delegate type for the <see cref="FunctionKeyChanged"/> event.
        /// </summary>
        public delegate void FunctionKeyChangedDelegate();

        /// <summary>
        /// Occurs when the collection is modified.
        /// </summary>
        public event FunctionKeyChangedDelegate? FunctionKeyChanged;

        /// <summary>
        /// Retrieves the number of fields currently in the collection.
        /// </summary>
        [PropertyCode(CollectionPropertyCodes.Count)]
        [ReadOnly(true)]
        [RuntimeOnly(true)]
        public new int Count => base.Count;
        
        /// <inheritdoc/>
        public override ObjectMetaInfo ReflectedObjectMetaInfo =>
            ObjectMetaInfoRegistry.Get(typeof(FunctionKeyCollection));

        /// <summary>
        /// Adds a new <see cref="FunctionKeyField"/> to the collection.
        /// </summary>
        /// <param name="name">The name of the <see cref="FunctionKeyField"/> being added.</param>
        /// <param name="text">The text of the <see cref="FunctionKeyField"/> being added.</param>
        /// <param name="iKey">The <see cref="Field.OutputKey"/> of the <see cref="FunctionKeyField"/> being added.</param>
        /// <returns>A reference to the newly-created <see cref="FunctionKeyField"/>.</returns>
        /// <exception cref="NewlookRuntimeEnumException{T}"><para>The specified <paramref name="name"/> is empty or
        /// already used by an existing field on the screen.</para>
        /// <para>-or-</para>
        /// <para>The collection does not currently contain a <see cref="Screen"/>.</para></exception>
        [NewlookMethod]
        public virtual IFunctionKeyField Add(string name, string text, int iKey)
        {
            if (m_Screen == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.InvalidFunctionKeyCollection);

            // Names are unique across every field on the screen, not just among function keys;
            // both a blank name and a duplicate report the same already-exists error.
            if (string.IsNullOrWhiteSpace(name) || m_Screen.FindFieldByName(name) != null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FunctionKeyAlreadyExists);

            var functionKey = (FunctionKeyField)
                m_Screen.FieldFactory.CreateFieldByType(m_Screen, FieldType.FunctionKey);
            // The field is added to the screen before it gets its ID and properties, and key order
            // is recalculated only after the change event has fired.
            m_Screen.AddField(functionKey, -1);
            functionKey.ID = m_Screen.CreateUniqueFieldID();
            functionKey.IsAdded = true;

            functionKey.Name = name;
            functionKey.Text = text;
            functionKey.OutputKey = (AidKey)iKey;

            FunctionKeyChanged?.Invoke();
            m_Screen.CalculateKeyOrder();

            return functionKey;
        }

        void IFunctionKeyCollection.Remove(IFunctionKeyField functionKeyField) => Remove((Field)functionKeyField);

        /// <summary>
        /// Removes a <see cref="FunctionKeyField"/> from the collection.
        /// </summary>
        /// <param name="functionKey"><see cref="FunctionKeyField"/> to remove from the collection.</param>
        /// <exception cref="NewlookRuntimeEnumException{T}"><para>The collection does not currently contain a
        /// <see cref="Screen"/>.</para><para>-or-</para>
        /// <para>The specified <paramref name="functionKey"/> is <b>not</b> a <see cref="FunctionKeyField"/> in the
        /// collection.</para></exception>
        [NewlookMethod]
        public void Remove(Field functionKey)
        {
            if (m_Screen == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.InvalidFunctionKeyCollection);

            // The field must belong to this screen and be a host function-key field; a null field
            // is rejected with the same error.
            if (functionKey == null || !functionKey.Screen.Equals(m_Screen)
                || functionKey.Class != FieldClass.HostField
                || functionKey.HostField.Type != FieldType.FunctionKey)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.InvalidFunctionKeyRemove);

            m_Screen.DeleteField(functionKey);

            OnFunctionKeyChanged();
        }

        /// <inheritdoc/>
        public override void Move(int oldIndex, int newIndex)
        {
            // newIndex is read as the position before removal, so moving forward lowers it by one;
            // for example moving 1 to 4 ends up at index 3.
            if (oldIndex < newIndex)
                --newIndex;

            if (oldIndex == newIndex)
                return;

            var moving = (FunctionKeyField)base[oldIndex];
            var replacing = (FunctionKeyField)base[newIndex];
            // Z-orders are renumbered from the smaller of the two affected positions, so fields
            // before the changed range keep their values.
            var newZOrder = Math.Min(moving.ZOrder, replacing.ZOrder);

            // Actually move the field
            RemoveAt(oldIndex);
            Insert(newIndex, moving);

            // Renumbering starts at the lower index and runs to the end, which keeps the Z-order
            // increasing in list order; each field gets the next value after the field before it.
            for (var i = Math.Min(oldIndex, newIndex); i < Count; ++i)
            {
                if (this[i] is FunctionKeyField functionKey)
                    functionKey.BaseZOrder = newZOrder++;
            }

            OnFunctionKeyChanged();
        }

        void IFunctionKeyCollection.Move(int oldIndex, int newIndex) => Move(oldIndex, newIndex);

        /// <summary>
        /// Returns an enumerator that iterates through this collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
        public IEnumerator<IFunctionKeyField> GetEnumerator() => base.Items.Cast<IFunctionKeyField>().GetEnumerator();

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #region Internal Members

        internal FunctionKeyCollection(Screen screen)
            : base(screen, true, Screen.EnumOrder.ZOrder)
        {

        }

        /// <inheritdoc/>
        protected override void Reload()
        {
            base.Reload();

            OnFunctionKeyChanged();
        }

        /// <inheritdoc/>
        protected override bool FilterField(Field field)
        {
            if (field is FunctionKeyField)
            {
                if (FieldType.FunctionKey != field.HostField.Type)
                    return true;
                // The return value marks fields to leave out: non-function-key fields, and
                // function keys that are hidden or zapped.
                return field.HostField is {IsVisible: false} or {IsZapped: true};
            }
            return true;
        }

        protected override void AddField(Field field)
        {
            base.AddField(field);

            UpdateFunctionKeyName((FunctionKeyField)field);
        }

        internal void UpdateFunctionKeyName(FunctionKeyField field)
        {
            var key = field.OutputKey;

            // The mapped key text is added after a tab so that a menu can show it as a
            // right-aligned shortcut; if there is no mapping, only the text is used.
            var outputKeyText = m_Screen.Settings.Keyboard.GetKeyMappedText((VirtualKey)key);
            if (!string.IsNullOrWhiteSpace(outputKeyText))
                field.ObjectName = field.Text + "\t" + outputKeyText;
            else
                field.ObjectName = field.Text;
        }

        protected virtual void OnFunctionKeyChanged()
        {
            FunctionKeyChanged?.Invoke();
        }

        #endregion
    }
}
