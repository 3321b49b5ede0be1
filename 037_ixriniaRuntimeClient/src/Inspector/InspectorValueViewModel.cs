using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities;
using Action = System.Action;

namespace ixrinia.RuntimeClient.Inspector
{
	/// <summary>
	/// A view-model representing an object value and its children.
	/// </summary>
	public class InspectorValueViewModel : ObservableObject, IInspectorValue, IWeakEventListener
	{
		/// <summary>
		/// Needed for delayed collection updates, which are queued on the window instead of applied
		/// inside the change event.
		/// </summary>
		private IInspectorWindow InspectorWindow { get; }

		private IRuntimeEnvironment RuntimeEnvironment { get; }

		/// <summary>
		/// The actual value.
		/// </summary>
		public object Value { get; }

		/// <summary>
		/// Create instance
		/// </summary>
		/// <param name="inspectorWindow">The inspector window owning the object</param>
		/// <param name="runtimeEnvironment">The runtime environment.</param>
		/// <param name="value">The value to inspect.</param>
		public InspectorValueViewModel(IInspectorWindow inspectorWindow, IRuntimeEnvironment runtimeEnvironment, object value = null)
		{
			InspectorWindow = inspectorWindow;
			RuntimeEnvironment = runtimeEnvironment;
			Value = value;

			// Hook up handlers for any property- or collection-changed events on the input object
			if (value is INotifyPropertyChanged notifyingObject)
				PropertyChangedEventManager.AddListener(notifyingObject, this, String.Empty);
			// A value can be both notifying kinds, in which case both listeners are registered and
			// either event reaches ReceiveWeakEvent.
			if (value is INotifyCollectionChanged notifyingCollection)
				CollectionChangedEventManager.AddListener(notifyingCollection, this);
		}

		protected ObservableCollection<InspectorItemViewModelBase> m_Children;

		/// <summary>
		/// Get the child items to the value.
		/// </summary>
		public ObservableCollection<InspectorItemViewModelBase> Children
		{
			get
			{
				// Children are built once and cached; RefreshChildren clears the cache so the next
				// read rebuilds them.
				if (m_Children != null) return m_Children;

				var value = Value;
				// Null, primitives, value types, enums, strings and LookColor get no expander.
				if (CannotHaveChildren(value)) return null;

				// Support array, IList, VRecord or object with registered meta information.
				if (value is Array || (value is IList && !(value is IListViewItem)) || value is VRecord || ObjectMetaInfoRegistry.Get(value) != null)
				{
                    // For FTP values the build is queued on the dispatcher, so this first read
                    // returns null and the Children change notification later supplies the list.
                    if (value is FtpObject || value is FtpFileObject)
                    {
                        // FTP object could be slow
                        RuntimeEnvironment.Dispatcher.BeginInvoke((Action) (() =>
                        {
                            // The null check above does not stop a second queued build if Children
                            // is read again before this one runs; the later build replaces the
                            // earlier list.
                            m_Children = BuildChildNodes(value);
                            OnPropertyChanged("Children");
                        }));
                    }
                    else
                    {
                        m_Children = BuildChildNodes(value);
                        OnPropertyChanged("Children");
                    }

					return m_Children;
				}

				return null;
			}
			set { m_Children = value; }
		}

		/// <summary>
		/// IsEnum and IsPrimitive are already covered by IsValueType, so every struct, including
		/// DateTime, counts as a leaf.
		/// </summary>
		public static bool CanHaveChildren(object value) => !(value == null || value.GetType().IsPrimitive || value.GetType().IsValueType || value.GetType().IsEnum || value is String || value is LookColor);
		public static bool CannotHaveChildren(object value) => !CanHaveChildren(value);

