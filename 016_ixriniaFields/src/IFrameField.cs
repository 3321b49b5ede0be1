/*
 * Specifies a frame container field with border settings, a caption and mnemonic through facets,
 * and a text style. Its background picture is described by seven settings: the picture string plus
 * its alignment, color, opacity, quality, size and tiling.
 */
using System;
using ixrinia.Utilities;
using ixrinia.Objects;

namespace ixrinia.Fields
{
    public interface IFrameField : IField, IFontFacet, IColorsFacet, IBackColorFacet, ICaptionFacet, IMnemonicFacet,
        IObjectAccessor, IObjectMetaInfoAccessor
    {
        Boolean Blink { get; set; }
        LookColor BorderColor { get; set; }
        BorderStyle BorderStyle { get; set; }
        Int32 BorderWidth { get; set; }
        Boolean GroupStart { get; set; }
        String Picture { get; set; }
        PictureAlignment PictureAlignment { get; set; }
        PictureColor PictureColor { get; set; }
        Int32 PictureOpacity { get; set; }
        PictureQuality PictureQuality { get; set; }
        PictureSize PictureSize { get; set; }
        PictureTile PictureTile { get; set; }
        FrameStyle Style { get; set; }
        TextStyle TextStyle { get; set; }
        String ToolTipText { get; set; }
    }
}
