/*
 * Describes a function-key button: its text, a String click handler, the AidKey it outputs, a
 * picture string and a SendKey flag. ForeColor can only be read.
 */
using System;

using ixrinia.Communications;
using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IFunctionKeyField : IField, ITextFacet, IObjectAccessor, IObjectMetaInfoAccessor
    {
        LookColor ForeColor { get; }
        String OnClick { get; set; }
        AidKey OutputKey { get; set; }
        String Picture { get; set; }
        Boolean SendKey { get; set; }

        void Click();
    }
}
