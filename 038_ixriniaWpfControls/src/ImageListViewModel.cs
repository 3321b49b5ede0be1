/*
 * Exposes an image list field's image names and dimensions to a WPF view, clamping the dimensions
 * at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ixrinia.Fields;

namespace ixrinia.WpfControls {
    public class ImageListViewModel : ControlViewModel<IImageListField> {
        public ImageListViewModel(FormViewModel form, IImageListField field) : base(form, field) {

        }

        /// <summary>
        /// Negative sizes become 0, so −5 gives 0, while 0 and positive values pass through.
        /// </summary>
        public int ImageHeight {
            get {
                return Math.Max(0, Field.ImageHeight);
            }
        }

        public int ImageWidth {
            get {
                return Math.Max(0, Field.ImageWidth);
            }
        }

        public IList<string> Images {
            get {
                return Field.ImageList;
            }
        }
    }
}
