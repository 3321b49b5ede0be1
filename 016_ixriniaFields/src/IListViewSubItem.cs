/*
 * The text and tag pair carried by every list view sub-item and item.
 */
using System;

namespace ixrinia.Fields
{
    public interface IListViewSubItem
    {
        String Tag { get; set; }
        String Text { get; set; }
    }
}
