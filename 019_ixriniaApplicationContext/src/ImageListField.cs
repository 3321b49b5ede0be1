/*
 * Defines an image-list field whose images are stored as one semicolon-separated string property
 * and are exposed through IImageListField as a list that is parsed on first use. Every property
 * reads and writes through the base class's name-keyed indexer. The parsed list is cached and is
 * dropped whenever Images changes, so the next read splits the new string again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Utilities;

namespace ixrinia.ApplicationContext
{
    [ObjectClass(ObjectClass.FieldType)]
    [ControlType(ControlType.Image, exposeWrapProperty: true)]
	[ControlSizing(ControlSizingMode.AutoSizeWidth | ControlSizingMode.AutoSizeHeight)]
    public class ImageListField : Field, IImageListField
    {
        /// <summary>
        /// Cache of the split Images string; null means it has not been built yet or was cleared by
        /// a change to Images. Entries added to or removed from this list are not written back to
        /// Images.
        /// </summary>
        private List<string> m_Images;

        string IObjectMetaInfoAccessor.ObjectName => base.ObjectName;

        #region Constructors

        /// <summary>
        /// Creates a new host field of FieldType.Image on the screen's host screen and passes it to
        /// the second constructor.
        /// </summary>
        public ImageListField(Screen screen) : this(screen, new HostField(screen.HostScreen) { Type = FieldType.Image })
        { }

        public ImageListField(Screen screen, HostField hostField) : base(screen, hostField)
        { }
        #endregion

        #region Getters & Setters

        /// <summary>
        /// Only forwards to the base property; the override re-declares the attributes shown here
        /// for this type, such as the white default.
        /// </summary>
        [PropertyCategory(Categories.Appearance)]
        [Description("Gets or sets the background color of the control.")]
        [DefaultValue(LookColor.WHITE)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.BackColor)]
        [NewlookObsolete(false)]
        public override LookColor BackColor
        {
            get => base.BackColor;
            set => base.BackColor = value;
        }

        /// <summary>
        /// Also a pass-through; Browsable(false) hides Enabled from property browsing for this
        /// field type, as it does for Visible below.
        /// </summary>
        [PropertyCategory(Categories.Behaviour)]
        [Description("Gets or sets a value which determines whether the control can respond to user input.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.Enabled)]
        [NewlookObsolete(false)]
        [Browsable(false)]
        public override bool Enabled
        {
            get => base.Enabled;
            set => base.Enabled = value;
        }

        [PropertyCategory(Categories.Misc)]
        [Description("Gets or sets the height of each image in the image list.")]
        [DefaultValue(32)]
        [PropertyCode(ImageListPropertyCodes.IMAGEHEIGHT)]
        public int ImageHeight
        {
            get => (int) base[nameof(ImageHeight)];
            set => base[nameof(ImageHeight)] = value;
        }

        [PropertyCategory(Categories.Misc)]
        [Description("Gets or sets the width of each image in the image list.")]
        [DefaultValue(32)]
        [PropertyCode(ImageListPropertyCodes.IMAGEWIDTH)]
        public int ImageWidth
        {
            get => (int) base[nameof(ImageWidth)];
            set => base[nameof(ImageWidth)] = value;
        }

        [PropertyCategory(Categories.Misc)]
        [Description("Gets the collection of images within the image list.")]
        [DefaultValue("")]
        [PropertyCode(ImageListPropertyCodes.IMAGES)]
			[PropertyEditor(@"ImageListCollectionPropertyEditor")]
        public string Images
        {
            get => (string) base[nameof(Images)];
            set
            {
                // Compares by string value, so assigning the same text keeps the cached list; only
                // a real change stores the string and clears m_Images.
                if (value != Images)
                {
                    base[nameof(Images)] = value;
                    m_Images = null;
                }
            }
        }

        /// <summary>
        /// Reachable only through IImageListField. A null, empty or whitespace-only Images gives an
        /// empty list. Otherwise Split(';') keeps empty entries, so "a.png;;b.png" gives three
        /// items with an empty middle one, and a trailing semicolon adds an empty last item.
        /// </summary>
        IList<string> IImageListField.ImageList
        {
            get
            {
                if (m_Images == null)
                {
                    if (string.IsNullOrWhiteSpace(Images))
                        m_Images = new List<string>();
                    else
                    {
                        var items = Images.Split(';');
                        m_Images = new List<string>(items);
                    }
                }
                // Returns the same list instance on every call until Images changes.
                return m_Images;
            }
        }

        [PropertyCategory(Categories.Appearance)]
        [Description("Gets or sets the color within a bitmap that should be treated as transparent.")]
        [DefaultValue(LookColor.BLACK)]
        [TypeConverter(typeof(LookColorConverter))]
        [PropertyCode(FieldPropertyCodes.MaskColor)]
        [Advanced]
        [NewlookObsolete(true)]
        public LookColor MaskColor
        {
            get => (LookColor)base[nameof(MaskColor), MaskColorDefault];
            set => base[nameof(MaskColor)] = value;
        }

        [PropertyCategory(Categories.Misc)]
        [Description("Gets the control's type.")]
        [DefaultValue(ControlType.Image)]
        [PropertyCode(FieldPropertyCodes.Type)]
        [TypeConverter(typeof(EnumConverter<ControlType>))]
        [Advanced]
        public override ControlType Type
        {
            // Fixed to ControlType.Image, matching the FieldType.Image host field made by the
            // one-argument constructor.
            get => ControlType.Image;
        }

        [PropertyCategory(Categories.Appearance)]
        [Description("Gets or sets a value which determines whether the MaskColor property should be used.")]
        [DefaultValue(false)]
        [PropertyCode(ImageListPropertyCodes.USEMASKCOLOR)]
        [Advanced]
        [NewlookObsolete(true)]
        public bool UseMaskColor
        {
            get => (bool)base[nameof(UseMaskColor)];
            set => base[nameof(UseMaskColor)] = value;
        }

        [PropertyCategory(Categories.Behaviour)]
        [Description("Gets or sets whether the control is visible or hidden.")]
        [DefaultValue(true)]
        [PropertyCode(FieldPropertyCodes.Visible)]
        [NewlookObsolete(false)]
        [Browsable(false)]
        public override bool Visible
        {
            get => base.Visible;
            set => base.Visible = value;
        }
        #endregion

        public override Field Clone()
        {
            // Builds a fresh field on the same screen and lets Copy carry over this field's state.
            // The clone's cache starts null, so its list is parsed from its own Images.
            var clonedField = new ImageListField(Screen);
            clonedField.Copy(this);
            return clonedField;
        }

        internal override System.Drawing.Size GetDefaultSize()
        {
            // 32 by 32, the same as the ImageWidth and ImageHeight defaults.
            const int defaultSize = 32;
            return new System.Drawing.Size(defaultSize, defaultSize);
        }

        public override DisplayCategory DisplayCategory
        {
            get
            {
                // EXTENDED once the field has been added, NONDISPLAY before that.
                if (IsAdded)
                    return DisplayCategory.EXTENDED;
                else
                    return DisplayCategory.NONDISPLAY;
            }
        }
    }
}
