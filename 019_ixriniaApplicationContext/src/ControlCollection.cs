/*
 * Exposes a screen's controls as a collection that scripts can add to, remove from and search by
 * control type. AddControl checks the type and parent, then hands creation to
 * AddControlNoMetaInfoValidation. That method builds the field through the screen's factory,
 * appends it to the screen and applies name, caption, position and size. AddControl then gives the
 * field a fresh ID. The static Filter picks the host fields excluded here and in
 * ChildControlCollection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using ixrinia.Repository.Interfaces;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Utilities;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Resources;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.ControlCollection)]
    public class ControlCollection : FieldCollection, IControlCollection
    {
        [PropertyCode(CollectionPropertyCodes.Count), ReadOnly(true), RuntimeOnly(true)]
        public int Count => base.Count;

        /// <summary>
        /// All Add overloads forward to AddControl. Coordinates they omit arrive as -1, which
        /// leaves that position or size unset.
        /// </summary>
        [NewlookMethod]
        public IField Add(
          string name,
          ControlType type,
          string text,
          int x,
          int y,
          int cx,
          int cy,
          IField parent)
        {
            return (IField)AddControl(name, type, text, x, y, cx, cy, parent);
        }

        [NewlookMethod]
        public virtual IField Add(string name, ControlType type, string text, int x, int y, int cx, int cy) => (IField)AddControl(name, type, text, x, y, cx, cy);

        [NewlookMethod]
        public virtual IField Add(string name, ControlType type, string text, int x, int y) => (IField)AddControl(name, type, text, x, y);

        [NewlookMethod]
        public virtual IField Add(string name, ControlType type, string text) => (IField)AddControl(name, type, text);

        [NewlookMethod]
        public virtual void Remove(IField field) => RemoveControl(field as Field);

        public override ObjectMetaInfo ReflectedObjectMetaInfo => ObjectMetaInfoRegistry.Get(typeof(ControlCollection));

        /// <summary>
        /// Throws when there is no screen, when the factory has no meta info for the type, when the
        /// type is marked not creatable, or when the parent is not a Field marked as a control
        /// container.
        /// </summary>
        public Field AddControl(
          string name,
          ControlType type,
          string text,
          int x = -1,
          int y = -1,
          int cx = -1,
          int cy = -1,
          IField parent = null)
        {
            if (m_Screen == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NoActiveIForm);
            ObjectMetaInfo objectMetaInfo = m_Screen.FieldFactory.GetObjectMetaInfo(type);
            if (objectMetaInfo == null)
                throw new InvalidOperationException("Unsupported control type.");
            if (objectMetaInfo.NoCreate)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CannotBeCreated);
            if (parent != null)
            {
                if (!typeof(Field).IsInstanceOfType(parent))
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FieldIsWrongType);
                if (!ObjectMetaInfoRegistry.Get(parent).IsControlContainer)
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FieldIsWrongType);
            }
            Point? position = new Point?();
            Size? size = new Size?();
            // Position is set when either coordinate is positive. So x = 0, y = 0 keeps the
            // default, while x = -1, y = 5 sets (-1, 5). Size follows the same rule with cx and
            // cy.
            if (x > 0 || y > 0)
                position = new Point?(new Point(x, y));
            if (cx > 0 || cy > 0)
                size = new Size?(new Size(cx, cy));

            Field control = AddControlNoMetaInfoValidation(name, type, text, position, size, parent);
            // The ID comes from the screen's Below screen when there is one, otherwise from this
            // screen.
            int actualID = (m_Screen.Below ?? m_Screen).CreateUniqueFieldID();
            control.ID = actualID;
            return control;
        }

        /// <summary>
        /// Creates a control of the type at the end of the screen's fields, without AddControl's
        /// checks (indexed collections add their own child types this way). An empty name and a
        /// null text leave the field's defaults; so does an unset position or size.
        /// </summary>
        internal Field AddControlNoMetaInfoValidation(string name, ControlType type, string text, Point? position, Size? size, IField parent)
            => AddControlNoMetaInfoValidation(name, ControlTypeHelper.ToFieldType(type), text, position, size, parent);

        /// <summary>
        /// The field is added at the end of the screen's field list before its parent, name,
        /// caption and geometry are set. No ID is assigned here.
        /// </summary>
        internal Field AddControlNoMetaInfoValidation(string name, Objects.FieldType type, string text, Point? position, Size? size, IField parent)
        {
            Field field = m_Screen.FieldFactory.CreateFieldByType(m_Screen, type);
            m_Screen.AddField(field, m_Screen.FieldCount);
            if (parent != null)
                field.FieldParent = (Field)parent;
            if (!string.IsNullOrEmpty(name))
                field.Name = name;
            if (text != null)
                field.Caption = text;
            if (position.HasValue)
            {
                field.Left = position.Value.X;
                field.Top = position.Value.Y;
            }
            if (size.HasValue)
            {
                field.Width = size.Value.Width;
                field.Height = size.Value.Height;
            }
            return field;
        }

        /// <summary>
        /// Throws when there is no screen, when the field belongs to another screen, or when its
        /// meta info forbids deletion. A field that isn't added is only hidden; otherwise the
        /// screen deletes it.
        /// </summary>
        public void RemoveControl(Field field)
        {
            if (m_Screen == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NoActiveIForm);

            if (!field.Screen.Equals(m_Screen))
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FieldIsWrongType);

            if (ObjectMetaInfoRegistry.Get(field).CannotDelete)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FunctionSetVisible);

            if (!field.IsAdded)
            {
                field.Visible = false;
                return;
            }

            m_Screen.DeleteField(field);
        }

        [NewlookMethod]
        public int GetNext(ControlType type, int index) => GetNextControlIndex(type, index);

        [NewlookMethod]
        public int GetNext(ControlType type) => GetNextControlIndex(type, 0);

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return Items.Cast<Field>().GetEnumerator();
        }

        public int GetNextControlIndex(ControlType type) => GetNextControlIndex(type, 0);

        /// <summary>
        /// Returns the index of the first control at or after startFromIndex whose Type equals
        /// type. It returns -1 when the start is out of range or nothing matches. The type must
        /// still have factory meta info, although nothing is created. Example: searching for Text
        /// from 1 over Text, Box, Text returns 2.
        /// </summary>
        public int GetNextControlIndex(
          ControlType type,
          int startFromIndex)
        {
            if (m_Screen == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.NoActiveIForm);
            ObjectMetaInfo objectMetaInfo = m_Screen.FieldFactory.GetObjectMetaInfo(type);
            if (objectMetaInfo == null)
                throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.CannotBeCreated);
            if (startFromIndex < 0 || startFromIndex >= Count)
                return -1;
            // Any item that is not a Field, or that belongs to another screen, ends the search
            // with an exception.
            for (int index = startFromIndex; index < Count; ++index)
            {
                Field field = this[index] as Field;
                if (field == null)
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FieldIsWrongType);
                if (!field.Screen.Equals(m_Screen))
                    throw new NewlookRuntimeEnumException<RuntimeErrors>(RuntimeErrors.FieldIsWrongType);
                if (field.Type == type)
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Returns true, meaning excluded, for zapped host fields. It does the same for the
        /// male/female button, postcode table, web view and QR code classes, and for the function
        /// key, hotspot, session and web view types.
        /// </summary>
        public static bool Filter(Field field)
        {
            if (field.HostField.IsZapped)
                return true;
            FieldClass fieldClass = field.HostField.Class;
            if (fieldClass == FieldClass.MaleFemaleButton || fieldClass == FieldClass.PostcodeTable || (fieldClass == FieldClass.WebView || fieldClass == FieldClass.QRCode))
                return true;
            Objects.FieldType type = field.HostField.Type;
            if (type == Objects.FieldType.FunctionKey || type == Objects.FieldType.Hotspot || (type == Objects.FieldType.Session || type == Objects.FieldType.WebView))
                return true;
            return false;
        }

        internal void ControlRenamed() => InvalidateObjectMetaInfo();

        internal ControlCollection(Screen screen) : base(screen, true, Screen.EnumOrder.ZOrder)
        {
        }

        protected override bool FilterField(Field field) => Filter(field);
    }
}