		/// <summary>
		/// Build child nodes of the value.
		/// </summary>
		/// <param name="value">The value to process.</param>
		/// <returns>A list of child nodes.</returns>
		private ObservableCollection<InspectorItemViewModelBase> BuildChildNodes(object value)
		{
			// Special handling for Arrays.
			if (value is Array array)
				return BuildChildNodesFromArray(array);
			// Special handling for collections.
			if (value is Collection collection)
				return BuildChildNodesFromCollection(collection);
			// Special handling for IList, as the properties (other than "Value") are usually more interesting than the list items themselves.
			if (value is IList list && !(value is IListViewItem))
				return BuildChildNodesFromList(list);
			// Special handling for VRecord, as all declared fields are interesting somehow.
			if (value is VRecord rec)
				return BuildChildNodesFromVRecord(rec);
			// Returns null when the object has no registered meta information.
			return BuildChildNodesFromObject(value);
		}

		/// <summary>
		/// Build child nodes of an array.
		/// </summary>
		/// <param name="array">The array to process.</param>
		/// <returns>A list of child nodes.</returns>
		private ObservableCollection<InspectorItemViewModelBase> BuildChildNodesFromArray(Array array)
		{
			var children = new ObservableCollection<InspectorItemViewModelBase>();
			var arrayIndex = 0;

			// A 2-D array becomes one row node per first index, each holding its columns; e.g. a
			// 3x4 array gives 3 rows of 4 children. Arrays of rank 3 or more are flattened in
			// row-major order instead.
			if (array.Rank == 2)
			{
				for (var i = 0; i < array.GetLength(0); i++)
				{
					var subChildren = new ObservableCollection<InspectorItemViewModelBase>();
					var indexInSubarray = 0;
					for (var j = 0; j < array.GetLength(1); j++)
					{
						var subElement = array.GetValue(i, j);
						subChildren.Add(new InspectorObjectViewModel(InspectorWindow, RuntimeEnvironment, indexInSubarray++, subElement));
					}

					// The row node keeps the whole array as its value, and its children are preset
					// so the array is not expanded again under every row.
					var subElementViewModel = new InspectorObjectViewModel(InspectorWindow, RuntimeEnvironment, arrayIndex, array) {InspectorValue = {Children = subChildren}};
					children.Add(subElementViewModel);
					arrayIndex++;
				}
			}
			else
			{
				foreach (var element in array)
				{
					children.Add(new InspectorObjectViewModel(InspectorWindow, RuntimeEnvironment, arrayIndex, element));
					arrayIndex++;
				}
			}

			return children;
		}

		/// <summary>
		/// Build child nodes of a IList-based collection.
		/// </summary>
		/// <returns>A list of child nodes.</returns>
		private ObservableCollection<InspectorItemViewModelBase> BuildChildNodesFromCollection(Collection collection)
		{
			// Registered properties come first, followed by the indexed items numbered from 0.
			var list = BuildChildNodesFromObject(collection, collection.ReflectedObjectMetaInfo);

			for (var i = 0; i < collection.Count; i++)
			{
				var child = collection[i];
				list.Add(new InspectorObjectViewModel(InspectorWindow, RuntimeEnvironment, i, child));
			}

			return list;
		}

		/// <summary>
		/// Build child nodes of a IList.
		/// </summary>
		/// <returns>A list of child nodes.</returns>
		private ObservableCollection<InspectorItemViewModelBase> BuildChildNodesFromList(IList list)
		{
			// IList is also an IEnumerable so it gets special treatment.
			var countPropertyMetaInfo = ObjectMetaInfoRegistry.Get(typeof(Collection)).Properties["Count"];
			// Only the Count property of Collection is shown for a plain IList, read from the list
			// itself; the items follow with indexes from 0.
			var children = new ObservableCollection<InspectorItemViewModelBase>
			{
				new InspectorPropertyViewModel(InspectorWindow, RuntimeEnvironment, list, countPropertyMetaInfo),
			};

			var listIndex = 0;
			foreach (var element in list)
			{
				children.Add(new InspectorObjectViewModel(InspectorWindow, RuntimeEnvironment, listIndex, element));
				listIndex++;
			}
			return children;
		}

		/// <summary>
		/// Build child nodes of a VRecord.
		/// </summary>
		/// <returns>A list of child nodes.</returns>
		private ObservableCollection<InspectorItemViewModelBase> BuildChildNodesFromVRecord(VRecord record)
		{
			var children = new ObservableCollection<InspectorItemViewModelBase>();
			for (var i = 0; i < record.Count; i++)
			{
				children.Add(new InspectorVElementViewModel(InspectorWindow, RuntimeEnvironment, record[i]));
			}
			return children;
		}

