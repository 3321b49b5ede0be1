/*
 * Builds a property-grid model from the metadata registered for one or more objects. It groups
 * visible properties into named categories and keeps each category's items in sorted order. The
 * constructors choose the single-object or the multi-object path. With several objects, the shown
 * set is either the union or the intersection of their properties by name. Items whose metadata
 * asks for it get a handler that, on a value change, clears everything, rebuilds from the same
 * source and raises PropertiesRefreshed. Refresh reloads values while a shared flag holds that
 * rebuild back, and item callbacks and category expansion changes are re-raised as this
 * collection's events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ixrinia.Utilities;
using ixrinia.Objects;
using ixrinia.Repository;

namespace ixrinia.Designer
{
    public class PropertyCollection
    {
        /// <summary>
        /// Set to true by Dispose(bool) on every call, whether or not items were disposed.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// Creates the empty collections; the other constructors chain here so that Categories and
        /// Properties exist before reflection fills them.
        /// </summary>
        public PropertyCollection()
        {
            Categories = new ObservableCollection<PropertyCategory>();
            Properties = new ObservableCollection<PropertyItem>();
        }

        /// <summary>
        /// ShowUnion is assigned before reflection because ReflectOnMultipleObjects reads it to
        /// choose between union and intersection; instances with no registered metadata are
        /// skipped.
        /// </summary>
        public PropertyCollection(IEnumerable instance, bool showUnion = true)
            : this()
        {
            ShowUnion = showUnion;
            ReflectOnMultipleObjects(instance);
        }

        public PropertyCollection(object instance)
            : this()
        {
            // An instance without registered metadata leaves both collections empty.
            ReflectOnSingleObject(instance);
        }

        public ObservableCollection<PropertyCategory> Categories { get; }

        public ObservableCollection<PropertyItem> Properties { get; }

        /// <summary>
        /// Only the multi-object constructor assigns this; the single-object path never reads it.
        /// </summary>
        public bool ShowUnion { get; } = true;

        /// <summary>
        /// True while Refresh reloads values; both refresh handlers check it so that Value
        /// notifications raised during a reload do not tear down and rebuild the items.
        /// </summary>
        private bool BlockRefreshItems { get; set; }

        protected bool Disposed => m_Disposed;

        public event EventHandler<CategoryExpandedArgs> CategoryExpanded;

        public event EventHandler<PropertiesRefreshedArgs> PropertiesRefreshed;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public event EventHandler<ValidateEventArgs> Validate;

        /// <summary>
        /// Items are disposed only on the first call with disposing true; categories and event
        /// subscriptions are left as they are.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!m_Disposed &&
                disposing)
            {
                foreach (var item in Properties)
                {
                    item.Dispose();
                }
            }

            m_Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Works on a snapshot of Properties and holds BlockRefreshItems for the whole pass; the
        /// finally resets the flag even if an item throws, so later value changes still trigger
        /// rebuilds.
        /// </summary>
        public void Refresh()
        {
            try
            {
                BlockRefreshItems = true;
                Properties.ToList()
                    .ForEach(propertyItem => propertyItem.RestoreValueFromObject());
            }
            finally
            {
                BlockRefreshItems = false;
            }
        }

        /// <summary>
        /// Same as Refresh(), but only for items whose Name equals propertyName in an ordinal,
        /// case-sensitive comparison; if nothing matches, nothing happens.
        /// </summary>
        public void Refresh(string propertyName)
        {
            try
            {
                BlockRefreshItems = true;
                Properties.ToList()
                    .Where(propertyItem => string.CompareOrdinal(propertyItem.Name, propertyName) == 0)
                    .ForEach(propertyItem => propertyItem.RestoreValueFromObject());
            }
            finally
            {
                BlockRefreshItems = false;
            }
        }

        private void ReflectOnSingleObject(object instance)
        {
            // Without metadata, nothing is added and no category events are subscribed.
            var objectMetaInfo = ObjectMetaInfoRegistry.Get(instance);
            if (objectMetaInfo == null)
            {
                return;
            }

            // Maps each category name to the category created for it, so each name gets one
            // PropertyCategory, added to Categories in the order it is first seen.
            Dictionary<string, PropertyCategory> categoryFromName = new Dictionary<string, PropertyCategory>();
            foreach (var propertyMetaInfo in objectMetaInfo.Properties)
            {
                // Hidden properties and those with no category are skipped, so they get neither an
                // item nor a category.
                if(!ShouldShowProperty(instance, propertyMetaInfo) || propertyMetaInfo.Category == null)
                {
                    continue;
                }

                PropertyCategory category;
                if (categoryFromName.ContainsKey(propertyMetaInfo.Category))
                {
                    category = categoryFromName[propertyMetaInfo.Category];
                }
                else
                {
                    category = new PropertyCategory(propertyMetaInfo.Category);
                    categoryFromName[propertyMetaInfo.Category] = category;
                    Categories.Add(category);
                }

                var newItem = CreatePropertyItem(category, instance, propertyMetaInfo);
                Properties.Add(newItem);

                if (propertyMetaInfo.RefreshProperties)
                {
                    // Only items whose metadata sets RefreshProperties can trigger a full rebuild.
                    AddRefreshHandler(instance, newItem);
                }

                // Finds the insert position, which is the first existing item that the new one
                // sorts before. A tie does not stop the scan, so equal items keep their insertion
                // order. Example: with items A and C, a new B stops at C with index 1, giving A,
                // B, C.
                int index = 0;
                foreach (var item in category.Items)
                {
                    if (newItem.CompareTo(item) < 0)
                    {
                        break;
                    }

                    index++;
                }

                category.Items.Insert(index, newItem);
                // The flag is only ever raised here and never cleared, since a rebuild creates
                // fresh categories.
                if (newItem.IsAdvanced)
                {
                    category.HasAdvancedItems = true;
                }
            }

            // Subscribes after all categories exist; ClearExistingItems removes these handlers
            // before a rebuild.
            foreach (var category in Categories)
            {
                category.PropertyChanged += OnCategoryPropertyChanged;
            }
        }

        /// <summary>
        /// Turns a category's expansion change into CategoryExpanded, with the flag false for the
        /// main section and true for the advanced section; other property names are ignored.
        /// </summary>
        private void OnCategoryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var category = sender as PropertyCategory;
            if (e.PropertyName == "IsExpanded")
            {
                CategoryExpanded?.Invoke(sender, new CategoryExpandedArgs(category, false));
            }

            if (e.PropertyName == "IsAdvancedExpanded")
            {
                CategoryExpanded?.Invoke(sender, new CategoryExpandedArgs(category, true));
            }
        }

        private void AddRefreshHandler(object instance, PropertyItem propertyItem)
        {
            // The closure keeps the instance so that the rebuild reflects on the same object. Any
            // Value change on this item, unless blocked, discards all items, this one included,
            // and rebuilds the whole collection before PropertiesRefreshed is raised.
            propertyItem.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args)
                                            {
                                                if (!BlockRefreshItems &&
                                                    args.PropertyName == "Value")
                                                {
                                                    ClearExistingItems();
                                                    ReflectOnSingleObject(instance);
                                                    PropertiesRefreshed?.Invoke(this, new PropertiesRefreshedArgs());
                                                }
                                            };
        }

        /// <summary>
        /// Category handlers are unhooked first so that discarded categories no longer raise
        /// CategoryExpanded; items are then disposed before both collections are cleared.
        /// </summary>
        private void ClearExistingItems()
        {
            foreach (var category in Categories)
            {
                category.PropertyChanged -= OnCategoryPropertyChanged;
            }

            foreach (var item in Properties)
            {
                item.Dispose();
            }

            Categories.Clear();
            Properties.Clear();
        }

        /// <summary>
        /// Works in two passes. The first settles which property names to show across all
        /// instances. The second builds one item per name and joins to it every instance whose
        /// metadata has that name.
        /// </summary>
        private void ReflectOnMultipleObjects(IEnumerable multipleInstances)
        {
            // First we gather all property metadata for each object
            List<object> validInstances = new List<object>();
            // validInstances and this list stay index-aligned: entry i of one belongs to entry i
            // of the other, and the item-building loop below relies on that.
            List<PropertyMetaInfoCollection> propertyMetaInfoCollections = new List<PropertyMetaInfoCollection>();
            // Stays null until the first instance with metadata arrives, which is how the method
            // later tells that no valid instance was seen.
            List<PropertyMetaInfo> mergedProperties = null;

            foreach (var instance in multipleInstances)
            {
                var objectMetaInfo = ObjectMetaInfoRegistry.Get(instance);
                if (objectMetaInfo == null)
                {
                    continue;
                }

                validInstances.Add(instance);
                propertyMetaInfoCollections.Add(objectMetaInfo.Properties);

                // create a list with the properties that belong to the union...
                if (mergedProperties == null)
                {
                    // The first valid instance seeds the list with its shown properties.
                    mergedProperties = new List<PropertyMetaInfo>();
                    foreach (var propertyMetaInfo in objectMetaInfo.Properties)
                    {
                        if(ShouldShowProperty(instance, propertyMetaInfo))
                        {
                            mergedProperties.Add(propertyMetaInfo);
                        }
                    }
                }
                else
                {
                    if (ShowUnion)
                    {
                        // we add new property to the union list
                        foreach (var propertyMetaInfo in objectMetaInfo.Properties)
                        {
                            if(ShouldShowProperty(instance, propertyMetaInfo))
                            {
                                // Union keeps the first metadata seen for a name; later instances
                                // add only names not yet present. Example: {A,B} followed by {B,C}
                                // gives A, B, C.
                                if (mergedProperties.All(p => {
                                    return p.Name != propertyMetaInfo.Name;
                                }))
                                {
                                    mergedProperties.Add(propertyMetaInfo);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Intersection walks backwards so that removing an entry does not shift
                        // the entries not yet visited. A name is dropped if this instance lacks it
                        // or would hide it. Example: {A,B,C} followed by {A,C} leaves A, C.
                        for (int i = mergedProperties.Count - 1; i >= 0; i--)
                        {
                            var propertyMetaInfo = mergedProperties[i];
                            var mergePropertyMetaInfo = objectMetaInfo.Properties.Find(propertyMetaInfo.Name);
                            if (mergePropertyMetaInfo != null && !ShouldShowProperty(instance, mergePropertyMetaInfo))
                            {
                                mergePropertyMetaInfo = null;
                            }

                            if (mergePropertyMetaInfo == null)
                            {
                                mergedProperties.Remove(propertyMetaInfo);
                            }
                        }
                    }
                }
            }

            if (mergedProperties != null)
            {
                // We will store the already created categories in here.
                Dictionary<string, PropertyCategory> categoryFromName = new Dictionary<string, PropertyCategory>();
                foreach (var propertyMetaInfo in mergedProperties)
                {
                    // As in the single-object path, properties without a category get no item.
                    if (propertyMetaInfo.IsBrowsable &&
                        propertyMetaInfo.Category != null)
                    {
                        PropertyCategory category;
                        if (categoryFromName.ContainsKey(propertyMetaInfo.Category))
                        {
                            category = categoryFromName[propertyMetaInfo.Category];
                        }
                        else
                        {
                            category = new PropertyCategory(propertyMetaInfo.Category);
                            categoryFromName[propertyMetaInfo.Category] = category;
                            Categories.Add(category);
                        }

                        PropertyItem newItem = null;
                        bool refreshProperties = false;
                        // Each valid instance whose own metadata has this name joins the item: the
                        // first one creates it, and later ones are added with their own metadata.
                        // If any of them sets RefreshProperties, the item gets a rebuild handler.
                        for (int index = 0; index < validInstances.Count; index++)
                        {
                            var instanceMetaInfo = propertyMetaInfoCollections[index].Find(propertyMetaInfo.Name);
                            if (instanceMetaInfo != null)
                            {
                                if (instanceMetaInfo.RefreshProperties)
                                {
                                    refreshProperties = true;
                                }

                                if (newItem == null)
                                {
                                    newItem = CreatePropertyItem(category, validInstances[index], instanceMetaInfo);
                                }
                                else
                                {
                                    newItem.AddInstance(validInstances[index], instanceMetaInfo);
                                }
                            }
                        }

                        // ...then create a PropertyItem and add it to the collection
                        if (newItem != null)
                        {
                            if (refreshProperties)
                            {
                                // The handler keeps the original enumerable and enumerates it
                                // again on rebuild, so the instance set is read afresh at that
                                // time.
                                AddRefreshHandler(multipleInstances, newItem);
                            }

                            Properties.Add(newItem);
                            // Uses the same sorted insertion as the single-object path: the new
                            // item goes before the first item it compares less than and after any
                            // equal ones.
                            int index = 0;
                            foreach (var item in category.Items)
                            {
                                if (newItem.CompareTo(item) < 0)
                                {
                                    break;
                                }

                                index++;
                            }

                            category.Items.Insert(index, newItem);
                            if (newItem.IsAdvanced)
                            {
                                category.HasAdvancedItems = true;
                            }
                        }
                    }
                }

                // Runs only when some instance had metadata; with none, both collections stay
                // empty.
                foreach (var category in Categories)
                {
                    category.PropertyChanged += OnCategoryPropertyChanged;
                }
            }
        }

        /// <summary>
        /// A property is hidden when it is not browsable or is runtime-only. If it carries
        /// NewlookObsoleteAttribute, it is shown only for an IObjectAccessor that reports a stored
        /// value for its property code, and any other object hides it.
        /// </summary>
        private bool ShouldShowProperty(object obj, PropertyMetaInfo propertyMetaInfo)
        {
            if (propertyMetaInfo.IsBrowsable == false)
            {
                return false;
            }

            if(propertyMetaInfo.IsRuntimeOnly)
            {
                return false;
            }

            NewlookObsoleteAttribute obsoleteAttribute = propertyMetaInfo.Attributes[typeof(NewlookObsoleteAttribute)] as NewlookObsoleteAttribute;
            if(obsoleteAttribute != null)
            {
                var accessor = obj as IObjectAccessor;
                if (accessor != null)
                {
                    if (accessor.HasPropertyValue((ushort)propertyMetaInfo.PropertyCode) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private PropertyItem CreatePropertyItem(PropertyCategory category, object instance, PropertyMetaInfo propertyMetaInfo)
        {
            // Wires the item's callbacks to this collection's events, with the collection as
            // sender and the item's sender passed inside the args. A reset change uses the args
            // constructor that takes no old value. Validate passes the item's own args object
            // through, so an Error set by a handler lands on that same object.
            return new PropertyItem(category, instance, propertyMetaInfo, delegate (object sender, string propertyName, object oldValue, object newValue, bool reset)
                                                                           {
                                                                               if (reset == false)
                                                                               {
                                                                                   ValueChanged?.Invoke(this, new ValueChangedEventArgs(sender, propertyName, oldValue, newValue));
                                                                               }
                                                                               else
                                                                               {
                                                                                   ValueChanged?.Invoke(this, new ValueChangedEventArgs(sender, propertyName, newValue));
                                                                               }
                                                                           }, delegate (object sender, ValidateEventArgs args)
                                                                           {
                                                                               Validate?.Invoke(this, args);
                                                                           });
        }

        /// <summary>
        /// Works like the single-object handler, but rebuilds through ReflectOnMultipleObjects, so
        /// the union or intersection is worked out again from current metadata and visibility.
        /// </summary>
        private void AddRefreshHandler(IEnumerable multipleInstances, PropertyItem propertyItem)
        {
            propertyItem.PropertyChanged += delegate (object sender, PropertyChangedEventArgs args)
                                            {
                                                if (!BlockRefreshItems &&
                                                    args.PropertyName == "Value")
                                                {
                                                    ClearExistingItems();
                                                    ReflectOnMultipleObjects(multipleInstances);
                                                    PropertiesRefreshed?.Invoke(this, new PropertiesRefreshedArgs());
                                                }
                                            };
        }
    }
}
