/*
 * Gives each field a fixed layout sized from the field's own default size, with no alignment
 * position, and builds its font lazily on first read.
 */
namespace ixrinia.ApplicationContext
{
    using ixrinia.Fields.Interfaces;
    using ixrinia.Utilities;
    using System.Drawing;

    public class MasterFieldLayout : FixedFieldLayoutBase, IClassicFieldLayout
    {
        public override void ApplyLayout()
        {
            var fieldDefaultSize = this.Field.GetDefaultSize();

            WidthDefault = fieldDefaultSize.Width;
            HeightDefault = fieldDefaultSize.Height;
        }

        public int? AlignPos
        {
            get { return null; }
        }

        public override FontHandle Font
        {
            get
            {
                // The font is created once, on first read, and reused while InternalFont stays
                // set.
                if (InternalFont == null)
                    CreateFont(true);

                return InternalFont;
            }
            protected set { base.Font = value; }
        }
    }
}
