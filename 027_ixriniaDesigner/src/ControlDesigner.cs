/*
 * Is the base designer for controls on the design surface, and holds the designer view model that
 * subclasses use. Most members are virtual hooks with do-nothing defaults: no glyph, no in-place
 * editing, no menu items, and mouse handlers that return false. Position, smart guides and hit
 * testing have working defaults that subclasses extend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ixrinia.Communications;
using ixrinia.Utilities.UI;
using ixrinia.WpfControls;

namespace ixrinia.Designer
{
    public class ControlDesigner
    {
        protected IDesignerViewModel Designer { get; private set; }

        public ControlDesigner(IDesignerViewModel designer)
        {
            Designer = designer;
        }

        public virtual Control GetAdornerControl(Control control)
        {
            return control;
        }

        public virtual void GetContextMenu(ControlViewModelBase controlViewModel, List<MenuItemViewModel> menuItems)
        {
        }

        public virtual ImageSource GetCustomGlyph(ControlViewModelBase controlViewModel)
        {
            return null;
        }

        public virtual InPlaceEditing GetInPlaceEditing(ControlViewModelBase controlViewModel)
        {
            return null;
        }

        /// <summary>
        /// The nearest Canvas ancestor returned by FindParent is the coordinate space GetPosition
        /// measures in.
        /// </summary>
        public virtual FrameworkElement GetParent(Control control)
        {
            return control.FindParent<Canvas>();
        }

        public virtual Rect GetPosition(Control control)
        {
            FrameworkElement parent = GetParent(control);
            // Sizes are rounded up, so a layout size of 40.2 by 19.6 becomes a 41 by 20 rectangle.
            double width = Math.Ceiling(control.ActualWidth);
            double height = Math.Ceiling(control.ActualHeight);
            // On a Canvas, the attached Left and Top give the position directly. If either is
            // unset (NaN), the code falls through to translating the control's corners into the
            // parent's space.
            if (parent is Canvas)
            {
                double xPos = Canvas.GetLeft(control);
                double yPos = Canvas.GetTop(control);
                if (!Double.IsNaN(xPos) && !Double.IsNaN(yPos))
                {
                    return new Rect(xPos, yPos, width, height);
                }
            }
            // TranslatePoint takes any transforms between control and parent into account for both
            // corners.
            Point upperLeft = control.TranslatePoint(new Point(0, 0), parent);
            Point lowerRight = control.TranslatePoint(new Point(width, height), parent);
            return new Rect(upperLeft, lowerRight);
        }

        public virtual List<SmartGuide> GetSmartGuides(ControlViewModelBase controlViewModel, Rect rect)
        {
            // There are five alignment guides: four edges plus the horizontal centre; e.g. rect
            // (10, 20, 100, 30) gives top 20, bottom 50, left 10, right 110, centre 60.
            List<SmartGuide> smartGuides = new List<SmartGuide>();
            smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Top, rect.Top));
            smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Bottom, rect.Bottom));
            smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Left, rect.Left));
            smartGuides.Add(new SmartGuide(SmartGuideType.Alignment, SmartGuideEdge.Right, rect.Right));
            smartGuides.Add(new SmartGuide(
                SmartGuideType.Alignment, SmartGuideEdge.Center, rect.Left + (rect.Width / 2)));

            return smartGuides;
        }

        /// <summary>
        /// The point is in the control's own coordinates. A point inside its 0..ActualWidth by
        /// 0..ActualHeight box returns its DataContext when that is a ControlViewModelBase,
        /// otherwise null.
        /// </summary>
        public virtual ControlViewModelBase HitTest(Control control, Point point)
        {
            var contentArea = new Rect(0, 0, control.ActualWidth, control.ActualHeight);
            if (contentArea.Contains(point))
                return control.DataContext as ControlViewModelBase;
            else
                return null;
        }

        public virtual void OnControlAdded(ControlViewModelBase controlViewModel)
        {
        }

        public virtual bool OnControlDeleted(ControlViewModelBase controlViewModel)
        {
            return false;
        }

        public virtual void OnControlDeselected(ControlViewModelBase controlViewModel)
        {
        }

        public virtual void OnControlSelected(ControlViewModelBase controlViewModel)
        {
        }

        public virtual void OnCustomGlyphClicked(ControlViewModelBase controlViewModel)
        {
        }

        /// <summary>
        /// Each mouse hook returns false here; the data grid override returns true for the gestures
        /// it takes over.
        /// </summary>
        public virtual bool OnMouseLeftButtonDown(DesignerView designerView, Control control, MouseButtonEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseLeftButtonUp(DesignerView designerView, Control control, MouseButtonEventArgs e)
        {
            return false;
        }

        public virtual bool OnMouseMove(DesignerView designerView, Control control, MouseEventArgs e)
        {
            return false;
        }
    }
}
