/*
 * Shared contract for fields that show a list of items. The list and its per-item data are held as
 * Object, and CombinedList exposes a read-only list of string key-value pairs. ListIndex is
 * settable and NewIndex is get-only. AddItem, RemoveItem and Clear each return an Int32.
 */
using System;
using System.Collections.Generic;

using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
	public interface IListBasedField : IField, IFontFacet, IColorsFacet, IBackColorFacet, 
        IObjectAccessor, IObjectMetaInfoAccessor
	{
		String Description { get; }
        String DesignerItemData { get; set; }
        String DesignerList { get; set; }
		Boolean HasDescriptions { get; }
        Object ItemData { get; set; }
		Object List { get; set; }
        IReadOnlyList<KeyValuePair<String, String>> CombinedList { get; }
		Int32 ListCount { get; }		
		Int32 ListIndex { get; set; }
		Int32 NewIndex { get; }
		Boolean Sorted { get; set; }
		String Text { get; }

		Int32 AddItem(Object value);
		/// <summary>
		/// This overload adds a position argument to AddItem.
		/// </summary>
		Int32 AddItem(Object value, Int32 index);

		Int32 RemoveItem(Int32 index);
		Int32 Clear();
	}
}
