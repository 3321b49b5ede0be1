/*
 * Templated control whose only state is the Support dependency property, defaulting to
 * Support.Deprecated. It declares PART_Image and PART_Message parts but never reads them itself,
 * so its whole appearance comes from the default style keyed to this type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_Image", Type = typeof(Image))]
    [TemplatePart(Name = "PART_Message", Type = typeof(TextBlock))]
    public class LookUnsupported : Control
    {
        #region Dependency Properties
        public static readonly DependencyProperty SupportProperty =
                DependencyProperty.Register("Support", typeof(Support),
                    typeof(LookUnsupported), new UIPropertyMetadata(Support.Deprecated));
        public Support Support
        {
            get { return (Support)GetValue(SupportProperty); }
            set { SetValue(SupportProperty, value); }
        }
        #endregion
        #region Constructor
        public LookUnsupported( )
        {
            DefaultStyleKey = typeof(LookUnsupported);
        }
        #endregion
    }
}
