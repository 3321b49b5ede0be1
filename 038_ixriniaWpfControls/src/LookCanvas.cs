using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Represents an ItemsControl that positions its children using absolute positioning.
    /// </summary>
    [TemplatePart(Name = "CanvasElement", Type = typeof(Canvas))]
    public class LookCanvas : LookContainerControl
    {
        /// <summary>
        /// Identifies the IsSizeToContent dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSizeToContentProperty = DependencyProperty.Register("IsSizeToContent", typeof(bool), typeof(LookCanvas), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The template's Canvas. It stays null until OnApplyTemplate finds CanvasElement, and
        /// child views are added only once it exists.
        /// </summary>
        public Canvas m_Canvas;

        /// <summary>
        /// Gets or sets whether the canvas is sized to its content.
        /// </summary>
        public bool IsSizeToContent
        {
            get
            {
                return (bool)GetValue(IsSizeToContentProperty);
            }
            set
            {
                SetValue(IsSizeToContentProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ItemTemplateSelector dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.RegisterAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(LookCanvas), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the template selector for control templates.
        /// </summary>
        public DataTemplateSelector ItemTemplateSelector
        {
            get
            {
                return (DataTemplateSelector)GetValue(ItemTemplateSelectorProperty);
            }
            set
            {
                SetValue(ItemTemplateSelectorProperty, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookCanvas"/> class.
        /// </summary>
        public LookCanvas()
        {
            this.DefaultStyleKey = typeof(LookCanvas);
        }


        /// <summary>
        /// Measures the size in layout.
        /// </summary>
        /// <param name="constraint">
        /// The available space that has been allocated by the parent.
        /// </param>
        protected override Size MeasureOverride(Size constraint)
        {
            // Base result used when not sizing to content.
            Size measured = base.MeasureOverride(constraint);

            if (this.IsSizeToContent)
            {
                measured = this.MeasureContentSize(constraint);
            }

            // An unbounded axis, such as inside a ScrollViewer, gets the measured size. A bounded
            // constraint is always claimed in full, whatever the content.
            if (double.IsInfinity(constraint.Width) || double.IsInfinity(constraint.Height))
            {
                return measured;
            }

            return constraint;
        }

        /// <summary>
        /// Called when the underlying Visual Tree has been build from a control template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Get the canvas Visual Tree
            this.m_Canvas = this.GetTemplateChild("CanvasElement") as Canvas;
            base.OnApplyTemplate();
        }

        protected override void OnChildControlViewModelAdded(ControlViewModel viewModel)
        {
            // Items that arrive before the template is applied are not added here.
            if (this.m_Canvas != null)
            {
                // If the control already completely bound to a template / DataContext then just add it to the Panel.
                // Othewise create the instance of the DataTemplate and apply the DataContext to start the diagram item control binding.
                Control child = viewModel.Control;
                // A control is reused only if it is already in this canvas. Otherwise a fresh one
                // is built and replaces viewModel.Control.
                if (child == null || !this.m_Canvas.Children.Contains(child))
                {
                    child = this.CreateChildControl(viewModel);
                    if (child == null)
                    {
                        // Without a template the item has no view and is left out.
                        return;
                    }
                    this.m_Canvas.Children.Add(child);
                }
            }
        }

        protected override void OnChildControlViewModelRemoved(ControlViewModel viewModel)
        {
            if (m_Canvas != null)
            {
                m_Canvas.Children.Remove(viewModel.Control);
            }
        }

        protected override void OnChildControlViewModelsReset()
        {
            if (m_Canvas != null)
            {
                m_Canvas.Children.Clear();
            }
            // Visual children are cleared before the base reset runs.
            base.OnChildControlViewModelsReset();
        }

        /// <summary>
        /// Creates the visual representation of a diagram item.
        /// </summary>
        /// <param name="viewModel">The view model that is associated with the diagram item.</param>
        /// <returns>The visual representation of the diagram item.</returns>
        private Control CreateChildControl(ControlViewModelBase viewModel)
        {
            // Uses the selector when one is set, otherwise the implicit DataTemplate for the view
            // model type. FindResource throws when that key is missing, so null comes only from
            // the selector or from a resource that is not a DataTemplate.
            DataTemplate dataTemplate;
            if (this.ItemTemplateSelector == null)
            {
                // find a template for type of the ViewModel
                DataTemplateKey templateKey = new DataTemplateKey(viewModel.GetType());
                dataTemplate = this.FindResource(templateKey) as DataTemplate;
            }
            else
            {
                dataTemplate = this.ItemTemplateSelector.SelectTemplate(viewModel, this.m_Canvas);
            }

            if (dataTemplate == null)
            {
                return null;
            }

            // The cast throws if the template root is not a Control.
            Control child = (Control)dataTemplate.LoadContent();
            // Linking the control back to its view model lets later adds detect that it is already
            // present.
            child.DataContext = viewModel;
            viewModel.Control = child;

            // Bind the new diagram item to its position on the Canvas
            child.SetBinding(Canvas.LeftProperty, new Binding("Left") { Source = viewModel });
            // The view model must expose Left, Top and ZOrder; they place and stack the child.
            child.SetBinding(Canvas.TopProperty, new Binding("Top") { Source = viewModel });
            child.SetBinding(Panel.ZIndexProperty, new Binding("ZOrder") { Source = viewModel });

            return child;
        }

        /// <summary>
        /// Measures the size of all child elements.
        /// </summary>
        private Size MeasureContentSize(Size constraint)
        {
            // Content extent is the largest right and bottom edge of any child.
            double width = 0.0;
            double height = 0.0;

            // widow and left padding works differently on a canvas panel (we will just add some arbitrary padding to the final width and height)

            if (this.m_Canvas != null)
            {
                foreach (object child in this.m_Canvas.Children)
                {
                    UIElement element = child as UIElement;
                    if (element != null)
                    {
                        // Children are measured with the canvas's own constraint, so their desired
                        // size is capped by it.
                        element.Measure(constraint);
                        width = Math.Max(width, Canvas.GetLeft(element) + element.DesiredSize.Width);
                        height = Math.Max(height, Canvas.GetTop(element) + element.DesiredSize.Height);
                    }
                }
            }

            // Fixed padding of 6 on both axes: a child at Left 100 with width 50 gives width 156.
            return new Size(width + 6, height + 6);
        }
    }
}
