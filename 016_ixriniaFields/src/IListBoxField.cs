/*
 * Extends the list-based field into a list box with dropped files, event handler strings,
 * IntegralHeight and a settable TopIndex. Of the facets listed, only IVariableFacet is new; the
 * font, color and back-color facets already come through IListBasedField.
 */
using System;

using ixrinia.Communications;

using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IListBoxField : IListBasedField, IFontFacet, IColorsFacet, IBackColorFacet, IVariableFacet,
        IObjectAccessor, IObjectMetaInfoAccessor
    {
        Boolean AllowDrop { get; set;  }
        Collection DroppedFiles { get; set;  }
        Boolean GroupStart { get; set; }
        Boolean IntegralHeight { get; set; }
        String OnChange { get; set; }
        String OnDblClick { get; set; }
        String OnDrop { get; set;  }
        String OnGotFocus { get; set; }
        String OnLostFocus { get; set; }
        String ToolTipText { get; set; }
        Int32 TopIndex { get; set; }
    }
}
