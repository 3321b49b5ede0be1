/*
 * Chooses a WPF style by item type. ViewModelStyleSelector walks its type-to-style mappings in
 * order and returns the style of the first type the item is an instance of. Otherwise it falls
 * back to DefaultStyle and then the base selector.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.Utilities
{
	public class ViewModelMapping
	{
		public Type Type { get; set; }

		public Style Style { get; set; }
	}
	
	public class ViewModelTemplateList : List<ViewModelMapping>
	{}
	
	public class ViewModelStyleSelector : StyleSelector
	{
		public ViewModelTemplateList Mappings { get; set; } = new ViewModelTemplateList();

		public Style DefaultStyle { get; set; }

		public override Style SelectStyle(Object item, DependencyObject container)
		{
			foreach (var viewModelMapping in Mappings)
			{
				// Subclasses and interfaces also match, so more specific types must come before
				// general ones; a null item matches no mapping.
				if (viewModelMapping.Type.IsInstanceOfType(item))
				{
					return viewModelMapping.Style;
				}
			}

			return DefaultStyle ?? base.SelectStyle(item, container);
		}
	}
}
