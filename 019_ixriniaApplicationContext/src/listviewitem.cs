/*
 * ListViewItem models one list view row as an ordered collection of cells, one per column, where
 * cell 0 carries the row's own Text and Tag. A row can start empty or be loaded from an XML
 * element: its attributes set item properties, and its SubItem children become cells in document
 * order. Serialize writes the same attribute names back and leaves out values equal to their
 * defaults. Setters go through SetProperty, and cell 0 forwards its Text and Tag changes to the
 * row. InsertColumn and RemoveColumn let the owning item collection keep the cells aligned with
 * the columns.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using ixrinia.Fields;
using ixrinia.Utilities;
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.ApplicationContext
{
    [DebuggerDisplay(@"ListViewItem({Text})"), DisplayName("ListViewItem"), ObjectClassAttribute(ObjectClass.ListViewItem)]
    public sealed class ListViewItem : Collection, IListViewItem
    {
        // Variables And Properties
        private LookColor m_BackColor;
        private const bool CheckedDefault = false;
        private bool m_Checked;
        private const bool EnabledDefault = true;
        private LookColor m_ForeColor;
        private const int IconDefault = -1;
        private string m_Key;
        private const bool SelectedDefault = false;
        private bool m_Selected;
        private const int SmallIconDefault = -1;

        /// <summary>
        /// Used only to supply the fallback BackColor and ForeColor.
        /// </summary>
        private IListViewField ListView { get; }

        private bool m_Enabled = EnabledDefault;
        private int m_Icon = IconDefault;
        private int m_SmallIcon = SmallIconDefault;

        // Constructors and Destructors
        public ListViewItem(IListViewField listView)
            : base(typeof(ListViewSubItem))
        {
            ListView = listView;
            // m_Key starts null, so this assignment stores an empty string and raises a Key change
            // through SetProperty.
            Key = string.Empty;
        }

        public ListViewItem(IListViewField listView, XElement row)
            : this(listView)
        {
            // Extract properties.
            row.Attributes()
               .ForEach(attribute =>
               {
                   // Names must match exactly, and unknown attributes are ignored. Fields are set
                   // directly, so loading raises no change notifications.
                   switch (attribute.Name.ToString())
                   {
                       case "backcolor":
                           m_BackColor = new LookColor(attribute.Value);
                           break;
                       case "forecolor":
                           m_ForeColor = new LookColor(attribute.Value);
                           break;
                       case "icon":
                           // A non-numeric value leaves the default of -1.
                           if (int.TryParse(attribute.Value, out var value))
                           {
                               m_Icon = value;
                           }
                           break;
                       case "key":
                           m_Key = attribute.Value;
                           break;
                       case "smallicon":
                           if (int.TryParse(attribute.Value, out var smallIcon))
                           {
                               m_SmallIcon = smallIcon;
                           }
                           break;
                       // Any positive number means checked, so "2" gives true and "0" or "-1"
                       // gives false. Non-numeric text leaves the default.
                       case "checked":
                           if (int.TryParse(attribute.Value, out var checkedNumber))
                           {
                               m_Checked = checkedNumber > 0;
                           }
                           break;
                       case "enabled":
                           if (int.TryParse(attribute.Value, out var enabledNumber))
                           {
                               m_Enabled = enabledNumber > 0;
                           }
                           break;
                   }
               });

            // Add subitems, if any exist.
            foreach (var subItem in
                from subItem in row.Elements("SubItem")
                select new ListViewSubItem(this, subItem))
            {
                // The first SubItem element becomes cell 0 and so supplies the row's Text and Tag.
                Add(subItem);
            }
        }

        // Properties
        IListViewSubItem IListViewItem.this[int index] => this[index] as IListViewSubItem;

        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_BACKCOLOR), DefaultValue(16777215)]
        public LookColor BackColor
        {
            // Reading therefore cannot tell an inherited color from an explicit one, which is why
            // Serialize checks the field instead.
            get => m_BackColor ?? ListView.BackColor;
            set => SetProperty(ref m_BackColor, value);
        }
        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_CHECKED), DefaultValue(CheckedDefault)]
        public bool Checked
        {
            get => m_Checked;
            set => SetProperty(ref m_Checked, value);
        }
        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_ENABLED), DefaultValue(EnabledDefault)]
        public bool Enabled
        {
            get => m_Enabled;
            set => SetProperty(ref m_Enabled, value);
        }
        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_FORECOLOR), DefaultValue(0)]
        public LookColor ForeColor
        {
            get => m_ForeColor ?? ListView.ForeColor;
            set => SetProperty(ref m_ForeColor, value);
        }
        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_ICON), DefaultValue(IconDefault)]
        public int Icon
        {
            get => m_Icon;
            set => SetProperty(ref m_Icon, value);
        }
        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_KEY), DefaultValue("")]
        public string Key
        {
            // Never returns null, even before a key is assigned.
            get => m_Key ?? string.Empty;
            set => SetProperty(ref m_Key, value);
        }
        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_SELECTED), DefaultValue(SelectedDefault), RuntimeOnly]
        public bool Selected
        {
            get => m_Selected;
            set => SetProperty(ref m_Selected, value);
        }
        [PropertyCategory("Appearance"), PropertyCode(ListViewItemProperties.LISTITEMPROP_SMALLICON), DefaultValue(SmallIconDefault)]
        public int SmallIcon
        {
            get => m_SmallIcon;
            set => SetProperty(ref m_SmallIcon, value);
        }
        [PropertyCode(ListViewItemProperties.LISTITEMPROP_SUBITEMS), RuntimeOnly(true)]
        public Collection SubItems => Count <= 1 ? new Collection() : new Collection(this.Cast<ListViewSubItem>().Skip(1));
        [PropertyCode(FieldPropertyCodes.ValueGroup | FieldPropertyCodes.DialogValue | FieldPropertyCodes.ValueMenu | FieldPropertyCodes.CommandList | FieldPropertyCodes.ErrorHandling), DefaultValue("")]
        public string Tag
        {
            // Mirrors cell 0, and is empty when the row has no cells.
            get => Count >= 1 ? ((ListViewSubItem)this[0]).Tag : string.Empty;
            set
            {
                // A row with no cells gets an empty cell 0 first. The notification then comes from
                // the cell's own setter forwarding Tag.
                if (Count < 1)
                {
                    Add(new ListViewSubItem(this, ""));
                }
                ((ListViewSubItem)this[0]).Tag = value;
            }
        }
        [PropertyCode(ListViewItemProperties.LISTITEMPROP_TEXT), DefaultValue("")]
        public string Text
        {
            get => Count >= 1 ? ((ListViewSubItem)this[0]).Text : string.Empty;
            set
            {
                // As with Tag, this creates cell 0 if it is missing, and the cell raises Text on
                // the row.
                if (Count < 1)
                {
                    Add(new ListViewSubItem(this, ""));
                }
                ((ListViewSubItem)this[0]).Text = value;
            }
        }

        [DebuggerDisplay(@"ListViewSubItem({Text})"), DisplayName("ListViewSubItem")]
        public class ListViewSubItem : ObservableObject, IListViewSubItem
        {
            public ListViewSubItem(ListViewItem parent, string text = "")
            {
                Parent = parent;
                m_Text = text;
                m_Tag = string.Empty;
            }

            public ListViewSubItem(ListViewItem parent, XElement subItem)
            {
                Parent = parent;
                m_Text = string.Empty;
                m_Tag = string.Empty;

                // Only "value" and "tag" are read. A missing attribute leaves an empty string,
                // which matches what Serialize omits.
                subItem.Attributes().ForEach(attribute =>
                {
                    switch (attribute.Name.ToString())
                    {
                        case "value":
                            m_Text = attribute.Value;
                            break;
                        case "tag":
                            m_Tag = attribute.Value;
                            break;
                    }
                });
            }

            private string m_Tag;
            private string m_Text;
            [Browsable(false)]
            public ListViewItem Parent { get; }
            [PropertyCode(FieldPropertyCodes.ValueGroup | FieldPropertyCodes.DialogValue | FieldPropertyCodes.ValueMenu | FieldPropertyCodes.CommandList | FieldPropertyCodes.ErrorHandling), DefaultValue("")]
            public string Tag
            {
                get => m_Tag;
                set
                {
                    SetProperty(ref m_Tag, value);
                    // Only cell 0 backs the row's Tag, so only its changes are forwarded. The row
                    // notification fires even when the value did not change.
                    if (ReferenceEquals(this, Parent[0]))
                    {
                        Parent.OnPropertyChanged("Tag");
                    }
                }
            }
            [PropertyCode(ListViewItemProperties.LISTITEMPROP_TEXT), DefaultValue("")]
            public string Text
            {
                get => m_Text;
                set
                {
                    SetProperty(ref m_Text, value);
                    // Only cell 0 backs the row's Text, and the row is notified even for an
                    // unchanged value.
                    if (ReferenceEquals(this, Parent[0]))
                    {
                        Parent.OnPropertyChanged("Text");
                    }
                }
            }
        }

        // Methods
        public override ObjectMetaInfo ReflectedObjectMetaInfo => ObjectMetaInfoRegistry.Get(typeof(ListViewItem));

        public XElement Serialize()
        {
            // Only non-default values are written, so loading the result through the XML
            // constructor restores the same state.
            var retVal = new XElement("Column");

            // Serialize properties.
            if (m_BackColor != null)
            {
                retVal.Add(new XAttribute("backcolor", m_BackColor.ToString()));
            }
            if (m_ForeColor != null)
            {
                retVal.Add(new XAttribute("forecolor", m_ForeColor.ToString()));
            }
            if (Icon != IconDefault)
            {
                retVal.Add(new XAttribute("icon", Icon));
            }
            if (SmallIcon != SmallIconDefault)
            {
                retVal.Add(new XAttribute("smallicon", SmallIcon));
            }
            // A key that is empty or whitespace-only is not written and loads back as an empty
            // string.
            if (!string.IsNullOrWhiteSpace(Key))
            {
                retVal.Add(new XAttribute("key", Key));
            }
            if (Checked != CheckedDefault)
            {
                // "1" and "0" round-trip through the constructor's "greater than zero" test.
                retVal.Add(new XAttribute("checked", Checked ? "1" : "0"));
            }
            if (Enabled != EnabledDefault)
            {
                retVal.Add(new XAttribute("enabled", Enabled ? "1" : "0"));
            }

            // Now add all subitems.
            this.Cast<ListViewSubItem>().ForEach(subItem =>
            {
                var subItemXml = new XElement("SubItem");
                if (!string.IsNullOrEmpty(subItem.Text))
                {
                    subItemXml.Add(new XAttribute("value", subItem.Text));
                }
                if (!string.IsNullOrEmpty(subItem.Tag))
                {
                    subItemXml.Add(new XAttribute("tag", subItem.Tag));
                }

                retVal.Add(subItemXml);
            });

            return retVal;
        }

        internal void InsertColumn(int index)
        {
            // Adds an empty cell at the new column's position so later cells keep their column
            // index.
            Insert(index, new ListViewSubItem(this));
        }

        internal void RemoveColumn(int index)
        {
            // Drops the cell at the removed column's position.
            RemoveAt(index);
        }

        /// <summary>
        /// Uses the type's default equality comparer. It assigns the value and raises
        /// OnPropertyChanged with the calling property's name only when the value differs.
        /// </summary>
        private void SetProperty<TValueType>(ref TValueType backingStore, TValueType value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (!System.Collections.Generic.EqualityComparer<TValueType>.Default.Equals(backingStore, value))
            {
                backingStore = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
