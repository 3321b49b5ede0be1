/*
 * Turns the entries of a list-based field into ValueDescription items for a bound list. The
 * constructor and each relevant field change rebuild ItemsCollection from CombinedList, and each
 * rebuild raises ItemsCollection and SelectedItem; a ListIndex change raises only SelectedItem.
 * Subclasses can change how an entry is split by overriding CreateValueDescription, and can hook
 * the assignment through SetItemsCollection.
 */
using ixrinia.Fields;
using ixrinia.Utilities;
using System;
using ixrinia.Utilities.UI;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ixrinia.Repository.Interfaces;

namespace ixrinia.WpfControls
{
    public class ListBasedViewModel<TField> : ControlViewModel<TField> where TField : IListBasedField
    {
        protected List<ValueDescription> m_ItemsCollection;

        public virtual Visibility DescriptionColumnVisibility
        {
            get
            {
                return Field.HasDescriptions ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public List<ValueDescription> ItemsCollection
        {
            get { return m_ItemsCollection; }
            private set { SetItemsCollection(value); }
        }

        /// <summary>
        /// An override that skips this body also skips both notifications.
        /// </summary>
        protected virtual void SetItemsCollection(List<ValueDescription> value)
        {
            m_ItemsCollection = value;

            OnPropertyChanged("ItemsCollection");
            OnPropertyChanged("SelectedItem");
        }

        public ListBasedViewModel(FormViewModel form, TField field) : base(form, field)
        {
            // This runs inside the base constructor chain, so a subclass override of
            // CreateValueDescription or SetItemsCollection runs before that subclass's own
            // constructor body.
            BuildItemsCollection();
        }

       
        /// <summary>
        /// change properties for any of our fields
        /// there are some sub-classes that require some additional properties
        /// </summary>
        protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnFieldPropertyChanged(sender, args);
            // A null or empty property name stands for all properties, so it also triggers a
            // rebuild.
            if (string.IsNullOrEmpty(args.PropertyName) || args.PropertyName == "DesignerList" || args.PropertyName == "List" || args.PropertyName == "Sorted")
            {
                BuildItemsCollection();
            }
            else if (args.PropertyName == "ListIndex")
            {
                OnPropertyChanged("SelectedItem");
            }
        }

        private void BuildItemsCollection()
        {
            // Only the Key of each pair is used; the value side of CombinedList is not read.
            ItemsCollection = new List<ValueDescription>(Field.CombinedList.Select((keyPair) => CreateValueDescription(keyPair.Key)));
        }
        protected virtual ValueDescription CreateValueDescription(string item)
        {
            // Null, empty or blank entries are kept as the value, with an empty description.
            if (String.IsNullOrWhiteSpace(item))
                return new ValueDescription(item, string.Empty);

            // Splits at the first '=' only. 'A=Alpha=1' gives value 'A' and description 'Alpha=1';
            // 'A' alone gives 'A' with an empty description.
            string[] split = item.Split(new char[] { '=' }, 2);
            return new ValueDescription(
                split.Length > 0 ? split[0] : item,
                split.Length > 1 ? split[1] : string.Empty
                );
        }
    }
}
