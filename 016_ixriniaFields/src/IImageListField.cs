/*
 * Stores a set of images. Images is a settable string and ImageList is a get-only IList<String>.
 * It also holds the image size and a mask color switched on by UseMaskColor.
 */
using System;
using System.Collections.Generic;

using ixrinia.Objects;
using ixrinia.Utilities;

namespace ixrinia.Fields
{
    public interface IImageListField : IField, IObjectAccessor, IObjectMetaInfoAccessor, INotifyEventTriggered
    {
        LookColor BackColor { get; set; }
        Int32 ImageHeight { get; set; }
        String Images { get; set; }
        IList<String> ImageList { get; }
        Int32 ImageWidth { get; set; }
        LookColor MaskColor { get; set; }
        Boolean UseMaskColor { get; set; }
    }
}
