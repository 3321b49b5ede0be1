/*
 * Exposes the screen's fields as Control members. Each enumeration walks Screen.Fields afresh and
 * drops fields rejected by the shared Filter, Prompt fields, and ListBox fields whose host name
 * fails MemberName.Exists. It wraps each remaining field in a new Control and keeps it only when
 * that control has a value for its default property. ActiveControl reads and writes the screen's
 * active control by control name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ixrinia.ApplicationContext
{
    using Collections.Enumerable;
    using Fields;
    using Objects;
    using Runtime;
    using Utilities;

    [DebuggerDisplay("Count = {Count}")]
    public class ControlCollection : MemberCollection<Control>, IControlCollection
    {
        public ControlCollection(Screen screen)
        {
            if (screen == null)
                throw new ArgumentNullException("screen");

            Screen = screen;
        }

        /// <summary>
        /// Returns true for a field to exclude. Null is excluded. A field with ID 0 is excluded
        /// unless it is a DataGrid or SubfilePrompt. Any other field is excluded exactly when its
        /// host field is zapped.
        /// </summary>
        public static bool Filter(Field field)
        {
            if (field == null)
                return true;

            if (field.ID == 0)
            {
                switch (field.Type)
                {
                    case FieldType.DataGrid:
                    case FieldType.SubfilePrompt:
                        break;

                    default:
                        return true;
                }
            }

            return field.HostField.IsZapped;
        }

        public Screen Screen
        {
            get;
            private set;
        }

        public virtual IEnumerator<IControl> GetEnumerator()
        {
            foreach (Field field in Screen.Fields)
            {
                if (Filter(field))
                    continue;

                switch (field.HostField.Type)
                {
                    case FieldType.ListBox:
                        if (!MemberName.Exists(field.HostField.Name))
                            continue;
                        break;

                    case FieldType.Prompt:
                        continue;
                }

                Control control = new Control(field);
                if (!control.HasPropertyValue(control.ObjectMetaInfo.DefaultProperty.Name))
                    continue;

                yield return control;
            }
        }

        public object ActiveControl
        {
            get
            {
                // Reading Screen.ActiveControl can promote the focus field to the active control.
                // The result is null when no enumerated control wraps that field.
                Control activeControl = this.OfType<Control>().FirstOrDefault(control => control.Field == Screen.ActiveControl);
                return activeControl?.Name;
            }
            set
            {
                // The match uses object.Equals against each name, so a non-string value never
                // matches. An unknown name leaves the active control unchanged.
                foreach (Control control in this.OfType<Control>())
                {
                    if (Equals(value, control.Name))
                    {
                        Screen.SetActiveControl(control.Field);
                        break;
                    }
                }
            }
        }
    }
}
