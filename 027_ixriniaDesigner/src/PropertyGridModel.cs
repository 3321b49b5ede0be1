/*
 * Holds the data a property grid shows: a category node that keeps an observable list of items and
 * three expansion flags, plus the event argument types for category expansion, refresh and value
 * changes. Each flag setter raises a change notification only when the value actually changes.
 * Categories sort with "General" first and the rest in ordinal order by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ixrinia.Utilities;

namespace ixrinia.Designer
{
	public abstract class PropertyBase : ObservableObject
	{
		protected PropertyBase()
		{
		}
	}

	public class PropertyCategory : PropertyBase, IComparable
	{
		public string Name {
			get {
				return m_Name;
			}
		}
		
		string m_Name;
		/// <summary>
		/// There is no backing field, so every category reports an empty description.
		/// </summary>
		public string Description {
			get {
				return "";
			}
		}

		public bool HasAdvancedItems {
			get {
				return m_HasAdvancedItems;
			}
			set {
				// The equality check stops a binding that writes back the same value from raising
				// a second notification.
				if (value != m_HasAdvancedItems) {
					m_HasAdvancedItems = value;
					OnPropertyChanged("HasAdvancedItems");
				}
			}
		}
		
		bool m_HasAdvancedItems;
		
		public bool IsExpanded {
			get {
				return m_IsExpanded;
			}
			set {
				if (value != m_IsExpanded) {
					m_IsExpanded = value;
					OnPropertyChanged("IsExpanded");
				}
			}
		}
		
		bool m_IsExpanded;
		
		public bool IsAdvancedExpanded {
			get {
				return m_IsAdvancedExpanded;
			}
			set {
				if (value != m_IsAdvancedExpanded) {
					m_IsAdvancedExpanded = value;
					OnPropertyChanged("IsAdvancedExpanded");
				}
			}
		}
		
		bool m_IsAdvancedExpanded;
		
		public System.Collections.ObjectModel.ObservableCollection<PropertyItem> Items {
			get {
				return m_Items;
			}
		}
		
		System.Collections.ObjectModel.ObservableCollection<PropertyItem> m_Items;

		// The list of categories that are initialized collapsed.
		static HashSet<string> s_CategoriesCollapsedByDefault;

		/// <summary>
		/// Fills the shared set of names once per process, so every named category created later is
		/// checked against the same list.
		/// </summary>
		static PropertyCategory()
		{
			s_CategoriesCollapsedByDefault = new HashSet<string>();
			s_CategoriesCollapsedByDefault.Add("Buddy");
			s_CategoriesCollapsedByDefault.Add("Data");
			s_CategoriesCollapsedByDefault.Add("Display");
			s_CategoriesCollapsedByDefault.Add("Font");
			s_CategoriesCollapsedByDefault.Add("Recognition");
			s_CategoriesCollapsedByDefault.Add("Regional");
			s_CategoriesCollapsedByDefault.Add("Timer");
		}
		
		public PropertyCategory()
		{
			// An unnamed category becomes "Misc" and starts expanded without consulting the
			// collapsed-by-default list.
			m_Name = "Misc";
			m_IsExpanded = true;
			m_IsAdvancedExpanded = false;
			m_Items = new System.Collections.ObjectModel.ObservableCollection<PropertyItem>();
		}
		
		public PropertyCategory(string name)
		{
			m_Name = name;
			// For example, "Font" starts collapsed and "Layout" starts expanded. The advanced
			// section of any category starts collapsed.
			m_IsExpanded = IsExpandedByDefault(name);
			m_IsAdvancedExpanded = false;
			m_Items = new System.Collections.ObjectModel.ObservableCollection<PropertyItem>();
		}

		/// <summary>
		/// The lookup is exact and case-sensitive, so "font" would start expanded. A null name is
		/// not in the set, so it also starts expanded.
		/// </summary>
		bool IsExpandedByDefault(string name)
		{
			if (s_CategoriesCollapsedByDefault.Contains(name))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Orders categories for the view's default comparer. A null or non-category argument sorts
		/// this one after it. "General" sorts first: "General" against "Font" gives -1, and "Font"
		/// against "General" gives 1. Any other pair is compared ordinally, so "Data" comes before
		/// "Font", and uppercase names come before lowercase ones.
		/// </summary>
		public int CompareTo(object obj)
		{
			var other = obj as PropertyCategory;
			// When both categories are named "General", they compare as equal.
			if (other is null || (other.Name == "General" && Name != "General"))
			{
				return 1;
			}
			else if (Name == "General")
			{
				return other.Name == "General" ? 0 : -1;
			}
			return string.Compare(Name, other.Name, StringComparison.Ordinal);
		}
	}
	
	/// <summary />
	public class CategoryExpandedArgs : EventArgs
	{
		/// <summary />
		public PropertyCategory Category {
			get;
		}
		
		/// <summary />
		public bool IsAdvancedModified {
			get;
		}
		
		/// <summary />
		public CategoryExpandedArgs(PropertyCategory category, bool isAdvancedModified)
		{
			Category = category;
			IsAdvancedModified = isAdvancedModified;
		}
	}
	
	/// <summary />
	public class PropertiesRefreshedArgs : EventArgs
	{
		/// <summary />
		public PropertiesRefreshedArgs()
		{
		}
	}
	
	/// <summary />
	public class ValueChangedEventArgs : EventArgs
	{
		/// <summary />
		public object Instance {
			get;
		}
			
		/// <summary />
		public string PropertyName {
			get;
		}
		
		/// <summary />
		public object OldValue {
			get;
		}
		
		/// <summary />
		public object NewValue {
			get;
		}
		
		/// <summary />
		public bool Reset {
			get;
		}

		/// <summary />
		public ValueChangedEventArgs(object instance, string propertyName, object oldValue, object newValue)
		{
			Instance = instance;
			PropertyName = propertyName;
			OldValue = oldValue;
			NewValue = newValue;
			Reset = false;
		}

		/// <summary />
		public ValueChangedEventArgs(object instance, string propertyName, object oldValue)
		{
			Instance = instance;
			PropertyName = propertyName;
			OldValue = oldValue;
			// This constructor marks the change as a reset and leaves NewValue null.
			Reset = true;
		}
	}
}