		/// <summary>
		/// Build child nodes of an object (with associated ObjectMetaInfo)
		/// </summary>
		/// <param name="value">the object to process</param>
		/// <returns>A list of child nodes.</returns>
		private ObservableCollection<InspectorItemViewModelBase> BuildChildNodesFromObject(object value)
		{
			var objectMetaInfo = ObjectMetaInfoRegistry.Get(value);
			if (objectMetaInfo == null)
				return null;

			return BuildChildNodesFromObject(value, objectMetaInfo);
		}

		/// <summary>
		/// Build child nodes of an object.
		/// </summary>
		/// <param name="value">The value of the object.</param>
		/// <param name="objectMetaInfo">Meta information of the object.</param>
		/// <returns>A list of child nodes.</returns>
		private ObservableCollection<InspectorItemViewModelBase> BuildChildNodesFromObject(object value, ObjectMetaInfo objectMetaInfo)
		{
			// Get the property information and sort the list names.
			List<PropertyMetaInfo> propertyInfos = new List<PropertyMetaInfo>(objectMetaInfo.Properties);
			// Ordinal sort gives a stable, culture-independent order, so uppercase names sort
			// before lowercase ones.
			propertyInfos.Sort((p1, p2) => String.Compare(p1.Name, p2.Name, StringComparison.Ordinal));

			// Build child nodes from property information.
			var children = new ObservableCollection<InspectorItemViewModelBase>();

			foreach (var propertyInfo in propertyInfos)
			{
				if (!propertyInfo.InspectorVisible)
					continue;

				var propertyViewModel = new InspectorPropertyViewModel(InspectorWindow, RuntimeEnvironment, value, propertyInfo);
				children.Add(propertyViewModel);
			}

			return children;
		}

		public void AddChild(InspectorItemViewModelBase child)
		{
			// Children is announced only when the collection is created, because later additions
			// are reported by the ObservableCollection itself.
			var first = false;
			if (m_Children == null)
			{
				m_Children = new ObservableCollection<InspectorItemViewModelBase>();
				first = true;
			}

			m_Children.Add(child);

			if (first)
				OnPropertyChanged("Children");
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			// Reading Children here can build the child list, so a change event can trigger the
			// first build.
			if (Children != null)
			{
				if (e is PropertyChangedEventArgs propertyChangedArgs)
				{
					// Reset individual child
					if (!String.IsNullOrEmpty(propertyChangedArgs.PropertyName))
					{
						// Only the child whose name matches the changed property is reset; changes
						// to properties that are not shown are ignored.
						var child = Children.FirstOrDefault(item => item.Name == propertyChangedArgs.PropertyName);
						if (child == null)
							return true;

						child.Reset();
					}
					// Requested Invalidate entire node
					else
					{
						// A null or empty property name means every property may have changed, so
						// the cached children are dropped and rebuilt on the next read.
						if (m_Children != null)
							RefreshChildren();
						OnPropertyChanged("Children");
					}
				}
			}

			// Because we are restricted to events on WPF INotifyCollectionChanged objects this is the only place we can detect dynamic changes to collections if we aren't inheriting an obscure base class.
			if (Children != null && e is NotifyCollectionChangedEventArgs)
			{
				// Collection changes are batched through the window, so rapid changes are not
				// rebuilt one event at a time.
				InspectorWindow.RegisterDelayedUpdateCallback(CollectionUpdateCallback);
			}

			return true;
		}

		public void RefreshChildren()
		{
			// Children are disposed so each one releases its own weak listeners before the cache
			// is cleared.
			var m_ChildrenList = m_Children;
			if (m_ChildrenList == null)
				return;

			m_ChildrenList.ForEach(child => child.Dispose());
			m_Children = null;
		}

		public void CollectionUpdateCallback()
		{
			RefreshChildren();
			OnPropertyChanged("Children");
		}
	}
}
