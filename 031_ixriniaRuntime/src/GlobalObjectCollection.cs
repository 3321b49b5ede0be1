using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Runtime
{
    /// <summary>
    /// Global objects visible to scripts, looked up by name case-insensitively. The backing list is
    /// created and filled by the loaders on first use, not in the constructor.
    /// </summary>
    public class GlobalObjectCollection : IGlobalObjectCollection
    {
        /// <summary>
        ///     Generates the internal global objects
        /// </summary>
        private IEnumerable<Func<object>> GlobalLoaderFunc
        {
            get;
        }

        /// <summary>
        ///     Create an instance of GlobalObjectCollection, with an optional delegate or delegates to call on construction to
        ///     generate the globals.
        /// </summary>
        /// <param name="globalLoaderFunc">The <see cref="Func{Object}"/> delegate or delegates, or null if non are required</param>
        public GlobalObjectCollection(params Func<object>[] globalLoaderFunc)
        {
            GlobalLoaderFunc = globalLoaderFunc;
        }

        ~GlobalObjectCollection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // If the list was never created there is nothing to dispose. Returning here avoids
            // running the loaders only to tear them down.
            if (!disposing || m_InternalGlobals == null)
            {
                return;
            }

            // Every IDisposable global is disposed, whether it came from a loader or from Add.
            foreach (object theObject in m_InternalGlobals.GetRemoveSafeEnumerator())
            {
                if (theObject is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        ///     Add a global variable to the runtime. Global variables can be referenced and modified from within the scripting
        ///     language.
        /// </summary>
        /// <param name="theObject">The object to be added</param>
        /// <exception cref="ArgumentException">if the object is not null, and not a supported global type</exception>
        public virtual void Add(object theObject)
        {
            Add(theObject, false);
        }

        /// <summary>
        ///     Add a global variable to the runtime. Global variables can be referenced and modified from within the scripting
        ///     language.
        /// </summary>
        /// <param name="theObject">The object to be added</param>
        /// <param name="replaceSystemObject">if true, a system object will be replaced as appropriate</param>
        /// <exception cref="ArgumentException">if the object is not null, and not a supported global type</exception>
        public virtual void Add(object theObject, bool replaceSystemObject)
        {
            // Only objects with registered metadata may be added. Otherwise this throws.
            ObjectMetaInfo metaInfo = ObjectMetaInfoRegistry.Get(theObject);

            if (metaInfo == null)
            {
                throw new ArgumentException("object");
            }

            // Name clashes are found case-insensitively, so "Foo" replaces "foo".
            object existingObject = this[ObjectMetaInfo.GetName(theObject)];
            // When the name is taken and the incoming object is a system object, the add is
            // dropped silently unless replaceSystemObject is true.
            if (existingObject == null)
            {
                InternalObjects.Add(theObject);
            }
            else if (metaInfo.IsSystemObject == false || replaceSystemObject)
            {
                // The replacement goes to the end of the list and raises separate remove and add
                // notifications.
                InternalObjects.Remove(existingObject);
                InternalObjects.Add(theObject);
            }
        }

        /// <summary>
        ///     Remove a global variable from the runtime. Global variables can be referenced and modified from within the
        ///     scripting language.
        /// </summary>
        /// <param name="theObject">The object to be removed</param>
        public virtual void Remove(object theObject)
        {
            InternalObjects.Remove(theObject);
        }

        protected ObservableCollection<object> InternalObjects
        {
            get
            {
                if (m_InternalGlobals != null)
                {
                    return m_InternalGlobals;
                }

                // Loader results are added in one range, without the metadata and name checks that
                // Add applies.
                m_InternalGlobals = new ObservableRangedCollection<object>();
                if (GlobalLoaderFunc != null)
                {
                    m_InternalGlobals.AddRange(GlobalLoaderFunc.Select(func => func()));
                }

                return m_InternalGlobals;
            }
        }

        /// <summary>
        /// A new read-only wrapper over the live list on each call, so later changes show through
        /// it.
        /// </summary>
        public ReadOnlyCollection<object> Globals => new ReadOnlyCollection<object>(InternalObjects);

        /// <summary>
        ///     Gets an object by its name. If the specified object was not found then null is returned.
        /// </summary>
        /// <param name="name">The name of the object to retrieve</param>
        /// <returns>The object or null</returns>
        public virtual object this[string name]
        {
            get
            {
                // Linear scan. The first name match in list order is returned.
                foreach (object globalObject in InternalObjects)
                {
                    string globalObjectName = ObjectMetaInfo.GetName(globalObject);
                    if (String.Compare(name, globalObjectName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return globalObject;
                    }
                }

                return null;
            }
        }

        /// <summary>
        ///     Recursively resolve the specified name starting in Globals.
        /// </summary>
        /// <param name="name">The name to locate</param>
        /// <returns>the located object, or null</returns>
        public virtual object FindObject(string name)
        {
            // see if global variable with this name exists.
            object result = this[name];
            if (result != null)
            {
                return result;
            }

            // Walks the chain of default objects supplied by DefaultObject, starting from null.
            // The base returns null, so without an override only the global lookup above applies.
            object previousDefaultObject = null;
            object defaultObject;
            while ((defaultObject = DefaultObject(previousDefaultObject)) != null)
            {     
                // Stops if DefaultObject hands back the same object again, which would otherwise
                // loop forever.
                if (defaultObject == previousDefaultObject)
                {
                    break;
                }

                previousDefaultObject = defaultObject;

                // A default object matches either by its own name or through a member of that
                // name. The first hit along the chain wins.
                string defaultObjectName = ObjectMetaInfo.GetName(previousDefaultObject);
                if (String.Compare(defaultObjectName, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return previousDefaultObject;
                }

                result = ObjectMetaInfo.FindMemberObject(previousDefaultObject, name);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        public int Count => InternalObjects.Count;

        protected ObservableRangedCollection<object> m_InternalGlobals;

        /// <summary>
        /// Override to expose a chain of default objects: given the previous one (null at the
        /// start), return the next one, or null to end the search.
        /// </summary>
        public virtual object DefaultObject(object previousDefaultObject)
        {
            return null;
        }

        public void ForEach(Func<object, bool> predicate)
        {
            // Enumerates the read-only wrapper and stops at the first predicate call that returns
            // false.
            foreach (object globalObject in Globals)
            {
                if (!predicate(globalObject))
                {
                    break;
                }
            }
        }

        public virtual IEnumerator<object> GetEnumerator()
        {
            return Globals.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Subscribing creates the backing list, which runs the loaders.
            add => InternalObjects.CollectionChanged += value;
            remove => InternalObjects.CollectionChanged -= value;
        }
    }
}
